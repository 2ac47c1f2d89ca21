/*
 * Builds the trimmer rule parameters for a window-window or door-window opening join and writes
 * edited values back into the join's trimmer configuration. It works in one of two modes chosen by
 * the static UseCutsomJoinTrimmers flag: one shared main trimmer type with suffix 0, or four
 * layered blocks (Left, Center, Right, CenterRotated) with a running suffix that starts at 1.
 * CreateRuleParameters must run first, because it sets _mainTrimmerType and trimmerBaseDecorator,
 * which UpdateFromRuleParameters and PropertyChangedMy then use. In the main-type mode, a change
 * to the beam type or to the copy-to-all flag can publish the main type through the event
 * aggregator.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using FamilySymbol = Autodesk.Revit.DB.FamilySymbol;
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    public class JoinedTrimmerVM : JoinedOpenigComponentWithTypeVM
    {
        private TrimmerBaseVm trimmerBaseDecorator;
        private Document _doc;
        private readonly IEventAggregator _eventAggregator;
        private SerizlizedMainTrimmerType _mainTrimmerType;
        /// <summary>
        /// Localization key prefix for block captions. The block index is appended to it, so index
        /// 2 reads "globalCaptionTypeWWJoin2". CreateRuleParameters switches it to the WD prefix
        /// for DoorToWindow joins.
        /// </summary>
        private string _beamTypeCaptionTemplate = "globalCaptionTypeWWJoin";
        /// <summary>
        /// Static, so every instance uses the same mode. It is read both when the rules are built
        /// and when they are read back, and both reads must agree or the parameter names will not
        /// match.
        /// </summary>
        public static bool UseCutsomJoinTrimmers = true;

        /// <summary>
        /// _typesFilter is assigned here as well as being passed to the base constructor. The group
        /// name is taken from TrimmerVM.GroupNameConst, so these rules are grouped under the same
        /// name as the plain opening trimmer rules.
        /// </summary>
        public JoinedTrimmerVM(TypesFilter typesFilter, IEventAggregator eventAggregator, Document doc) : base(typesFilter)
        {
            _typesFilter = typesFilter;
            GroupName = TrimmerVM.GroupNameConst;
            StudsType = StudType.TrimmerStud;
            DisplayName = Ac.Mui.Localization.GetString("globalCaptionJoinedTrimmerCommon", "Trimmer - Common");
            TAG = "JoinedTrimmerCustomType";
            _eventAggregator = eventAggregator;
            _doc = doc;
        }

        

        /// <summary>
        /// Adds two join-level rules: the opening side offsets boolean, whose visibility follows
        /// GLOBAL_SETTINGS, and IsPreassembled. It then adds either the main-type rules or the
        /// per-block rules.
        /// </summary>
        public void CreateRuleParameters(JoinedOpeningConfig joinedOpeningConfig, Document doc, BeamTypesCahce beamCache, ConfigurationType ct)
        {
            if (joinedOpeningConfig.JoinType == OpeningOpeningJoinType.DoorToWindow)
            {
                _beamTypeCaptionTemplate = "globalCaptionTypeWDJoin";
            }
            Init(doc, beamCache, ct, joinedOpeningConfig);
            var includeOpeningSideOffsetsParam = new RuleParameterExtended()
            {
                IsVisible = GLOBAL_SETTINGS.DEPTH_BY_CORE_IS_VISBLE_FOR_OPENINGS,
                Group = GroupName,
                Name = GroupName + "ruleIncludeOpeningSideOffsets",
                Caption = GroupIdent + Ac.Mui.Localization.GetString("globalCaptionIncludeOpeningSideOffsets"),
                ValueString = Convert.ToString(joinedOpeningConfig.Trimmer.IncludeOpeningSideOffsets),
            };
            includeOpeningSideOffsetsParam.SetDataType(typeof(bool));
            _ruleParameters.Add(includeOpeningSideOffsetsParam);
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("IsPreassembled",
                GroupIdent + FramingLocalizationUtils.GetString("globalCaptionPreassembled", ""),
                joinedOpeningConfig.Trimmer.IsPreassembled));
            if (UseCutsomJoinTrimmers)
            {
                // If the configuration holds no main type, a new one is created here. Its values
                // then become the initial rule values.
                _mainTrimmerType = joinedOpeningConfig.Trimmer.MainTrimmerType;
                if(_mainTrimmerType == null)
                {
                    _mainTrimmerType = new SerizlizedMainTrimmerType();
                }
                var copyThisTypeParam = RuleParameterExtended.CreateBooleanParameter("rpCopyThisTypeToAllTrimmers",
                GroupIdent + Ac.Mui.Localization.GetString("globalCaptionUseForAllTrimmers"),
                _mainTrimmerType.CopyThisTypeToAllTrimmers);
                _ruleParameters.Add(copyThisTypeParam);

                // The suffix "0" keeps the main-type rule names apart from the block rule names,
                // which start at 1. UpdateFromRuleParameters and PropertyChangedMy read the main
                // type back with index 0 for the same reason.
                var t = 0;
                var suf = t.ToString();
                // Unlike the block path, the material here comes from
                // GLOBAL_STATE.GetCurrentStructuralMaterialType(). The returned string is passed
                // to FillTypeDimensions, and the symbol it yields supplies the default width and
                // height units.
                var d = AddBeamTypeRule("ruleBeamType" + suf, Ac.Mui.Localization.GetString("globalCaptionMainTypeOfTrimmers"), _mainTrimmerType, suf, GLOBAL_STATE.GetCurrentStructuralMaterialType(), _typesFilter);
                var symbol = FillTypeDimensions(_mainTrimmerType, d);
                //--------------------width----------------------
                var defaultWidthUnit = FramingBeamUtils.GetBParameterUnitType(symbol);
                var defaultHeightUnit = FramingBeamUtils.GetHParameterUnitType(symbol);
                AddBeamWidthRule(_mainTrimmerType, "ruleWidth" + suf, Ac.Mui.Localization.GetString("ruleWidth"), defaultWidthUnit);
                //--------------------height----------------------
                AddBeamDepthRule(_mainTrimmerType, "ruleDepth" + suf, Ac.Mui.Localization.GetString("ruleDepth"), defaultHeightUnit);
                AddDepthByCoreRule(_mainTrimmerType, t);
                // Runs the change handler once with the TrimmerType parameter of this suffix.
                // FirstOrDefault gives null when no parameter has that name.
                PropertyChangedMy(RuleParameters.FirstOrDefault(x => x.Name == GroupName + "TrimmerType" + suf), null);
            }
            else
            {
                trimmerBaseDecorator = new TrimmerBaseVm(this);
                // The index carries across all four blocks, so rule suffixes stay unique and run
                // in block order, for example 1..n for Left, then Center continues. Reading back
                // continues the index the same way, so this order must match.
                int index = 1;
                AddTrimmerBlock(joinedOpeningConfig.Trimmer.Left, ref index);
                AddTrimmerBlock(joinedOpeningConfig.Trimmer.Center, ref index);
                AddTrimmerBlock(joinedOpeningConfig.Trimmer.Right, ref index);
                AddTrimmerBlock(joinedOpeningConfig.Trimmer.CenterRotated, ref index, true);
            }
        }

        /// <summary>
        /// For each type in the block, adds rules in this order: an empty separator rule, then
        /// type, width, depth, rotate 180, rotate 90 (only when addRotate90Rule is set), depth by
        /// core, and the decorator's stud count, row count, position and second-row position rules.
        /// Index is advanced once per type, so the caller sees the next free suffix.
        /// </summary>
        private void AddTrimmerBlock(JoinedTrimmerLayeredTypes<SerializedTrimmerItem> joinedTrimmerLayeredTypes, ref int index, bool addRotate90Rule = false)
        {
            try
            {
                // The material is Steel when the steel tool is active and Wood otherwise. It is
                // used for both the type rule and the rotate rule.
                StructuralMaterialType structuralMaterialType = StructuralMaterialType.Wood;
                if (GLOBAL_STATE.IsSteelTool())
                {
                    structuralMaterialType = StructuralMaterialType.Steel;
                }
                for (int j = 0; j < joinedTrimmerLayeredTypes.Types.Count; j++)
                {
                    _ruleParameters.Add(BottomPlateFrameInfoSingle.GetEmptyRule(GroupName));
                    var item = joinedTrimmerLayeredTypes.Types[j];
                    var suf = index.ToString();

                    string d = AddBeamTypeRule("ruleBeamType" + suf, Ac.Mui.Localization.GetString(_beamTypeCaptionTemplate + suf)
                    , item, suf, structuralMaterialType, _typesFilter);
                    var symbol = FillTypeDimensions(item, d);
                    //--------------------width----------------------
                    var defaultWidthUnit = FramingBeamUtils.GetBParameterUnitType(symbol);
                    var defaultHeightUnit = FramingBeamUtils.GetHParameterUnitType(symbol);
                    AddBeamWidthRule(item, "ruleWidth" + suf, Ac.Mui.Localization.GetString("ruleWidth"), defaultWidthUnit);
                    //--------------------height----------------------
                    AddBeamDepthRule(item, "ruleDepth" + suf, Ac.Mui.Localization.GetString("ruleDepth"), defaultHeightUnit);
                    AddBeamRotateRule(index,
                        Ac.Mui.Localization.GetString("globalCaptionRotate180"),
                        item, structuralMaterialType);
                    if(addRotate90Rule)
                    {
                        var parameterRotate = new RuleParameterExtended();
                        parameterRotate.Group = GroupName;
                        parameterRotate.Name = "ruleRotate90" + index;
                        parameterRotate.Caption = GroupIdent + Ac.Mui.Localization.GetString("globalCaptionRotate90");
                        parameterRotate.ValueString = Convert.ToString(item.Rotate90);
                        parameterRotate.SetDataType(typeof(bool));
                        _ruleParameters.Add(parameterRotate);
                    }
                    AddDepthByCoreRule(item, index);
                    // trimmerBaseDecorator is created only in the block branch of
                    // CreateRuleParameters. That happens before any block is added.
                    trimmerBaseDecorator.AddTrimmerStudCountRule(item, index);
                    trimmerBaseDecorator.AddTrimmerRowCountRule(item, index);
                    trimmerBaseDecorator.AddTrimmerPositionRule(item, index, true);
                    trimmerBaseDecorator.AddSecondRowTrimmerPositionRule(item, index);

                    PropertyChangedMy(RuleParameters.FirstOrDefault(x => x.Name == GroupName + "TrimmerType" + suf), null);
                    index++;
                }
            }
            catch
            {
            }
        }

        public void UpdateFromRuleParameters()
        {
            try
            {
                if (joinedOpeningConfig.Trimmer != null)
                {

                    joinedOpeningConfig.Trimmer.IncludeOpeningSideOffsets = _ruleParameters.First(
                            x => x.Name == GroupName + "ruleIncludeOpeningSideOffsets").GetValueBoolean();

                    joinedOpeningConfig.Trimmer.IsPreassembled = _ruleParameters.UpdateBoolean("IsPreassembled", joinedOpeningConfig.Trimmer.IsPreassembled);

                    if (!UseCutsomJoinTrimmers)
                    {
                        int index = 1;
                        joinedOpeningConfig.Trimmer.Left.UpdateFromRuleParameters(_ruleParameters, GroupName, _doc, index);
                        // The start index for each block is the previous start plus the previous
                        // block's type count, which mirrors the index++ in AddTrimmerBlock. For
                        // example, with 2 Left and 3 Center types, Left reads from 1, Center from
                        // 3 and Right from 6.
                        joinedOpeningConfig.Trimmer.Center.UpdateFromRuleParameters(_ruleParameters, GroupName, _doc, index += joinedOpeningConfig.Trimmer.Left.Types.Count);
                        joinedOpeningConfig.Trimmer.Right.UpdateFromRuleParameters(_ruleParameters, GroupName, _doc, index += joinedOpeningConfig.Trimmer.Center.Types.Count);
                        joinedOpeningConfig.Trimmer.CenterRotated.UpdateFromRuleParameters(_ruleParameters, GroupName, _doc, index += joinedOpeningConfig.Trimmer.Right.Types.Count);
                        // The custom trimmer types are rebuilt from the freshly updated layered
                        // blocks. Only the rotated center passes true.
                        joinedOpeningConfig.Trimmer.LeftCustom = new CustomTrimmerType(joinedOpeningConfig.Trimmer.Left);
                        joinedOpeningConfig.Trimmer.CenterCustom = new CustomTrimmerType(joinedOpeningConfig.Trimmer.Center);
                        joinedOpeningConfig.Trimmer.RightCustom = new CustomTrimmerType(joinedOpeningConfig.Trimmer.Right);
                        joinedOpeningConfig.Trimmer.CenterCustomRotated = new CustomTrimmerType(joinedOpeningConfig.Trimmer.CenterRotated, true);
                    }
                    else
                    {
                        try
                        {
                            _mainTrimmerType.UpdateFromRuleParameters(_ruleParameters, GroupName, 0, _doc);
                        }
                        catch
                        {
                        }
                    }
                }

            }
            catch
            {
            }
            if(!UseCutsomJoinTrimmers)
            {
                try
                {
                    // Copies StudCount into StudCountRight for every type in all four blocks, so
                    // both sides end up with one count. This runs even when the update above
                    // failed.
                    joinedOpeningConfig.Trimmer.Left.Types.ForEach(x => x.StudCountRight = x.StudCount);
                    joinedOpeningConfig.Trimmer.Center.Types.ForEach(x => x.StudCountRight = x.StudCount);
                    joinedOpeningConfig.Trimmer.Right.Types.ForEach(x => x.StudCountRight = x.StudCount);
                    joinedOpeningConfig.Trimmer.CenterRotated.Types.ForEach(x => x.StudCountRight = x.StudCount);
                }
                catch
                {
                }
            }

        }

        public static TypesFilter InjectAdditionalFilterIfNeeded(TypesFilter typesFilter, ConfigurationType ct)
        {
            return typesFilter;
        }

        /// <summary>
        /// Runs on every rule change. The decorator call is skipped in the main-type mode, where
        /// trimmerBaseDecorator stays null.
        /// </summary>
        public override void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            BeamTypePropertyChanged(sender, e);
            trimmerBaseDecorator?.SecondRowTrimmerTypeVisible(sender, e);
            if (UseCutsomJoinTrimmers)
            {
                try
                {
                    var p = sender as RuleParameterExtended;
                    // Reacts only to this group's beam type rules or to the copy-to-all flag.
                    // UpdateBoolean reads the flag with false as the default.
                    if (p.Name.StartsWith(GroupName + "ruleBeamType") || p.Name == "rpCopyThisTypeToAllTrimmers")
                    {
                        if (_ruleParameters.UpdateBoolean("rpCopyThisTypeToAllTrimmers", false))
                        {
                            // The main type is refreshed from the rules at index 0 before being
                            // published. This way, subscribers to SetTypeForAllJoinedTrimmersEvent
                            // receive the values currently shown.
                            _mainTrimmerType.UpdateFromRuleParameters(_ruleParameters, GroupName, 0, _doc);
                            _eventAggregator.GetEvent<SetTypeForAllJoinedTrimmersEvent>().Publish(_mainTrimmerType);
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}
