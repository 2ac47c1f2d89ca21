/*
 * Holds one XML-serializable set of nogging settings, which the framing code reads when it places,
 * cuts and splits nogging members. Some values are resolved on first read: the bay type comes from
 * UseShortNoggings, and the end-cut type comes from CutType. CopyFields copies fields by
 * reflection and then rebuilds the nested settings objects, so a copy does not share them with its
 * source. The constructors pick the group name and stud type for plain noggings, cut openings or
 * horizontal additional elements. AdditionalTabs holds a single copy of these settings, built by
 * InitAdditionaTabs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BelveTra.ElementUtils.ReflectionUtils;



using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// XmlInclude lets XmlSerializer read and write VerticalFreeNogingInfo instances wherever a
    /// NoggingInfo is declared.
    /// </summary>
    [global::System.Xml.Serialization.XmlInclude(typeof(VerticalFreeNogingInfo))]
    public class NoggingInfo : CommonTypeInfoBase, IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        public BridgingCutType CutEndsType
        {
            get
            {
                // The first read with no value set fixes the result to the current CutType. For
                // example, if the first read happens while CutType is
                // OtherElementsCutsBridgingElement, that value stays even after CutType changes
                // later.
                if (!_cutEndsType.HasValue)
                    _cutEndsType = CutType;

                return _cutEndsType.Value;
            }
            set
            {
                _cutEndsType = value;
            }
        }
        public bool BuilInPlace { get; set; }

        public bool AlignWithProjectBasePoint { get; set; }

        public double AlternatingOffset { get; set; }


        /// <summary>
        /// Null means not yet chosen; the getter then derives the value once from UseShortNoggings.
        /// </summary>
        private NoggingBayType? _bayType;

        public NoggingBayType BayType
        {
            get
            {
                if (!_bayType.HasValue)
                {
                    if (UseShortNoggings) _bayType = NoggingBayType.Short;
                    else _bayType = NoggingBayType.Long;
                }
                return _bayType.Value;
            }
            set
            {
                _bayType = value;
                // The setter keeps UseShortNoggings in step with the new bay type through
                // IsShortBays; any exception thrown there is swallowed, and the assigned bay type
                // is kept either way.
                try
                {
                    if (_bayType.HasValue) UseShortNoggings = _bayType.Value.IsShortBays();
                }
                catch
                {
                }
            }
        }

        public bool IsShortBays() => BayType.IsShortBays();

        /// <summary>
        /// Both Long and SplitAtDouble count as long bays here.
        /// </summary>
        public bool IsLongBays() => BayType == NoggingBayType.Long
            || BayType == NoggingBayType.SplitAtDouble;

        public bool OtherElementsSplitsThisNogging { get; set; }

        private string _groupName = "Noggings";

        /// <summary>
        /// Null until it is assigned or until the first read of CutEndsType.
        /// </summary>
        private BridgingCutType? _cutEndsType = default;

        /// <summary>
        /// Описание, отображается при вводе параметров в панели
        /// </summary>
        public string Description { get; set; } = string.Empty;

        public BridgingCutType CutType { get; set; }
            = BridgingCutType.OtherElementsCutsBridgingElement;

        public NoggingLimits Limits { get; set; } = new NoggingLimits();


        public DiagonalNoggingSettings DiagonalSettings { get; set; } = new DiagonalNoggingSettings();

        /// <summary>
        /// This is a public field rather than a property, so it is taken by the reflection pass in
        /// CopyFields and then replaced with a clone there.
        /// </summary>
        public DeleteOtherElementsOptions DeleteOtherIntersectedElementsOptions = new DeleteOtherElementsOptions();

        public ArrayNoggings Array1 { get; set; } = new ArrayNoggings(ArrayFromTopBottom.FromBottom);

        public ArrayNoggings Array2 { get; set; } = new ArrayNoggings(ArrayFromTopBottom.None);

        public bool CrossDiagonalCrippleStuds { get; set; } = false;

        public bool CrossVerticalCrippleStuds { get; set; } = true;

        public bool CrossTopBottomToStud { get; set; } = true;


        /// <summary>
        /// Backing field for FrameHostJoinTypeFilter; it starts as ALL.
        /// </summary>
        private BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.WallJoinType _frameHostJoinTypeFilter
            = WallJoinType.ALL;


        public bool UseOffsetForTP { get; set; } = false;

        /// <summary>
        /// Not serialized, so after reading from XML it holds 0.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        public double Offset { get; set; } = default;

        public int NumberOfBays { get; set; } = 2;

        public int EveryNumberOfBays { get; set; } = 1;

        public int StartBaysFromIndex { get; set; } = 1;

        public bool ForFirstAndLast { get; set; } = false;

        public bool ExceptFirstAndLast { get; set; } = false;

        public bool InsertNoggings { get; set; } = false;

        public bool CutBracing { get; set; } = true;




        public double DeltaY { get; set; } = 3.0;
        public double DeltaB { get; set; } = 0.125;

        public bool UseAlternatingOffset { get; set; } = false;

        /// <summary>
        /// Использовать короткие ноги, между ногами тогда вырезается брус
        /// BridgingMode
        /// </summary>

        public bool UseShortNoggings { get; set; } = false;

        /// <summary>
        /// Способ добавления Brace
        /// </summary>
        public BraceAddPossiton AddToSide { get; set; } = BraceAddPossiton.ToCenter;


        public ExternalInternalType ExternalInternalType { get; set; } = ExternalInternalType.ByHostNormal;

        public bool ThisElementsSplitsOtherNoggings { get; set; } = true;

        public bool ActAsSiding { get; set; } = false;


        /// <summary>
        /// Not serialized; XmlSerializer builds objects through the parameterless constructor, so a
        /// deserialized instance always has NoggingStud here.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        public StudType StudsType { get; set; } = StudType.NoggingStud;


        public FrameHostStructuralFilter StructuralFilter { get; set; } = FrameHostStructuralFilter.Always;

        public bool CutLastRow { get; set; } = false;

        public bool RotateBySlope { get; set; } = true;

        public BaysPossitionType BayPossition { get; set; } = BaysPossitionType.BothSides;



        /// <summary>
        /// Copy constructor; every setting comes from CopyFields, including the base-class fields.
        /// </summary>
        public NoggingInfo(NoggingInfo ni)
        {
            CopyFields(ni);
        }

        /// <summary>
        /// The first pass takes the fields reachable through NoggingInfo, and the second takes the
        /// CommonTypeInfoBase fields, its private ones included. The compiler-generated field
        /// behind PropertyChanged is copied as well, so the copy starts with the source's handlers.
        /// </summary>
        public void CopyFields(NoggingInfo ni)
        {
            // Any exception ends the copy silently, which can leave only some fields copied.
            try
            {
                // Reflection copies every instance field declared on this class, including
                // auto-property backing fields, so reference-typed values such as AdditionalTabs
                // end up shared with the source unless they are rebuilt below.
                System.Reflection.FieldInfo[] fieldInfos = typeof(NoggingInfo)
                   .GetFields(System.Reflection.BindingFlags.NonPublic
                   | System.Reflection.BindingFlags.Public
                   | System.Reflection.BindingFlags.Instance);
                foreach (var fi in fieldInfos)
                {
                    fi.SetValue(this, fi.GetValue(ni));
                }

                fieldInfos = typeof(CommonTypeInfoBase)
                   .GetFields(System.Reflection.BindingFlags.NonPublic
                   | System.Reflection.BindingFlags.Public
                   | System.Reflection.BindingFlags.Instance);
                foreach (var fi in fieldInfos)
                {
                    fi.SetValue(this, fi.GetValue(ni));
                }
                // The array, limit, diagonal and delete-option objects are rebuilt so that edits
                // to the copy do not reach the source.
                Array1 = new ArrayNoggings(ni.Array1);
                Array2 = new ArrayNoggings(ni.Array2);
                Limits = ReflectionUtils.CloneObject(ni.Limits);
                DiagonalSettings = ReflectionUtils.CloneObject(ni.DiagonalSettings);
                DeleteOtherIntersectedElementsOptions = ReflectionUtils.CloneObject(ni.DeleteOtherIntersectedElementsOptions);
            }
            catch
            { }
        }


        /// <summary>
        /// Field initializers run before this body, so _groupName already holds "Noggings" here.
        /// </summary>
        public NoggingInfo()
        {
            GroupName = _groupName;
            StudsType = StudType.NoggingStud;
        }
        /// <summary>
        /// Sets up the instance for cut openings: the bridging element cuts the other elements in
        /// both the main setting and each array, and inserting noggings is turned off.
        /// </summary>
        public NoggingInfo(bool isCutOpenigsInfo)
        {
            GroupName = "CutOpenings";
            InsertNoggings = false;
            StudsType = StudType.CutOpeningStud;
            CutType = BridgingCutType.BridgingElementCutsOtherElements;
            try
            {
                Array1.CutType = BridgingCutType.BridgingElementCutsOtherElements;
                Array2.CutType = BridgingCutType.BridgingElementCutsOtherElements;
            }
            catch { }
        }

        /// <summary>
        /// The base constructor takes the common settings from type; the instance is then
        /// relabelled as a horizontal additional element, and Array1 gets offset 1.
        /// </summary>
        public NoggingInfo(CommonTypeInfoBase type, bool isCutOpenigsInfo, bool xx) : base(type)
        {
            SeatAsAdditionalElementInfo();
            Array1.Offset = 1;
        }

        public void SeatAsAdditionalElementInfo()
        {
            GroupName = "HorAdditionalElements";
            StudsType = StudType.HorAdditionalElementStud;
        }



        /// <summary>
        /// Returns an instance with the default nogging settings.
        /// </summary>
        public static NoggingInfo GetConfig()
          => new NoggingInfo();


        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Specific string to compare types of CommonTypeInfoBase 
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnore]
        public string TAG { get => "Nogging"; set { } }

        public string DisplayName { get; set; }

        public WallJoinType FrameHostJoinTypeFilter
        {
            get
            {
                // Whenever the global frame host type differs from its default, the getter resets
                // the filter to ALL through the setter, so any value stored earlier is lost on
                // that read.
                if (GLOBAL_STATE.FRAME_HOST_TYPE != default(FrameHostType))
                    FrameHostJoinTypeFilter = WallJoinType.ALL;
                return _frameHostJoinTypeFilter;
            }
            set
            {
                _frameHostJoinTypeFilter = value;
            }

        }



        public List<NoggingInfo> AdditionalTabs { get; set; }


        public void InitAdditionaTabs()
        {
            // The list is rebuilt unless it holds exactly one tab; a null list, an empty list or a
            // list of two is replaced by a fresh single copy.
            if (AdditionalTabs == null || AdditionalTabs != null && AdditionalTabs.Count != 1)
            {
                AdditionalTabs = new List<NoggingInfo>(1);

                // The tab copies this instance's current settings, and the reflection copy also
                // hands it this instance's AdditionalTabs list.
                var ni = new NoggingInfo(this);
                // Clearing the list stops the tab from holding the list it is stored in.
                ni.AdditionalTabs = null;
                ni.InsertNoggings = false;
                AdditionalTabs.Add(ni);
            }
        }
        /// <summary>
        /// Only 1 selects Array2; any other number, 0 and 2 included, selects Array1.
        /// </summary>
        internal ArrayNoggings GetOtherArray(int arrayNumber)
        {
            if (arrayNumber == 1)
                return Array2;
            else
                return Array1;
        }
        /// <summary>
        /// True when either first-and-last bay option is set.
        /// </summary>
        public bool BaySettingsAreActive() => ForFirstAndLast || ExceptFirstAndLast;




        public BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType GetConfigurationType(
           TotalFrame frame)
        {
            // Siding mode overrides the frame's own configuration: a vertical nogging stud type
            // gives VerticalSiding, and any other stud type gives Siding.
            if (ActAsSiding)
            {
                if(StudsType.IsVerticalNogging())
                    return ConfigurationType.VerticalSiding;
                return ConfigurationType.Siding;
            }
            return frame.GetConfigurationType();
        }



        public BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile.NoggingBridgingMode GetNoggingBridgingMode()
        {
            // Only Long maps to the long bridging mode; every other bay type, SplitAtDouble
            // included, gives Short.
            if (BayType == NoggingBayType.Long)
                return NoggingBridgingMode.Long;
            else return NoggingBridgingMode.Short;
        }
    }
}
