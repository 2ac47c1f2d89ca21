/*
 * Holds the bottom plate framing options, shows them as editable rule parameters and copies edited
 * values back. The owner supplies the RuleParameters collection. PropertyChangedMy reacts to edits
 * by locking or clamping dependent parameters, then passes the event on to the base handling and
 * to PropertyChangedHandler. CreateFrameEndOffsetRuleParameters adds a nested group of end offset
 * parameters. UpdateFromRuleParameters, with UpdateFrameEndOffsetRuleParameters, writes the rule
 * values back into the plain properties and AdditionalOffset, which are what XML serialization
 * keeps. Each parameter name is GroupName followed by a fixed suffix.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public partial class BottomPlateFrameInfo : BottomPlateFrameInfoSingle
    {
    }

    /// <summary>
    /// Carries the settings themselves. BottomPlateFrameInfo only derives from it, and
    /// DefaultBottomPlatePad derives from it to change the defaults.
    /// </summary>
    public class BottomPlateFrameInfoSingle : StudGroupFrameInfoBase
    {
        public ViewModel.Noggings.BridgingCutType CutType { get; set; } = ViewModel.Noggings.BridgingCutType.None;

        public bool CutBottomPlate { get; set; } = true;
        /// <summary>
        /// Number of bottom plates. While editing, a value of 0 makes ruleCutBottom read-only and
        /// caps the uncut-plate count at 0.
        /// </summary>
        public int Bottom_Plate_N { get; set; } = 1;
        public int RowCount { get; set; } = 1;
        


        public bool DoNotRotateBySlope { get; set; } = false;
        public int BuildInPlaceRowCount { get; set; } = 0;
        /// <summary>
        /// How many plates run uncut through an opening. While editing, SynchronizeWithRowCount
        /// keeps its rule no higher than the plate count.
        /// </summary>
        public int CountOfUncutPlatesThroughOpening { get; set; }
        

        /// <summary>
        /// Every parameter name is built from GroupName, so it must be set before any rule
        /// parameter is created or looked up. With this value the count rule is named "Bottom
        /// PlateBottom_Plate_N_Rule".
        /// </summary>
        public BottomPlateFrameInfoSingle()
        {
            GroupName = "Bottom Plate";
            StudsType = Classes.Mark.StudType.BottomStud;
        }

        /// <summary>
        /// Returns the partial derived type, carrying the defaults set above.
        /// </summary>
        public static BottomPlateFrameInfo GetConfig()
        {
            return new BottomPlateFrameInfo();
        }


        /// <summary>
        /// Excluded from XML. The collection must be assigned before the editing and update methods
        /// run, because they use the field directly.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get { return _ruleParameters; }
            set { _ruleParameters = value; }
        }

        private Document _doc;
        private ObservableCollectionEx<RuleParameterExtended> _ruleParameters;
        /// <summary>
        /// Receives every change event after this class has handled it. It is not serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.ComponentModel.PropertyChangedEventHandler PropertyChangedHandler;

        private SideOffsetBase _additionalOffset = new SideOffsetBase();
        public SideOffsetBase AdditionalOffset
        {
            get { return _additionalOffset; }
            set { _additionalOffset = value; }
        }

        /// <summary>
        /// Handles a change in the rule parameter editor. Only RuleParameterExtended senders
        /// trigger the dependent updates, but every sender is forwarded to PropertyChangedHandler.
        /// </summary>
        public override void PropertyChangedMy(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RuleParameterExtended par = sender as RuleParameterExtended;
            if (par != null)
            {


                // Each dependency sits in its own try, so a missing parameter or a bad value in
                // one does not stop the other or the forwarding below.
                try
                {
                    if (par.Name == GroupName + "Bottom_Plate_N_Rule")
                    {
                        int bottomPlateN = GetBottomPlateN();
                        // With zero plates there is nothing to cut, so the cut option is locked.
                        _ruleParameters.SetReadOnlyForParameter(GroupName + "ruleCutBottom", bottomPlateN == 0);
                        // The uncut-through-opening count is clamped to the new plate count.
                        SynchronizeWithRowCount(GetCountOfUnsplitPlatesRp(), bottomPlateN);
                    }
                }
                catch { }
                try
                {
                    if (par.Name == GroupName + "bottomPlateRowCountRule")
                    {
                        int bpRowN = par.GetValueInteger(1);
                        // Same pattern for rows: a row count of 0 locks BuildInPlaceRowNumber, and
                        // its value is clamped to the row count.
                        _ruleParameters.SetReadOnlyForParameter(GroupName + "BuildInPlaceRowNumber", bpRowN == 0);
                        SynchronizeWithRowCount(_ruleParameters.FindParameter(GroupName + "BuildInPlaceRowNumber"), bpRowN);
                    }
                }
                catch { }
                PropertyChangedMy(par, _doc, RuleParameters);
            }


            if (PropertyChangedHandler != null)
                PropertyChangedHandler(sender, e);
        }

        /// <summary>
        /// Caps an integer parameter at count and updates its tooltip range, and ignores a null
        /// parameter. Example: with count 2, a stored value of 3 is rewritten to "2" and the
        /// tooltip becomes "maximum2;minimum0". A stored value of 1 is left unchanged.
        /// </summary>
        private void SynchronizeWithRowCount(RuleParameterExtended rp, int count)
        {
            if (rp != null)
            {

                if (rp.GetValueInteger(CountOfUncutPlatesThroughOpening) > count)
                {
                    rp.ValueString = count.ToString();
                }
                rp.ToolTipDescription = $"maximum{count};minimum0";
            }
        }

        protected void AddEmptyRule()
        {
            var emptyRule = GetEmptyRule(GroupName);
            _ruleParameters.Add(emptyRule);
        }

        /// <summary>
        /// Builds a spacer row: a Label-typed parameter with no caption and blank text, named per
        /// group so each group gets its own spacer.
        /// </summary>
        public static RuleParameterExtended GetEmptyRule(string groupName)
        {
            RuleParameterExtended emptyRule = new RuleParameterExtended();
            emptyRule.Name = groupName + "ruleEmpty";
            emptyRule.Caption = "";
            emptyRule.SetDataType(typeof(System.Windows.Controls.Label));
            emptyRule.ValueString = "  ";
            return emptyRule;
        }

        private ObservableCollectionEx<RuleParameterExtended> _frameEndOffsetParameters = new ObservableCollectionEx<RuleParameterExtended>();
        /// <summary>
        /// Adds one hidden parent parameter whose value is the nested collection
        /// _frameEndOffsetParameters. It then fills that collection, seeded from AdditionalOffset,
        /// with the first offset, two recalculation flags and the second offset. The flags and the
        /// second offset are visible only when the caller asks for them or OPEN_ALL_TREE is set.
        /// Any failure is swallowed, which can leave the group partly built.
        /// </summary>
        public void CreateFrameEndOffsetRuleParameters(bool recalculateByConnectionAngleIsVisible = false)
        {
            try
            {

                var frameEndOffsetParametersGroup = new RuleParameterExtended();
                frameEndOffsetParametersGroup.IsVisible = false;
                frameEndOffsetParametersGroup.ToolTipDescription = "Black";
                frameEndOffsetParametersGroup.Name = "frameEndOffsetParametersGroup";
                frameEndOffsetParametersGroup.Caption = Ac.Mui.Localization.GetString("globalCaptionFrameExtensionParametersTopBottom");
                frameEndOffsetParametersGroup.ValueObject = _frameEndOffsetParameters;
                RuleParameters.Add(frameEndOffsetParametersGroup);

                var frameHostEndOffset = RuleParameterExtended.CreateLength(_doc, GroupName + "rpFrameHostEndOffset", Ac.Mui.Localization.GetString("globalCaptonOffset"), AdditionalOffset.OffsetFirst, "", true, false, GroupName);
                // Length entries use ValidateDouble as their validator, held through a WeakFunc.
                frameHostEndOffset.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble, false);
                _frameEndOffsetParameters.Add(frameHostEndOffset);

                var ruleRecalculateFrameHostEndOffsetByConnectionAngle = new RuleParameterExtended
                {
                    IsVisible = recalculateByConnectionAngleIsVisible || GLOBAL_SETTINGS.OPEN_ALL_TREE,
                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateFrameHostEndOffsetByConnectionAngle",
                    Caption = Ac.Mui.Localization.GetString("globalCaptionRecalculateFrameHostEndOffsetByConnectionSlope"),
                    ValueString = System.Convert.ToString(AdditionalOffset.RecalculateOffsetByConnectionAngle)
                };
                ruleRecalculateFrameHostEndOffsetByConnectionAngle.SetDataType(typeof(System.Boolean));
                _frameEndOffsetParameters.Add(ruleRecalculateFrameHostEndOffsetByConnectionAngle);

                var frameHostEndOffsetSecond = RuleParameterExtended.CreateLength(_doc, GroupName + "rpFrameHostEndOffsetSecond", Ac.Mui.Localization.GetString("globalCaptonOffset"), AdditionalOffset.OffsetSecond, "", true, false, GroupName);
                frameHostEndOffsetSecond.IsVisible = recalculateByConnectionAngleIsVisible || GLOBAL_SETTINGS.OPEN_ALL_TREE;
                frameHostEndOffsetSecond.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble, false);
                _frameEndOffsetParameters.Add(frameHostEndOffsetSecond);

                var ruleRecalculateFrameHostEndOffsetByBisectingAngle = new RuleParameterExtended
                {
                    IsVisible = recalculateByConnectionAngleIsVisible || GLOBAL_SETTINGS.OPEN_ALL_TREE,
                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateFrameHostEndOffsetByBisectingAngle",
                    Caption = Ac.Mui.Localization.GetString("globalCaptionRecalculateFrameHostEndOffsetByBisectionSlope"),
                    ValueString = System.Convert.ToString(AdditionalOffset.RecalculateOffsetByBisectionAngle)
                };
                ruleRecalculateFrameHostEndOffsetByBisectingAngle.SetDataType(typeof(System.Boolean));
                _frameEndOffsetParameters.Add(ruleRecalculateFrameHostEndOffsetByBisectingAngle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies edited rule values back into the properties. Call it after editing, with the same
        /// collection the editor was built from. Base values are copied first, then this class's
        /// own.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            base.UpdateFromRuleParametersBASE(_ruleParameters, doc);
            // If the lookup or conversion throws, the exception is swallowed and the current value
            // stays.
            try
            { Bottom_Plate_N = GetBottomPlateN(); } catch { }

            try
            { CountOfUncutPlatesThroughOpening = GetCountOfUnsplitPlatesRp().GetValueInteger(CountOfUncutPlatesThroughOpening); } catch { }
            
            // UPDATE FROM RULES
            BuildInPlaceRowCount = _ruleParameters.UpdateInt(GroupName + "BuildInPlaceRowNumber", BuildInPlaceRowCount);
            RowCount = _ruleParameters.UpdateInt(GroupName + "bottomPlateRowCountRule", RowCount);

            CutBottomPlate = _ruleParameters.UpdateBoolean(GroupName + "ruleCutBottom", CutBottomPlate);
            DoNotRotateBySlope = _ruleParameters.UpdateBoolean(GroupName + "ruleDoNotRotateBySlope", DoNotRotateBySlope);
            Rotate90 = _ruleParameters.UpdateBoolean(GroupName + "ruleRotate90", Rotate90);
            ExtendEnds = _ruleParameters.UpdateBoolean(GroupName + "rpExtendEnds", ExtendEnds);

            CutType = _ruleParameters.UpdateEnum("ruleCutType", CutType);


            // The offsets live in the nested collection, not in _ruleParameters, so they are read
            // separately.
            UpdateFrameEndOffsetRuleParameters();
        }

        private RuleParameterExtended GetCountOfUnsplitPlatesRp()
        {
            return _ruleParameters.FindParameter(GroupName + "CountOfUncutPlatesThroughOpeningRule");
        }

        private int GetBottomPlateN()
        {
            return _ruleParameters.FindParameter(GroupName + "Bottom_Plate_N_Rule").GetValueInteger(Bottom_Plate_N);
        }

        /// <summary>
        /// Looks up each offset rule by name in the nested collection. First throws when a rule was
        /// never created, and the try on each line then keeps the previous AdditionalOffset value.
        /// </summary>
        public void UpdateFrameEndOffsetRuleParameters()
        {
            try { _additionalOffset.OffsetFirst = _frameEndOffsetParameters.First(x => x.Name == GroupName + "rpFrameHostEndOffset").GetLenghtValueDoubleFromDoubleOfFractional(_doc, _additionalOffset.OffsetFirst); } catch { }
            try { _additionalOffset.OffsetSecond = _frameEndOffsetParameters.First(x => x.Name == GroupName + "rpFrameHostEndOffsetSecond").GetLenghtValueDoubleFromDoubleOfFractional(_doc, -_additionalOffset.OffsetSecond); } catch { }
            try { _additionalOffset.RecalculateOffsetByConnectionAngle = _frameEndOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateFrameHostEndOffsetByConnectionAngle").GetValueBoolean(); } catch { }
            try { _additionalOffset.RecalculateOffsetByBisectionAngle = _frameEndOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateFrameHostEndOffsetByBisectingAngle").GetValueBoolean(); } catch { }
        }

        /// <summary>
        /// Converts a configuration with cutting turned off into one with cutting turned on. If no
        /// uncut count was set, one plate is left uncut through openings when there are plates,
        /// otherwise none; a nonzero count is kept. Example: CutBottomPlate false, count 0 and
        /// Bottom_Plate_N 2 become true and 1. A configuration that already cuts is left untouched.
        /// </summary>
        public void MigrateCutBottomPlateSettings()
        {
            if(!CutBottomPlate)
            {
                CutBottomPlate = true;
                if(CountOfUncutPlatesThroughOpening == 0)
                {
                    if(Bottom_Plate_N > 0)
                    {
                        CountOfUncutPlatesThroughOpening = 1;
                    }
                    else
                    {
                        CountOfUncutPlatesThroughOpening = 0;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Bottom plate settings with no plates and no uncut plates.
    /// </summary>
    public class DefaultBottomPlatePad : BottomPlateFrameInfoSingle
    {
        public DefaultBottomPlatePad()
        {
            Bottom_Plate_N = 0;
            
            CountOfUncutPlatesThroughOpening = 0;
        }
    }
}
