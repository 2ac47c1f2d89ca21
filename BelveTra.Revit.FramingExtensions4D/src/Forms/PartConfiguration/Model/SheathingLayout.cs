/*
 * Holds the settings for one sheathing layer as a bindable model whose setters keep related
 * options consistent. Options that exclude each other clear each other in their setters. Each
 * change calls OnPropertyChanged for the derived enabled flags the view reads. Properties marked
 * XmlIgnore are computed or view-only and are left out of XML serialization. Two getters turn
 * older boolean settings into enum values while the stored enum is Invalid, and
 * GetModifiedSheathingLayoutForMerger returns a shallow copy with zero gaps.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Merge;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public class SheathingLayout : UiGroupCaption
    {
        private bool _verticalSplitByElementSplitParameter;
        private bool _splitInSingleRound;
        private bool _splitByParameterOnlyIfCurveIsCrossingOrOnPartBounds;
        private bool _includeSecondaryStudSystemToPartSplitAsBlockCenter;
        private bool _applyDivisionProfileFromSplitStud;
        /// <summary>
        /// The parallel and perpendicular flags form a pair that their setters keep opposite; these
        /// defaults start in the parallel state.
        /// </summary>
        private bool _parallelToStudJoist = true;
        private bool _perpendicularToStudJoist = false;
        private bool _tryToMergeParts = true;
        private bool _allignWithStuds = true;
        /// <summary>
        /// Invalid means no value has been set yet, so the PartMergeType getter derives one from
        /// TryToMergeParts.
        /// </summary>
        private PartMergeType _partMergeType = 
            PartMergeType.Invalid;
        /// <summary>
        /// Invalid here likewise makes the SplitVerticalyNearOpeningType getter derive a value.
        /// </summary>
        private SplitVerticalyNearOpeningType _splitVerticalyNearOpeningType = SplitVerticalyNearOpeningType.Invalid;
        public SheathingLayout()
        {

        }
        /// <summary>
        /// Turning this on switches off IncludeInnerKing and AllignWithStuds; turning it off
        /// changes neither.
        /// </summary>
        public bool IncludeSecondaryStudSystemToPartSplitAsBlockCenter
        {
            get
            {
                return this._includeSecondaryStudSystemToPartSplitAsBlockCenter;
            }
            set
            {
                this._includeSecondaryStudSystemToPartSplitAsBlockCenter = value;
                if (this._includeSecondaryStudSystemToPartSplitAsBlockCenter && this.IncludeInnerKing)
                {
                    this.IncludeInnerKing = false;
                    OnPropertyChanged(
                        nameof(IncludeInnerKing));
                }

                // The non-short-circuit & gives the same result as &&. The AllignWithStuds setter,
                // called with false, does not call back here, so no loop arises.
                if (this.AllignWithStuds & value)
                    this.AllignWithStuds = false;
                OnPropertyChanged(
                    nameof(
                        IncludeSecondaryStudSystemToPartSplitAsBlockCenter));
            }
        }
        public bool IncludeSecondaryStudSystemToPartSplitAsBlockCenterAsRequired { get; set; }
        public bool ParallelToStudJoist
        {
            get
            {
                return this._parallelToStudJoist;
            }
            set
            {
                this._parallelToStudJoist = value;
                // The inequality test stops mutual recursion. Setting this to true while
                // Perpendicular is true sets Perpendicular to false, and that setter then finds
                // Parallel already equal to !false and stops.
                if (this.PerpendicularToStudJoist != !value)
                    this.PerpendicularToStudJoist = !value;
                OnPropertyChanged(nameof(ParallelToStudJoist));
                OnPropertyChanged(nameof(VerticalDivisonOffsetIsEnabaled));
                OnPropertyChanged(
                    nameof(HorizontalDivisonOffsetIsEnabaled));
            }
        }
        public bool PerpendicularToStudJoist
        {
            get
            {
                return this._perpendicularToStudJoist;
            }
            set
            {
                this._perpendicularToStudJoist = value;
                if (this.ParallelToStudJoist != !value)
                    this.ParallelToStudJoist = !value;
                OnPropertyChanged(
                    nameof(PerpendicularToStudJoist));
                OnPropertyChanged(nameof(VerticalDivisonOffsetIsEnabaled));
                OnPropertyChanged(
                    nameof(HorizontalDivisonOffsetIsEnabaled));
            }
        }
        /// <summary>
        /// Read together with VerticalSplitOnOpeningSide only while SplitVerticalyNearOpeningType
        /// is still Invalid.
        /// </summary>
        public bool SplitOnOpeningSide { get; set; } = false;
        public HorizontalSheathingDirection HorizontalSheatingPlacementDirection { get; set; } = HorizontalSheathingDirection.FromStart;
        /// <summary>
        /// Not serialized, so it is false again after loading.
        /// </summary>
        [XmlIgnore]
        public bool FromStart { get; set; } = false;
        /// <summary>
        /// Defaults to true but is cleared when IncludeSecondaryStudSystemToPartSplitAsBlockCenter
        /// is turned on.
        /// </summary>
        public bool IncludeInnerKing { get; set; } = true;
        public double BottomOffset { get; set; } = 0.0;

        public double BottomSlopedOffset { get; set; } = 0.0;

        public double TopOffset { get; set; } = 0.0;

        public double TopSlopedOffset { get; set; } = 0.0;

        public double BottomSplitOffOffset { get; set; } = 0.0;

        public double TopSplitOffOffset { get; set; } = 0.0;

        public bool BuildInPlace { get; set; }

        public bool ApplyHorizontallyBottom { get; set; }

        public bool ApplyHorizontallyBottomSloped { get; set; }

        public bool ApplyHorizontallyTop { get; set; }

        public bool ApplyHorizontallyTopSloped { get; set; }

        public bool TryToMergeParts
        {
            get
            {
                return this._tryToMergeParts;
            }
            set
            {
                this._tryToMergeParts = value;
                OnPropertyChanged(nameof(TryToMergeParts));
            }
        }

        public PartMergeType PartMergeType
        {
            get
            {
                // IsMigrationRequired is called as an extension on the enum. When it reports true,
                // the value becomes (PartMergeType)1 if TryToMergeParts is set and
                // (PartMergeType)0 otherwise. It is stored, so later reads return it directly; the
                // nullable wrapper does not change the result.
                if (this._partMergeType.IsMigrationRequired())
                    this._partMergeType = (PartMergeType)((new bool?(this.TryToMergeParts)).GetValueOrDefault() ? 1 : 0);
                return this._partMergeType;
            }
            set
            {
                this._partMergeType = value;
            }
        }

        public bool PartMergeVerticalFromEnd { get; set; }

        public bool PartMergeHorizontalFromEnd { get; set; }

        public bool CompleateSheetsinFirstRow { get; set; } = false;

        public bool AllignWithStuds
        {
            get
            {
                return this._allignWithStuds;
            }
            set
            {
                this._allignWithStuds = value;
                // Turning alignment on also forces CompleateSheetsinFirstRow on; turning it off
                // leaves that flag as it is.
                if (value)
                    this.CompleateSheetsinFirstRow = true;
                // Clears the secondary-stud option so only one of the two alignment modes stays
                // active; that setter, called with false, does not reach back here.
                if (this.IncludeSecondaryStudSystemToPartSplitAsBlockCenter & value)
                    this.IncludeSecondaryStudSystemToPartSplitAsBlockCenter = false;
                OnPropertyChanged(nameof(AllignWithStuds));
                OnPropertyChanged(
                    nameof(AlignWithStudsOrSecondaryStuds));
                OnPropertyChanged(nameof(SplitByParameterIsEnabled));
            }
        }
        [XmlIgnore]
        public bool AlignWithStudsOrSecondaryStuds
        {
            get
            {
                // True when either alignment mode is active; it is computed on each read.
                return this.AllignWithStuds || this.IncludeSecondaryStudSystemToPartSplitAsBlockCenter;
            }
        }

        public double Gap { get; set; }

        public double SecondRowOverlapDistance { get; set; } = 0.0;


        public double VerticalGap { get; set; }

        public bool SpecialStartEndSplitLines { get; set; }

        public bool SpecialStartEndSplitLinesEnd { get; set; }

        public bool VerticalSplitOnOpeningSide { get; set; }

        public bool HorizontalSplitOnOpeningSide { get; set; }

        public bool SplitBySteepedTopRidge { get; set; }

        public bool SplitBySteepedBottomRidge { get; set; }

        public bool IncludingPartsWithDifferentEdges { get; set; }
        [XmlIgnore]
        public bool VerticalSplitOptionsVisible { get; set; } = true;

        [XmlIgnore]
        public bool CompleateFirstSheetVisible { get; set; } = true;
        public SplitVerticalyNearOpeningType SplitVerticalyNearOpeningType
        {
            get
            {
                if (this._splitVerticalyNearOpeningType == SplitVerticalyNearOpeningType.Invalid)
                {
                    // Either older flag selects OnOpeningSide, otherwise None. The result is
                    // cached in the field, so later changes to those two flags no longer affect
                    // it.
                    bool splitOnOpeningSide = this.VerticalSplitOnOpeningSide || this.SplitOnOpeningSide;
                    if (splitOnOpeningSide)
                        this._splitVerticalyNearOpeningType = SplitVerticalyNearOpeningType.OnOpeningSide;
                    else
                        this._splitVerticalyNearOpeningType = SplitVerticalyNearOpeningType.None;
                }
                return this._splitVerticalyNearOpeningType;
            }
            set => this._splitVerticalyNearOpeningType = value;
        }

        public double MinimalWidthOfOpeningForSplit { get; set; }
        [XmlIgnore]
        public bool PartsAreNotMerged => true;

        public bool VerticalSplitByElementSplitParameter
        {
            get { return this._verticalSplitByElementSplitParameter; }
            set
            {
                // Both derived offset flags depend on this value, so both are notified.
                this._verticalSplitByElementSplitParameter = value; 
                OnPropertyChanged(nameof(VerticalDivisonOffsetIsEnabaled));
                OnPropertyChanged(
                    nameof(HorizontalDivisonOffsetIsEnabaled));
            }
        }

        public VerticalPartSplitThroughOpeningType VerticalSplitThroughOpeningType { get; set; }

        public bool HorizontalSplitByElementSplitParameter { get; set; }
        /// <summary>
        /// False only when the layer is perpendicular and also split vertically by the element
        /// split parameter.
        /// </summary>
        [XmlIgnore]
        public bool HorizontalDivisonOffsetIsEnabaled { get => this.ParallelToStudJoist || !this.VerticalSplitByElementSplitParameter; }
        [XmlIgnore]
        public bool VerticalDivisonOffsetIsEnabaled { 
            get => 
                this.PerpendicularToStudJoist || 
                this.AllignWithStuds || 
                this.IncludeSecondaryStudSystemToPartSplitAsBlockCenter || 
                !this.AllignWithStuds && 
                !this.IncludeSecondaryStudSystemToPartSplitAsBlockCenter && 
                !this.HorizontalSplitByElementSplitParameter;
        }

        public bool VerticalDivisionProfileMirror { get; set; }

        public bool HorizontalDivisionProfileMirror { get; set; }

        public bool VerticalDivisionProfileAlongFlip { get; set; }

        public bool HorizontalDivisionProfileAlongFlip { get; set; }

        public bool CutPartsWithVerticalFrameElements { get; set; }

        public bool CutPartsWithHorizontalFrameElements { get; set; }

        public bool SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds
        {
            get
            {
                return this._splitByParameterOnlyIfCurveIsCrossingOrOnPartBounds;
            }
            set
            {
                this._splitByParameterOnlyIfCurveIsCrossingOrOnPartBounds = value;
                // Turning this on clears SplitInSingleRound, whose setter with false touches
                // nothing else, so no loop arises.
                if (this._splitByParameterOnlyIfCurveIsCrossingOrOnPartBounds && this.SplitInSingleRound)
                    this.SplitInSingleRound = false;
                OnPropertyChanged(
                    nameof(SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds));
            }
        }

        public bool SplitInSingleRound
        {
            get
            {
                return this._splitInSingleRound;
            }
            set
            {
                this._splitInSingleRound = value;
                // Single-round splitting rules out every split-by-parameter option and forces the
                // vertical split through openings to Throughout; turning it off restores none of
                // them.
                if (this._splitInSingleRound)
                {
                    // The guards skip assignments that would change nothing; only this first
                    // target raises its own notification.
                    if (this.SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds)
                        this.SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds = false;
                    if (this.HorizontalSplitByElementSplitParameter)
                        this.HorizontalSplitByElementSplitParameter = false;
                    if (this.VerticalSplitByElementSplitParameter)
                        this.VerticalSplitByElementSplitParameter = false;
                    if (this.VerticalSplitThroughOpeningType != VerticalPartSplitThroughOpeningType.Throughout)
                        this.VerticalSplitThroughOpeningType = VerticalPartSplitThroughOpeningType.Throughout;
                }
                OnPropertyChanged(nameof(SplitInSingleRound));
                OnPropertyChanged(nameof(SplitByParameterIsEnabled));
            }
        }

        public bool ApplyDivisionProfileFromSplitStud
        {
            get
            {
                return this._applyDivisionProfileFromSplitStud;
            }
            set
            {
                this._applyDivisionProfileFromSplitStud = value;
                OnPropertyChanged(
                    nameof(ApplyDivisionProfileFromSplitStud));
            }
        }
        [XmlIgnore]
        public bool SplitByParameterIsEnabled
        {
            get
            {
                // True when stud alignment, secondary-stud alignment or single-round splitting is
                // on; the AllignWithStuds and SplitInSingleRound setters notify this name.
                return this.AllignWithStuds || this.IncludeSecondaryStudSystemToPartSplitAsBlockCenter || this.SplitInSingleRound;
            }
        }

        public double DivisionOffset { get; set; }

        public double HorizontalDivisionOffset { get; set; }

        public double FirstSheetMaxWidth { get; set; }


        /// <summary>
        /// Default instances keep both profiles non-null on a new object, so UpdateTypeInfo and the
        /// symbol getters can use them.
        /// </summary>
        public SerializedType HorizontalDivisionProfile { get; set; } = new SerializedType(string.Empty, string.Empty,
            "-1");

        public SerializedType VerticalDivisionProfile { get; set; } = new SerializedType(string.Empty, string.Empty,
            "-1");

        /// <summary>
        /// These view-only lists and UI groups are left out of XML; SheatingLayoutSet sets the
        /// groups' images.
        /// </summary>
        [XmlIgnore]
        public List<SerializedType> AvailableDivisionProfiles { get; set; } = new List<SerializedType>();

        [XmlIgnore]
        public UiGroupCaption AttachToStudsUiGroup { get; set; } = new UiGroupCaption();
        [XmlIgnore]
        public UiGroupCaption AttachFreelyUiGroup { get; set; } = new UiGroupCaption();

        /// <summary>
        /// Refreshes both profiles against the given document. A null document does nothing and any
        /// exception is swallowed, so a failure on the horizontal profile leaves the vertical one
        /// unrefreshed.
        /// </summary>
        public void UpdateTypeInfo(Document doc)
        {
            try
            {
                if (doc == null)
                    return;
                this.HorizontalDivisionProfile.UpdateTypeInfo(doc, true);
                this.VerticalDivisionProfile.UpdateTypeInfo(doc, true);
            }
            catch
            {
            }
        }

        public FamilySymbol GetHorizontalDivisionSymbol()
        {
            try
            {
                // Looks the profile up by TypeUID in GLOBAL_SETTINGS.DocumentStatic. A result that
                // is not a FamilySymbol gives null through the cast, and a thrown exception also
                // ends in null.
                return CollectorUtils.GetElement(GLOBAL_SETTINGS.DocumentStatic, this.HorizontalDivisionProfile.TypeUID) as FamilySymbol;
            }
            catch
            {
            }
            return null;
        }

        public FamilySymbol GetVerticalDivisionSymbol()
        {
            try
            {
                // The same lookup for the vertical profile, with the same null result on failure.
                return CollectorUtils.GetElement(GLOBAL_SETTINGS.DocumentStatic, this.VerticalDivisionProfile.TypeUID) as FamilySymbol;
            }
            catch
            {
            }
            return null;
        }

        public bool SplitOnOpeningSideIsRequired()
        {
            // Goes through the property getter, so an Invalid stored value is first derived from
            // the older flags.
            return this.SplitVerticalyNearOpeningType.IsSplitRequired();
        }

        public SheathingLayout GetModifiedSheathingLayoutForMerger()
        {
            // MemberwiseClone is shallow, so the profiles, the list and the UI groups stay shared
            // with this layout. Only the two gaps are reset on the copy, and the original keeps
            // its own gaps.
            SheathingLayout clonedSheathingLayout = (SheathingLayout)this.MemberwiseClone();
            clonedSheathingLayout.Gap = 0.0;
            clonedSheathingLayout.VerticalGap = 0.0;
            
            return clonedSheathingLayout;
        }
    }
}
