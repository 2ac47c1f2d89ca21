/*
 * Builds the nested rule-parameter lists that a settings UI shows for one rotatable framing
 * connection, and copies the edited values back into that connection's configuration object. Init
 * must run first, because it stores the connection config and context that every other method
 * reads. The Create methods then add entries to the base RuleParameters list or to one of four
 * sub-collections, each attached to a group parameter through ValueObject. The matching
 * Set…Visibility and Update… methods find the same entries again by their Name strings.
 * PropertyChangedMy reacts to edits: it keeps LinkToWall and BuildInPlace from both being on, and
 * it hides or shows entries when a join-type parameter changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Ac.Mui;

using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds.Vm;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;

using Autodesk.Revit.DB.Structure;

using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins
{
    /// <summary>
    ///     Base view model for configuring framing connections that support rotation.
    ///     It builds the rule parameters shown in the UI and writes their values back to the connection configuration.
    /// </summary>
    public class RotatableConnectionBaseVM : ComponentWithTypeVM
    {
        /// <summary>
        /// Holds the lengthen entry for T joins and is shown as the contents of the
        /// "splitParametersGroup" parameter; GetCurrentSplitType and UpdateSplitParameters search
        /// it by name.
        /// </summary>
        private readonly ObservableCollectionEx<RuleParameterExtended> _splitParameters = new ObservableCollectionEx<RuleParameterExtended>();
        private readonly ObservableCollectionEx<RuleParameterExtended> _bridgingParameters = new ObservableCollectionEx<RuleParameterExtended>();
        /// <summary>
        /// Holds the frame-host end offset entries and is exposed through the
        /// "frameEndOffsetParametersGroup" parameter built in CreateFrameEndOffsetRuleParameters.
        /// </summary>
        private readonly ObservableCollectionEx<RuleParameterExtended> _frameEndOffsetParameters = new ObservableCollectionEx<RuleParameterExtended>();
        /// <summary>
        /// Holds two sets of entries: the side stud offset entries and the link-to-wall /
        /// build-in-place entries. It is exposed through "sideStudOffsetParametersGroup", and that
        /// group is shown only while at least one entry here is visible.
        /// </summary>
        private readonly ObservableCollectionEx<RuleParameterExtended> _sideStudOffsetParameters = new ObservableCollectionEx<RuleParameterExtended>();
        /// <summary>
        /// Fixed at construction and passed into every CustomJoinTypeIdentity built in
        /// CreateCustomJoinRuleParameters, so it is part of the key used for default custom-join
        /// lookups.
        /// </summary>
        private readonly bool _extendEndsEnabled;

        /// <summary>
        /// The configuration object being edited: Create methods read initial values from it and
        /// Update methods write user values back into it, so it must be set by Init before either
        /// is called.
        /// </summary>
        private RotatableConnectionBase _connectionConfig;
        private StructuralMaterialType _mt;
        private bool _isInstanceConfiguration;
        private WallJoinType _endJoinType;
        private ConfigurationType _ct;
        /// <summary>
        /// Recorded by CreateSplitParameters; UpdateSplitParameters writes the lengthen distance
        /// back only while this is true, because the lengthen entry is only shown for T joins.
        /// </summary>
        private bool _isTJoin = false;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// Stores only the extend-ends flag and the event aggregator; no parameters exist until
        /// Init and the Create methods run.
        /// </summary>
        public RotatableConnectionBaseVM(TypesFilter typesFilter, bool extendEndsEnabled, IEventAggregator eventAggregator) : base(typesFilter)
        {
            _extendEndsEnabled = extendEndsEnabled;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Sets the join context and then runs the base Init with the same document, cache and
        /// configuration type. The connection config is assigned last, so the base Init call cannot
        /// read it from this class. It also turns off the symbolic preview on the rule-parameter
        /// list.
        /// </summary>
        public void Init(Autodesk.Revit.DB.Document doc, BeamTypesCahce beamCache, ConfigurationType ct, RotatableConnectionBase connectionConfig, StructuralMaterialType mt, WallJoinType endJoinType, bool isInstanceConfiguration = false)
        {
            _ct = ct;
            _endJoinType = endJoinType;
            _isInstanceConfiguration = isInstanceConfiguration;
            _mt = mt;
            this.Init(doc, beamCache, ct);
            _connectionConfig = connectionConfig;
            RuleParameters.IsSymbolicPreviewVisible = false;
        }

        /// <summary>
        /// Creates, in this order, the side stud group (if it is missing), the three link-to-wall
        /// entries, the split entries, the frame-end nogging entries and the custom-join parameter.
        /// All of it runs in one try block, so an exception at any step silently skips every later
        /// step.
        /// </summary>
        public void CreateLinkToWallRuleParameters(DefaultFrameInfo defaultFrameInfo, bool isVJoin = false, bool isTJoin = false)
        {
            try
            {
                // The link-to-wall entries go into the side stud offset sub-collection, so its
                // group parameter has to exist in RuleParameters first; the call adds it only when
                // it is not already there.
                CreateSideStudOffsetAndBuildInPlaceGroup();

                string groupName = GroupName + "linkToWall";
                bool isVisible = IsLinkToWallVisible();

                // The three entries below are shown only for V joins, and only when
                // IsLinkToWallVisible allows it. LinkToWall additionally requires the host to be a
                // wall. SetLinkToWallVisibility later recomputes the same conditions by name.
                RuleParameterExtended linkToWall = new RuleParameterExtended
                {
                    IsVisible = isVisible && GLOBAL_STATE.IsWall() && isVJoin,
                    Group = groupName,
                    Name = groupName + "ruleLinkToWall",
                    Caption = Localization.GetString("globalCaptionLinkToWall"),
                    ValueString = Convert.ToString(_connectionConfig.LinkToWall)
                };
                // Values are stored as text through Convert.ToString, so SetDataType tells the
                // entry to treat that text as a boolean; UpdateLinkToWallRuleParameters reads it
                // back with GetValueBoolean.
                linkToWall.SetDataType(typeof(bool));
                _sideStudOffsetParameters.Add(linkToWall);

                RuleParameterExtended buildInPlace = new RuleParameterExtended
                {
                    IsVisible = isVisible && isVJoin,
                    Group = groupName,
                    Name = groupName + "ruleBuildInPlace",
                    Caption = Localization.GetString("labelBuildInPlace"),
                    ValueString = Convert.ToString(_connectionConfig.BuildInPlace)
                };

                buildInPlace.SetDataType(typeof(bool));
                _sideStudOffsetParameters.Add(buildInPlace);

                RuleParameterExtended numElms = new RuleParameterExtended
                {
                    IsVisible = isVisible && isVJoin,
                    Name = groupName + "ruleNumberOfElementsLinkOrBuild",
                    Caption = Localization.GetString("globalCaptionTop_Plate_N"),
                    ValueString = Convert.ToString(_connectionConfig.NumberOfElementsInLinkOrBuild)
                };
                // Typed as an integer, so the update step parses it with GetValueInteger and
                // passes the current count as the other argument.
                numElms.SetDataType(typeof(int));
                _sideStudOffsetParameters.Add(numElms);

                // These three calls run after the link-to-wall entries because they append their
                // own group parameters to RuleParameters, and that sets the display order of the
                // groups.
                CreateSplitParameters(ct, isVJoin, isTJoin, defaultFrameInfo, _endJoinType);
                CreateFrameEndNoggingSettingsParameters(isTJoin);
                CreateCustomJoinRuleParameters();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Returns true whenever OPEN_ALL_TREE is set. Otherwise all four conditions must hold: the
        /// host type is WallFrame, ct is neither NONE nor WoodLog, and no join-type parameter
        /// currently names a custom join. For example, a WallFrame host with a non-custom join and
        /// ct equal to WoodLog gives false unless OPEN_ALL_TREE is on.
        /// </summary>
        private bool IsLinkToWallVisible()
        {
            return !((GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame || ct == ConfigurationType.NONE ||
                    ct == ConfigurationType.WoodLog) || IsCustomJoin(_ruleParameters))
                || GLOBAL_SETTINGS.OPEN_ALL_TREE;
        }

        /// <summary>
        /// Called from PropertyChangedMy when a join-type parameter changes. It uses the same names
        /// as CreateLinkToWallRuleParameters, so renaming an entry there means renaming it here
        /// too. A missing name is swallowed by the catch.
        /// </summary>
        private void SetLinkToWallVisibility(bool isCustomJoin, bool isVJoin = false)
        {
            try
            {
                string groupName = GroupName + "linkToWall";

                // The non-short-circuit & on booleans gives the same result as &&. The entry is
                // visible only for a V join that is not custom and is hosted by a wall.
                _sideStudOffsetParameters.SetVisibilityForParameter(groupName + "ruleLinkToWall", (!isCustomJoin && GLOBAL_STATE.IsWall()) & isVJoin);
                _sideStudOffsetParameters.SetVisibilityForParameter(groupName + "ruleBuildInPlace", !isCustomJoin & isVJoin);
                _sideStudOffsetParameters.SetVisibilityForParameter(groupName + "ruleNumberOfElementsLinkOrBuild", !isCustomJoin & isVJoin);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Adds the frame-end split parameter built by TopAndBottomPlateSplitShortenVm and the
        /// "splitParametersGroup" container, then adds the lengthen entry into that container.
        /// Which of the two is visible depends on whether the join is a T join.
        /// </summary>
        private void CreateSplitParameters(ConfigurationType ct, bool isVJoin, bool isTJoin, DefaultFrameInfo defaultFrameInfo, WallJoinType connectionType)
        {
            _isTJoin = isTJoin;
            string groupName = GroupName + "Split";

            // Shown only for T joins; the frame-end split parameter added below is given the
            // opposite visibility, so exactly one of the two is visible at a time.
            RuleParameterExtended splitParametersGroup = new RuleParameterExtended
            {
                IsVisible = isTJoin,
                ToolTipDescription = "Black",
                Name = "splitParametersGroup",
                Caption = FramingLocalizationUtils.GetString("globalCaptionPlateSplitParameters"),
                ValueObject = _splitParameters,
            };

            CustomConnectionBaseUiData uiData = null;
            CustomConnectionBaseUiData uiDataVm = defaultFrameInfo.TopPlateSettings.Block.UiData;
            // uiData stays null unless the top plate block UiData exists and its type list exists
            // but is empty. When uiDataVm or AllAvailableTypes is null, the null-conditional
            // result is null, which does not equal false, so the fill is skipped.
            if (uiDataVm?.AllAvailableTypes?.Any() == false)
            {
                uiData = new CustomConnectionBaseUiData();
                RuleParameterExtended parameter = new RuleParameterExtended();
                // Fills a throwaway parameter with the beam types allowed by the type filter, the
                // material and the family filter for ct, and then only its KeyValues are kept as
                // the available types.
                DefaultSettingsUtilities.FillBeamTypes(dma, _typesFilter, GLOBAL_SETTINGS.GlobalBeamsCache, _mt, parameter, GLOBAL_STATE.GetFamilyFilter(dma, ct), ct, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct));
                uiData.AllAvailableTypes = parameter.KeyValues;
            }

            // The split view model gets the live connection config, the frame info and the event
            // aggregator. The returned parameter is added directly to RuleParameters rather than
            // into a sub-collection.
            RuleParameterExtended splitParameterForFrameEnds = new TopAndBottomPlateSplitShortenVm(_connectionConfig, defaultFrameInfo, _eventAggregator)
                .CreateSplitParameters(isVJoin, isTJoin, uiData, connectionType);
            splitParameterForFrameEnds.IsVisible = !isTJoin;
            RuleParameters.Add(splitParameterForFrameEnds);
            RuleParameters.Add(splitParametersGroup);

            try
            {
                // Reads the lengthen distance from the first PlateSplitData of the top plate. If
                // that list is empty, FirstOrDefault gives null, the property access throws, and
                // the catch leaves the lengthen entry out.
                RuleParameterExtended lengthenTopBottomPlate = RuleParameterExtended.CreateLength(dma, $"{groupName}rpLengthenTopBottomPlate", FramingLocalizationUtils.GetString("globalCaptionLengthenTopBottomPlate"),
                    _connectionConfig.PlatesSplitInfo.TopPlate.PlateSplitData.FirstOrDefault().LengthenDistance, "", true, false, GroupName);
                lengthenTopBottomPlate.IsVisible = isTJoin;
                lengthenTopBottomPlate.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDouble);
                _splitParameters.Add(lengthenTopBottomPlate);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Adds the bridging group (hidden for T joins), attaches the property-change handler to
        /// its sub-collection, and adds one boolean entry for connecting nogging to the external
        /// frame-end stud.
        /// </summary>
        private void CreateFrameEndNoggingSettingsParameters(bool isTJoin)
        {
            RuleParameterExtended bridgingParametersGroup = new RuleParameterExtended
            {
                ToolTipDescription = "Black",
                Name = "frameEndNoggingSettingsParametersGroup",
                Caption = FramingLocalizationUtils.GetString("globalCaptionBridgingParameters"),
                ValueObject = _bridgingParameters,
                IsVisible = !isTJoin
            };
            RuleParameters.Add(bridgingParametersGroup);

            // With USE_WEAK_EVENTS on, PropertyChangedMy is wrapped by MakeWeakSpecial together
            // with a detach callback. Otherwise it is attached directly.
            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                _bridgingParameters.SetPropertyChangedEventHandler(
                    EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy,
                        h =>
                        {
                            _splitParameters.PropertyChanged -= h;
                        }
                    ));
            }
            else
            {
                _bridgingParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            }

            // This boolean entry has a fixed name with no GroupName prefix, and
            // UpdateFrameEndNoggingSettingsParameters looks it up with exactly that string.
            _bridgingParameters.Add(
                RuleParameterExtended.CreateBooleanParameter("ruleConnectNoggingToExternalFrameEndStud",
                    Localization.GetString("globalCaptionConnectNogingToExternalWallEndStud"),
                    _connectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud, true));
        }

        /// <summary>
        /// Copies the lengthen distance back only for T joins. The nested catch absorbs a missing
        /// entry or an empty PlateSplitData list, and in those cases the stored distance is left
        /// unchanged.
        /// </summary>
        public void UpdateSplitParameters()
        {
            try
            {
                if (_isTJoin)
                {
                    string groupName = GroupName + "Split";

                    try
                    {
                        // The current distance is passed as the other argument to
                        // UpdateDoubleLength, and the result is written to the same first
                        // PlateSplitData item it was read from.
                        _connectionConfig.PlatesSplitInfo.TopPlate.PlateSplitData.FirstOrDefault().LengthenDistance = _splitParameters.UpdateDoubleLength($"{groupName}rpLengthenTopBottomPlate", dma, _connectionConfig.PlatesSplitInfo.TopPlate.PlateSplitData.FirstOrDefault().LengthenDistance);
                    }
                    catch
                    {
                        
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Writes the nogging flag back from the bridging sub-collection, passing the current flag
        /// as the other argument. Any exception leaves the stored flag unchanged.
        /// </summary>
        public void UpdateFrameEndNoggingSettingsParameters()
        {
            try
            {
                _connectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud =
                    _bridgingParameters.UpdateBoolean("ruleConnectNoggingToExternalFrameEndStud",
                        _connectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Takes the text value of the "ruleSplitType" entry and parses it as a SplitMode member
        /// name. If no such entry is in the collection, Find returns null and the call throws.
        /// </summary>
        private SplitMode GetCurrentSplitType()
        {
            return (SplitMode)Enum.Parse(typeof(SplitMode), _splitParameters.ToList().Find(x => x.Name == "ruleSplitType").GetValueString());
        }

        /// <summary>
        /// The three link-to-wall values and the split update share one try block, so a missing
        /// link entry also skips UpdateSplitParameters. The nogging and custom-join updates run
        /// after the block and so run in every case.
        /// </summary>
        public void UpdateLinkToWallRuleParameters()
        {
            try
            {
                string linkToWalllGroupname = GroupName + "linkToWall";

                // First throws when the name is absent. Each name must match the one built in
                // CreateLinkToWallRuleParameters, including the GroupName + "linkToWall" prefix.
                _connectionConfig.LinkToWall = _sideStudOffsetParameters.First(x => x.Name == linkToWalllGroupname + "ruleLinkToWall").GetValueBoolean();
                _connectionConfig.BuildInPlace = _sideStudOffsetParameters.First(x => x.Name == linkToWalllGroupname + "ruleBuildInPlace").GetValueBoolean();
                _connectionConfig.NumberOfElementsInLinkOrBuild =  _sideStudOffsetParameters.First(x => x.Name == linkToWalllGroupname + "ruleNumberOfElementsLinkOrBuild").GetValueInteger(_connectionConfig.NumberOfElementsInLinkOrBuild);


                UpdateSplitParameters();
            }
            catch
            {
                
            }

            UpdateFrameEndNoggingSettingsParameters();
            UpdateCustomJoinParameters();



        }

        /// <summary>
        /// Picks the captions from the frame end type and then builds the eight side stud offset
        /// entries with them.
        /// </summary>
        public void CreateSideStudOffsetRuleParameters(JoinTypeInfo jti, FrameEndType endType)
        {
            string sideToSideStudOffsetSecondCaption;
            string sideStudOffsetCaption = GetSideStudOffsetCaption(endType, out sideToSideStudOffsetSecondCaption);

            CreateSideStudOffsetRuleParameters(sideStudOffsetCaption, jti, sideToSideStudOffsetSecondCaption);
        }

        /// <summary>
        /// The checks run in order and later matches overwrite earlier captions. A side-to-side
        /// type gets the side-to-side caption; a first-virtual-beam type gets the two end-extension
        /// captions; and _2YSDDD0XSpecial sets the first caption to the second end-extension text.
        /// The second caption keeps its default unless the first-virtual-beam check matched.
        /// </summary>
        private static string GetSideStudOffsetCaption(FrameEndType endType, out string sideToSideStudOffsetSecondCaption)
        {
            sideToSideStudOffsetSecondCaption = Localization.GetString("globalCaptionSideToSideStudOffsetSecond");
            string sideStudOffsetCaption = Localization.GetString("globalCaptionSideStudOffset");
            if (endType.IsSideToSideStudOffset())
            {
                sideStudOffsetCaption = Localization.GetString("globalCaptionSideToSideStudOffset");
            }
            if (endType.IsFirstVirtualBeam())
            {
                sideStudOffsetCaption = Localization.GetString("globalCaptionEndExtension");
                sideToSideStudOffsetSecondCaption = Localization.GetString("globalCaptionEndExtensionSecond");
            }
            if (endType == FrameEndType._2YSDDD0XSpecial)
            {
                sideStudOffsetCaption = Localization.GetString("globalCaptionEndExtensionSecond");
            }

            return sideStudOffsetCaption;
        }

        /// <summary>
        /// Adds four first-side entries and then four second-side entries: offset,
        /// recalculate-by-connection-angle, bisecting offset and recalculate-by-bisecting-angle.
        /// Each is added in its own try block, so one failure does not stop the others. Visibility
        /// is applied at the end from jti.
        /// </summary>
        public void CreateSideStudOffsetRuleParameters(string sideStudOffsetCaption, JoinTypeInfo jti, string sideToSideStudOffsetSecondCaption = "")
        {
            // An empty or whitespace caption from a caller falls back to the default second-side
            // caption; this overload's optional argument defaults to an empty string.
            if (string.IsNullOrWhiteSpace(sideToSideStudOffsetSecondCaption))
            {
                sideToSideStudOffsetSecondCaption = Localization.GetString("globalCaptionSideToSideStudOffsetSecond");
            }

            // The group container is created here as well as in CreateLinkToWallRuleParameters,
            // and because the helper checks by name first, calling both adds only one group.
            CreateSideStudOffsetAndBuildInPlaceGroup();

            try
            {
                // The offset is shown in document length units through CreateLength;
                // UpdateSideStudOffsetRuleParameters reads it back by the same GroupName +
                // "ruleSideStudOffset" key.
                RuleParameterExtended sideStudOffset = RuleParameterExtended.CreateLength(dma, GroupName + "ruleSideStudOffset", sideStudOffsetCaption,
                    _connectionConfig.SideStudOffset, "", true, false, GroupName);
                sideStudOffset.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDoubleValuePossitive);
                _sideStudOffsetParameters.Add(sideStudOffset);
            }
            catch
            {
                
            }

            try
            {
                // Boolean entries store Convert.ToString of the config flag and are marked as bool
                // so that GetValueBoolean can parse them during update.
                RuleParameterExtended rpRecalculateSideStudOffsetByConnectionAngle = new RuleParameterExtended
                {
                    
                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateSideStudOffsetByConnectionAngle",
                    Caption = Localization.GetString("globalCaptionRecalculateSideStudOffsetByConnectionAngle"),
                    ValueString = Convert.ToString(_connectionConfig.RecalculateSideStudOffsetByConnectionAngle)
                };
                rpRecalculateSideStudOffsetByConnectionAngle.SetDataType(typeof(bool));
                _sideStudOffsetParameters.Add(rpRecalculateSideStudOffsetByConnectionAngle);
            }
            catch
            {
                
            }


            try
            {
                // The bisecting offset reuses the first caption but has a different key, and its
                // validator is Validator.ValidateDouble rather than the one used for the other
                // three offsets.
                RuleParameterExtended sideStudOffset = RuleParameterExtended.CreateLength(dma, GroupName + "rpSideStudOffsetBisecting", sideStudOffsetCaption,
                    _connectionConfig.SideStudOffsetBisecting, "", true, false, GroupName);
                sideStudOffset.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDouble);
                _sideStudOffsetParameters.Add(sideStudOffset);
            }
            catch
            {
                
            }
            try
            {
                RuleParameterExtended rpRecalculateSideStudOffsetByBisectingAngle = new RuleParameterExtended
                {
                    
                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateSideStudOffsetByBisectingAngle",
                    Caption = Localization.GetString("globalCaptionRecalculateSideStudOffsetByBisectingAngle"),
                    ValueString = Convert.ToString(_connectionConfig.RecalculateeSideStudEndOffsetByBisectionAngle)
                };
                rpRecalculateSideStudOffsetByBisectingAngle.SetDataType(typeof(bool));
                _sideStudOffsetParameters.Add(rpRecalculateSideStudOffsetByBisectingAngle);
            }
            catch
            {

            }

            try
            {
                RuleParameterExtended sideStudOffsetSecond = RuleParameterExtended.CreateLength(dma, GroupName + "ruleSideStudOffsetSecond", sideToSideStudOffsetSecondCaption, 
                    _connectionConfig.SideStudOffsetSecond, "", true, false, GroupName);
                sideStudOffsetSecond.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDoubleValuePossitive);
                _sideStudOffsetParameters.Add(sideStudOffsetSecond);
            }
            catch
            {
                
            }

            try
            {
                RuleParameterExtended rpRecalculateSideStudOffsetSecondByConnectionAngle = new RuleParameterExtended
                    {
                        
                        Group = GroupName,
                        Name = GroupName + "ruleRecalculateSideStudOffsetSecondByConnectionAngle",
                        Caption = Localization.GetString("globalCaptionRecalculateSideStudOffsetByConnectionAngle"),
                        ValueString = Convert.ToString(_connectionConfig.RecalculateSideStudOffsetSecondByConnectionAngle)
                    };
                rpRecalculateSideStudOffsetSecondByConnectionAngle.SetDataType(typeof(bool));
                _sideStudOffsetParameters.Add(rpRecalculateSideStudOffsetSecondByConnectionAngle);
            }
            catch
            {
            }
            try
            {
                RuleParameterExtended sideStudOffsetSecond = RuleParameterExtended.CreateLength(dma, GroupName + "ruleSideStudOffsetSecondBisecting", sideToSideStudOffsetSecondCaption,
                    _connectionConfig.SideStudOffsetSecondBisecting, "", true, false, GroupName);
                sideStudOffsetSecond.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDoubleValuePossitive);
                _sideStudOffsetParameters.Add(sideStudOffsetSecond);
            }
            catch
            {

            }
            try
            {
                // The name puts "Second" at the end, unlike the other second-side keys.
                // SetSideStudOffsetRuleParametersVisibility and UpdateSideStudOffsetRuleParameters
                // use this same spelling.
                RuleParameterExtended rpRecalculateSideStudOffsetByBisectingAngle = new RuleParameterExtended
                {

                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateSideStudOffsetByBisectingAngleSecond",
                    Caption = Localization.GetString("globalCaptionRecalculateSideStudOffsetByBisectingAngle"),
                    ValueString = Convert.ToString(_connectionConfig.RecalculateeSideStudEndOffsetSecondByBisectionAngle)
                };
                rpRecalculateSideStudOffsetByBisectingAngle.SetDataType(typeof(bool));
                _sideStudOffsetParameters.Add(rpRecalculateSideStudOffsetByBisectingAngle);
            }
            catch
            {

            }

            SetSideStudOffsetRuleParametersVisibility(jti);
        }

        /// <summary>
        /// Adds the "sideStudOffsetParametersGroup" container only if RuleParameters has no entry
        /// with that name, so repeated create calls do not add a second group.
        /// </summary>
        private void CreateSideStudOffsetAndBuildInPlaceGroup()
        {
            if (!RuleParameters.Any(x => x.Name == "sideStudOffsetParametersGroup"))
            {
                RuleParameterExtended sideStudOffsetParametersGroup = new RuleParameterExtended
                {
                    ToolTipDescription = "Black",
                    Name = "sideStudOffsetParametersGroup",
                    Caption = Localization.GetString("globalCaptionEndConnectionParameters"),
                    ValueObject = _sideStudOffsetParameters,
                };
                RuleParameters.Add(sideStudOffsetParametersGroup);
            }
        }

        /// <summary>
        /// Shows the plain offsets from jti.IsDistance and jti.IsDistanceSecond; the bisecting
        /// offsets and the recalculate flags also need jti.IsVJoin. With the default end type
        /// _0Y0X0Z the captions are not touched. The group visibility is then recomputed.
        /// </summary>
        public void SetSideStudOffsetRuleParametersVisibility(JoinTypeInfo jti, FrameEndType currentFrameEndType = FrameEndType._0Y0X0Z)
        {
            try
            {
                // Each lookup has its own try, so when an entry was never created, First throws
                // only for that one and the remaining visibilities are still set.
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffset").IsVisible = jti.IsDistance;
            }
            catch
            {
                
            }
            try
            {
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "rpSideStudOffsetBisecting").IsVisible = jti.IsDistance && jti.IsVJoin;
            }
            catch
            {

            }
            try
            {
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetByConnectionAngle").IsVisible = jti.IsDistance && jti.IsVJoin;
            }
            catch
            {

            }
            try
            {
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetByBisectingAngle").IsVisible = jti.IsDistance && jti.IsVJoin;
            }
            catch
            {

            }
            try
            {
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffsetSecond").IsVisible = jti.IsDistanceSecond;
            }
            catch
            {

            }
            try
            {
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffsetSecondBisecting").IsVisible = jti.IsDistanceSecond && jti.IsVJoin;
            }
            catch
            {

            }
            try
            {
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetSecondByConnectionAngle").IsVisible = jti.IsDistanceSecond && jti.IsVJoin;
            }
            catch
            {
                
            }
            try
            {
                _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetByBisectingAngleSecond").IsVisible = jti.IsDistanceSecond && jti.IsVJoin;
            }
            catch
            {

            }

            // A non-default end type refreshes the captions of the four offset entries with the
            // same rules GetSideStudOffsetCaption applies at creation time.
            if (currentFrameEndType != FrameEndType._0Y0X0Z)
            {
                try
                {
                    string sideToSideStudOffsetSecondCaption;
                    string sideStudOffsetCaption = GetSideStudOffsetCaption(currentFrameEndType, out sideToSideStudOffsetSecondCaption);
                    _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffset").Caption = sideStudOffsetCaption;
                    _sideStudOffsetParameters.First(x => x.Name == GroupName + "rpSideStudOffsetBisecting").Caption = sideStudOffsetCaption;
                    _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffsetSecond").Caption = sideToSideStudOffsetSecondCaption;
                    _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffsetSecondBisecting").Caption = sideToSideStudOffsetSecondCaption;
                }
                catch
                {

                }
            }


            try
            {
                // The group is shown when any child is visible, including the link-to-wall
                // entries. Unlike PropertyChangedMy, this check ignores OPEN_ALL_TREE.
                bool isVisible = _sideStudOffsetParameters.Any(x => x.IsVisible);
                _ruleParameters.SetVisibilityForParameter("sideStudOffsetParametersGroup", isVisible);

            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes all eight side stud values back by name. Each one sits in its own try block, so a
        /// missing or unparsable entry leaves only that config field unchanged.
        /// </summary>
        public void UpdateSideStudOffsetRuleParameters()
        {
            try
            {
                // The current config value is passed as the other argument to the length parser
                // along with dma.
                _connectionConfig.SideStudOffset = _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffset").GetLenghtValueDoubleFromDoubleOfFractional(dma, _connectionConfig.SideStudOffset);
            }
            catch
            {
                
            }
            try
            {
                _connectionConfig.SideStudOffsetBisecting = _sideStudOffsetParameters.First(x => x.Name == GroupName + "rpSideStudOffsetBisecting").GetLenghtValueDoubleFromDoubleOfFractional(dma, _connectionConfig.SideStudOffsetBisecting);
            }
            catch
            {
                
            }
            try
            {
                _connectionConfig.RecalculateSideStudOffsetByConnectionAngle = _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetByConnectionAngle").GetValueBoolean();
            }
            catch
            {
                
            }
            try
            {
                _connectionConfig.RecalculateeSideStudEndOffsetByBisectionAngle = _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetByBisectingAngle").GetValueBoolean();
            }
            catch
            {
                
            }


            try
            {
                _connectionConfig.SideStudOffsetSecond = _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffsetSecond").GetLenghtValueDoubleFromDoubleOfFractional(dma, _connectionConfig.SideStudOffsetSecond);
            }
            catch
            {
                
            }
            try
            {
                _connectionConfig.RecalculateSideStudOffsetSecondByConnectionAngle = _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetSecondByConnectionAngle").GetValueBoolean();
            }
            catch
            {
                
            }
            try
            {
                _connectionConfig.SideStudOffsetSecondBisecting = _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleSideStudOffsetSecondBisecting").GetLenghtValueDoubleFromDoubleOfFractional(dma, _connectionConfig.SideStudOffsetSecondBisecting);
            }
            catch
            {

            }
            try
            {
                _connectionConfig.RecalculateeSideStudEndOffsetSecondByBisectionAngle = _sideStudOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateSideStudOffsetByBisectingAngleSecond").GetValueBoolean();
            }
            catch
            {

            }

        }

        /// <summary>
        /// Adds the block length, block spacing and block bottom offset entries straight into
        /// RuleParameters, not into a sub-collection, each shown according to its own jti flag.
        /// </summary>
        public void CreateBlockRuleParameters(JoinTypeInfo jti, bool isLJoin = false)
        {

            try
            {
                RuleParameterExtended BlockLength = RuleParameterExtended.CreateLength(dma, GroupName + "ruleBlockLength", Localization.GetString("globalCaptionBlockLength"),
                    _connectionConfig.BlockLength, "", true, false, GroupName);
                BlockLength.IsVisible = jti.IsBlockingLength;
                BlockLength.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDoubleValuePossitive);
                RuleParameters.Add(BlockLength);
            }
            catch
            {

            }
            try
            {
                RuleParameterExtended Blocking = RuleParameterExtended.CreateLength(dma, GroupName + "ruleSideBlockSpacing", Localization.GetString("globalCaptionBlockSpacing"),
                _connectionConfig.BlockMaxSpacing, "", true, false, GroupName);
                Blocking.IsVisible = jti.IsBlocking;
                Blocking.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDoubleValuePossitive);
                RuleParameters.Add(Blocking);
            }
            catch
            {

            }
            try
            {
                RuleParameterExtended BlockBottomOffset = new RuleParameterExtended
                {
                    IsVisible = jti.IsBlockingOffset,
                    Group = GroupName,
                    Name = GroupName + "ruleBlockBottomOffset",
                    Caption = Localization.GetString("globalCaptionBlockBottomOffset"),
                    ValueString = Convert.ToString(_connectionConfig.BlockBottomOffset)
                };
                // For an L join whose jti hides the bottom offset option, the stored value is
                // replaced with true. For example, an L join with IsBlockingOffset false shows a
                // hidden entry set to "True", and UpdateBlockRuleParameters then writes true into
                // BlockBottomOffset.
                if (isLJoin)
                {
                    if (!jti.IsBlockingOffset)
                    {
                        BlockBottomOffset.ValueString = Convert.ToString(true);
                    }
                }
                BlockBottomOffset.SetDataType(typeof(bool));
                _ruleParameters.Add(BlockBottomOffset);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reapplies the three jti visibility flags to the block entries by name. A missing entry
        /// is skipped by its own catch.
        /// </summary>
        public void SetBlockingRuleParametersVisibility(JoinTypeInfo jti)
        {
            try
            {
                RuleParameters.First(x => x.Name == GroupName + "ruleBlockLength").IsVisible = jti.IsBlockingLength;
            }
            catch
            {

            }
            try
            {
                RuleParameters.First(x => x.Name == GroupName + "ruleSideBlockSpacing").IsVisible = jti.IsBlocking;
            }
            catch
            {

            }
            try
            {
                RuleParameters.First(x => x.Name == GroupName + "ruleBlockBottomOffset").IsVisible = jti.IsBlockingOffset;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Copies block length, maximum spacing and the bottom offset flag back into the config.
        /// Each read is independent, so a failure changes only its own field.
        /// </summary>
        public void UpdateBlockRuleParameters()
        {
            try
            {
                _connectionConfig.BlockLength =
                    RuleParameters.First(x => x.Name == GroupName + "ruleBlockLength").GetLenghtValueDoubleFromDoubleOfFractional(dma, _connectionConfig.BlockLength);
            }
            catch
            {

            }
            try
            {
                _connectionConfig.BlockMaxSpacing =
                    RuleParameters.First(x => x.Name == GroupName + "ruleSideBlockSpacing").GetLenghtValueDoubleFromDoubleOfFractional(dma, _connectionConfig.BlockMaxSpacing);
            }
            catch
            {

            }
            try
            {
                _connectionConfig.BlockBottomOffset =
                    RuleParameters.First(x => x.Name == GroupName + "ruleBlockBottomOffset").GetValueBoolean();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the frame extension group and five entries. All steps share one try block, so an
        /// exception stops every entry after it from being added.
        /// </summary>
        public void CreateFrameEndOffsetRuleParameters(bool recalculateByConnectionAngleIsVisible = false)
        {
            
            try
            {
                RuleParameterExtended sideStudOffsetParametersGroup = new RuleParameterExtended
                {
                    ToolTipDescription = "Black",
                    Name = "frameEndOffsetParametersGroup",
                    Caption = Localization.GetString("globalCaptionFrameExtensionParameters"),
                    ValueObject = _frameEndOffsetParameters,
                };
                RuleParameters.Add(sideStudOffsetParametersGroup);

                RuleParameterExtended AddCoreThicknessToFrameHostEndOffset = RuleParameterExtended.CreateBooleanParameter(GroupName + "AddCoreThicknessToFrameHostEndOffset",
                        Localization.GetString("globalCaptionAddCoreThicknessToFrameHostOffset"), _connectionConfig.AddCoreThicknessToFrameHostEndOffset, true);
                // The core-thickness option is shown only when the end join is a free L join, the
                // configuration type is not a main frame, and OPEN_ALL_TREE is set.
                AddCoreThicknessToFrameHostEndOffset.IsVisible = _endJoinType.IsFreeLJoin() && !_ct.IsMainFrame() && GLOBAL_SETTINGS.OPEN_ALL_TREE;
                _frameEndOffsetParameters.Add(AddCoreThicknessToFrameHostEndOffset);

                // The offset is shown with its sign flipped. For example, a stored
                // FrameHostEndOffset of -50 appears as 50, and the update step flips it back. The
                // secondary offset below follows the same rule.
                RuleParameterExtended frameHostEndOffset = RuleParameterExtended.CreateLength(dma, GroupName + "rpFrameHostEndOffset", Localization.GetString("globalCaptionFrameHostEndOffset"),
                    -_connectionConfig.FrameHostEndOffset, "", true, false, GroupName);
                frameHostEndOffset.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDouble);
                _frameEndOffsetParameters.Add(frameHostEndOffset);

                RuleParameterExtended recalculateEndOffsetByConnectionAngle = new RuleParameterExtended
                {
                    
                    IsVisible = recalculateByConnectionAngleIsVisible || GLOBAL_SETTINGS.OPEN_ALL_TREE,
                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateFrameHostEndOffsetByConnectionAngle",
                    Caption = Localization.GetString("globalCaptionRecalculateFrameHostEndOffsetByConnectionAngle"),
                    ValueString = Convert.ToString(_connectionConfig.RecalculateEndOffsetByConnectionAngle)
                };
                recalculateEndOffsetByConnectionAngle.SetDataType(typeof(bool));
                _frameEndOffsetParameters.Add(recalculateEndOffsetByConnectionAngle);


                RuleParameterExtended frameHostEndOffsetSecond = RuleParameterExtended.CreateLength(dma, GroupName + "rpFrameHostEndOffsetSecond", Localization.GetString("globalCaptionFrameHostEndOffsetSecondary"),
                    -_connectionConfig.FrameHostEndOffsetSecond, "", true, false, GroupName);
                // The secondary offset and both recalculate flags are visible only when the caller
                // asks for them or OPEN_ALL_TREE is on.
                frameHostEndOffsetSecond.IsVisible = recalculateByConnectionAngleIsVisible || GLOBAL_SETTINGS.OPEN_ALL_TREE;
                frameHostEndOffsetSecond.ValidationCallback = new WeakFunc<Autodesk.Revit.DB.Document, RuleParameterExtended, string>(Validator.ValidateDouble);
                _frameEndOffsetParameters.Add(frameHostEndOffsetSecond);

                RuleParameterExtended recalculateEndOffsetByBisectingAngle = new RuleParameterExtended
                {
                    
                    IsVisible = recalculateByConnectionAngleIsVisible || GLOBAL_SETTINGS.OPEN_ALL_TREE,
                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateFrameHostEndOffsetByBisectingAngle",
                    Caption = Localization.GetString("globalCaptionRecalculateFrameHostEndOffsetByBisectionAngle"),
                    ValueString = Convert.ToString(_connectionConfig.RecalculateEndOffsetByBisectionAngle)
                };
                recalculateEndOffsetByBisectingAngle.SetDataType(typeof(bool));
                _frameEndOffsetParameters.Add(recalculateEndOffsetByBisectingAngle);


                RuleParameterExtended mainFrameStud = new RuleParameterExtended
                {
                    
                    IsVisible = (GLOBAL_SETTINGS.IsFrameEndSplitsEnabled(ct, dma) && ct != ConfigurationType.NONE && GLOBAL_STATE.IsWall()) || GLOBAL_SETTINGS.OPEN_ALL_TREE,
                    Group = GroupName,
                    Name = GroupName + "ruleRecalculateFrameHostEndOffsetByMainFrameStud",
                    Caption = Localization.GetString("globalCaptionRecalculateFrameHostEndOffsetByMainFrameStud"),
                    ValueString = Convert.ToString(_connectionConfig.RecalculateFrameEndOffsetByMainFrame)
                };
                mainFrameStud.SetDataType(typeof(bool));
                _frameEndOffsetParameters.Add(mainFrameStud);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the frame extension values back, undoing the sign flip for the two offsets. Each
        /// field is read in its own try block.
        /// </summary>
        public void UpdateFrameEndOffsetRuleParameters()
        {
            try
            {
                // FindParameter is used here instead of First, and a failure at this point is
                // caught like the others, leaving the stored flag unchanged.
                _connectionConfig.AddCoreThicknessToFrameHostEndOffset =
                    _frameEndOffsetParameters.FindParameter(GroupName + "AddCoreThicknessToFrameHostEndOffset").
                        GetValueBoolean();
            }
            catch
            {

            }

            try
            {
                // Both the parsed value and the current value passed in use the displayed sign,
                // and the leading minus restores the stored sign. For example, the user enters 30
                // and FrameHostEndOffset becomes -30.
                _connectionConfig.FrameHostEndOffset =
                    -_frameEndOffsetParameters.First(x => x.Name == GroupName + "rpFrameHostEndOffset").GetLenghtValueDoubleFromDoubleOfFractional(dma, -_connectionConfig.FrameHostEndOffset);
            }
            catch
            {

            }

            try
            {
                _connectionConfig.FrameHostEndOffsetSecond =
                    -_frameEndOffsetParameters.First(x => x.Name == GroupName + "rpFrameHostEndOffsetSecond").GetLenghtValueDoubleFromDoubleOfFractional(dma, -_connectionConfig.FrameHostEndOffsetSecond);
            }
            catch
            {

            }
            try
            {
                _connectionConfig.RecalculateFrameEndOffsetByMainFrame = _frameEndOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateFrameHostEndOffsetByMainFrameStud").GetValueBoolean();
            }
            catch
            {

            }

            try
            {
                _connectionConfig.RecalculateEndOffsetByConnectionAngle = _frameEndOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateFrameHostEndOffsetByConnectionAngle").GetValueBoolean();
            }
            catch
            {

            }
            try
            {
                _connectionConfig.RecalculateEndOffsetByBisectionAngle = _frameEndOffsetParameters.First(x => x.Name == GroupName + "ruleRecalculateFrameHostEndOffsetByBisectingAngle").GetValueBoolean();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Handles edits to rule parameters: it enforces that link-to-wall and build-in-place are
        /// never both on, switches between custom-join and standard entries when a join-type
        /// parameter changes, and then recomputes whether the side stud group is shown.
        /// </summary>
        public override void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                string linkToWalllGroupname = GroupName + "linkToWall";

                if (sender is RuleParameterExtended rp)
                {
                    // The names are matched with StartsWith against the GroupName-prefixed keys
                    // built in CreateLinkToWallRuleParameters. Turning LinkToWall on clears
                    // BuildInPlace if it was set.
                    if (rp.Name.StartsWith(linkToWalllGroupname + "ruleLinkToWall"))
                    {
                        if (rp.GetValueBoolean())
                        {
                            // This looks in the side stud offset sub-collection, where these
                            // entries were added. When the lookup finds nothing, First throws and
                            // the outer catch ends handling of the event.
                            RuleParameterExtended linkBuildInPlace = _sideStudOffsetParameters.First(x => x.Name == linkToWalllGroupname + "ruleBuildInPlace");
                            if (linkBuildInPlace.GetValueBoolean())
                            {
                                linkBuildInPlace.ValueString = false.ToString();
                            }
                        }
                    }
                    // This is the reverse case: turning BuildInPlace on clears LinkToWall, so at
                    // most one of the two stays true after the handler runs.
                    if (rp.Name.StartsWith(linkToWalllGroupname + "ruleBuildInPlace"))
                    {
                        if (rp.GetValueBoolean())
                        {
                            RuleParameterExtended linkToWallParam = _sideStudOffsetParameters.First(x => x.Name == linkToWalllGroupname + "ruleLinkToWall");
                            if (linkToWallParam.GetValueBoolean())
                            {
                                linkToWallParam.ValueString = false.ToString();
                            }
                        }
                    }

                    try
                    {
                        // These four names are the join-type selectors that IsCustomJoin also
                        // checks. When one changes, the custom-join parameter is shown or hidden,
                        // the standard type groups get the opposite visibility, material entries
                        // are hidden, and the link-to-wall entries are updated.
                        if (rp.Name == "FreeEndType" || rp.Name == "ruleLeftWallEndType" || rp.Name == "ruleTJoinType" || rp.Name == "ruleVJoinType" )
                        {
                            bool isCustomJoin = IsCustomJoin(rp);
                            RuleParameters.SetVisibilityForParameter("customJoinRuleParameter", isCustomJoin);
                            RuleParameters.SetVisibilityForParametersStartingWith("LNonRotatableType", !isCustomJoin);
                            RuleParameters.SetVisibilityForParametersStartingWith("CommonTypeInfoBase", !isCustomJoin);
                            RuleParameters.SetVisibilityForParametersContaining("ruleMaterial", false);
                            // Only a change to "ruleVJoinType" passes true for the V-join
                            // argument, so a change to any of the other three selectors hides the
                            // link-to-wall entries.
                            SetLinkToWallVisibility(isCustomJoin, rp.Name == "ruleVJoinType");
                        }
                    }
                    catch
                    {
                        
                    }

                    try
                    {
                        // Skipped when the changed parameter is the group itself. Otherwise the
                        // group is shown when any child is visible or when OPEN_ALL_TREE is on.
                        if (rp.Name != "sideStudOffsetParametersGroup")
                        {
                            RuleParameterExtended sideStudOffsetParametersGroup = RuleParameters.FindParameter("sideStudOffsetParametersGroup");
                            if (sideStudOffsetParametersGroup != null)
                            {
                                bool isVisible = _sideStudOffsetParameters.Any(x => x.IsVisible) || GLOBAL_SETTINGS.OPEN_ALL_TREE;
                                sideStudOffsetParametersGroup.IsVisible = isVisible;
                            }
                        }

                            
                    }
                    catch
                    {

                    }
                }

            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Reads the parameter's value text and parses it as an enum member name. "ruleTJoinType"
        /// is parsed as TJoinType and the other names as FrameEndType. Any parse failure or null
        /// value returns false.
        /// </summary>
        private static bool IsCustomJoin(RuleParameterExtended rp)
        {
            string value;

            try
            {
                value = rp.GetValueString();
                // Replace swaps every "F" in the text for "_", so a value that starts with F can
                // match enum member names that start with an underscore, such as _0Y0X0Z.
                if (value.StartsWith("F"))
                {
                    value = value.Replace("F", "_");
                }

                if (rp.Name == "ruleTJoinType")
                {
                    TJoinType tJoinType = (TJoinType) Enum.Parse(typeof(TJoinType), value);
                    return tJoinType.IsCustomJoin();
                }

                FrameEndType frameEndType = (FrameEndType) Enum.Parse(typeof(FrameEndType), value);
                return frameEndType.IsCustomJoin();
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Checks the selector names in a fixed order and returns the answer for the first one
        /// found, so later names are not looked at. It returns false when none of them is present.
        /// </summary>
        private static bool IsCustomJoin(ObservableCollectionEx<RuleParameterExtended> ruleParameters)
        {
            try
            {
                List<string> parameterNames = new List<string>
                {
                    "FreeEndType", "ruleLeftWallEndType", "ruleTJoinType", "ruleVJoinType"
                };

                foreach (string parameterName in parameterNames)
                {
                    RuleParameterExtended rp = ruleParameters.FindParameter(parameterName);
                    if (rp != null)
                    {
                        return IsCustomJoin(rp);
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// SplitMode.Shorten gets the shorten-at-stud label and every other mode gets the
        /// split-at-stud label.
        /// </summary>
        private string GetSplitAtStudCaption(SplitMode splitType)
        {
            if (splitType == SplitMode.Shorten)
            {
                return FramingLocalizationUtils.GetString("labelShortenAtStud");
            }

            return FramingLocalizationUtils.GetString("labelSplitAtStud");
        }


        /// <summary>
        /// A null parameter is ignored; otherwise ReadOnly is set to the opposite of isEnabled.
        /// </summary>
        private void SetEnabled(RuleParameterExtended rp, bool isEnabled)
        {
            if (rp != null)
            {
                rp.ReadOnly = !isEnabled;
            }
        }

        /// <summary>
        /// Prepares the custom connection for display and adds it as "customJoinRuleParameter". It
        /// has no try block of its own, so an exception here is caught only by a caller such as
        /// CreateLinkToWallRuleParameters.
        /// </summary>
        public void CreateCustomJoinRuleParameters()
        {
            RuleParameterExtended customJoinRuleParameter = new RuleParameterExtended();
            // UiData and Definition each get their own identity built from the end join type, the
            // extend-ends flag and ct; the same triple is the key for the default-config lookup
            // below.
            _connectionConfig.CustomConnection.UiData.Identity = new CustomJoinTypeIdentity(_endJoinType, _extendEndsEnabled, ct);
            _connectionConfig.CustomConnection.Definition.Identity = new CustomJoinTypeIdentity(_endJoinType, _extendEndsEnabled, ct);
            customJoinRuleParameter.ComboBoxRevitVMDataContext = new ComboBoxRevitVM();
            // Fills a new ComboBoxRevitVM with the allowed beam family symbols. That view model is
            // then shared by the custom connection and serves as the item source for every
            // per-item combo box built below.
            DefaultSettingsUtilities.FillBeamTypesWithFamilySymbols(dma, _typesFilter, GlobalBeams, _mt,
                customJoinRuleParameter, GLOBAL_STATE.GetFamilyFilter(dma, ct), ct, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct));

            _connectionConfig.CustomConnection.ComboBoxRevitVMDataContext = customJoinRuleParameter.ComboBoxRevitVMDataContext;

            // A definition with no configuration name is replaced with the repository default for
            // this identity, converted into the typed form with the current definition passed
            // along.
            if (String.IsNullOrWhiteSpace(_connectionConfig.CustomConnection.Definition.ConfigurationName))
            {
                _connectionConfig.CustomConnection.Definition = CustomConnectionToConnectionWithTypesConverter.ConvertToWithTypes(
                    CustomJoinVmRepository.GetDefaultConfigThenEmpty(new CustomJoinTypeIdentity(_endJoinType, _extendEndsEnabled, ct)),
                    _connectionConfig.CustomConnection.Definition);
            }

            // The condition reduces to: this is an instance configuration, or the definition has
            // at least one item. In either case a placeholder built from the current definition is
            // inserted at index 0 of the available configurations.
            if (_isInstanceConfiguration || (_isInstanceConfiguration == false &&
                _connectionConfig.CustomConnection.Definition.Items.Count > 0))
            {
                CustomConnectionBaseBase select = CustomConnectionToConnectionWithTypesConverter.ConvertToWithTypes(
                    _connectionConfig.CustomConnection.Definition, _connectionConfig.CustomConnection.Definition,
                    _connectionConfig.CustomConnection);
                // The placeholder is marked with the "-- Select --" caption, a GUID of "-1" and
                // valid configuration types.
                select.ConfigurationName = Localization.GetString("listItemSelect", "-- Select --");
                select.GUID = "-1";
                select.IsConfigurationTypesValid = true;
                _connectionConfig.CustomConnection.UiData.AllAvailableConfigurations.Insert(0, select);
            }

            // Every item's type definition gets dma; nested join-item type definitions get it only
            // when they exist, which is why the second pass filters out null ones first.
            _connectionConfig.CustomConnection.Definition.Items.ForEachExt(x =>  x.TypeDefinition._doc = dma);
            _connectionConfig.CustomConnection.Definition.Items.Where(x => x.JoinItemDefinition?.TypeDefinition != null).ForEachExt(x => x.JoinItemDefinition.TypeDefinition._doc = dma);

            // Each item gets its own combo box view model over the shared items, built with the
            // item's current TypeUID.
            _connectionConfig.CustomConnection.Definition.Items.ForEachExt(x => x.ComboBoxRevitVMDataContext =
                new ComboBoxRevitVM(_connectionConfig.CustomConnection.ComboBoxRevitVMDataContext.Items, x.TypeDefinition.TypeUID));
            // The preview view model is built from the JoinItemDefinition of each item, in the
            // same order as the definition's items.
            _connectionConfig.CustomConnection.UiData.PreviewData = new CustomJoinVm() { Items = new ObservableCollectionEx<ItemInJoinVm>(_connectionConfig.CustomConnection.Definition.Items.Select(x => x.JoinItemDefinition)) };
            // When the definition reports a change to its configuration list, the WeakAction
            // raises a property-changed notification for AllAvailableConfigurations on UiData.
            _connectionConfig.CustomConnection.Definition.RaiseConfigurationListChangedEvent = new WeakAction(() => _connectionConfig.CustomConnection.UiData.OnPropertyChanged("AllAvailableConfigurations"));
            _connectionConfig.CustomConnection.Definition._eventAggregator = _eventAggregator;
            RuleParameterExtended rp = new RuleParameterExtended();
            rp.Name = "customJoinRuleParameter";
            rp.ValueObject = _connectionConfig.CustomConnection;
            // The custom connection object itself becomes the parameter's value. PropertyChangedMy
            // shows or hides the parameter by this name.
            RuleParameters.Add(rp);
        }

        /// <summary>
        /// Refreshes type info against dma for each custom-join item and copies DepthByLayer into
        /// IsDepthDefinedByExternalSources. The whole loop sits in one try block, so an exception
        /// stops the remaining items from being processed.
        /// </summary>
        private void UpdateCustomJoinParameters()
        {
            try
            {
                foreach (CustomJoinItemWithType customJoinItemWithType in _connectionConfig.CustomConnection.Definition.Items)
                {
                    customJoinItemWithType.TypeDefinition.UpdateTypeInfo(dma, false);
                    customJoinItemWithType.TypeDefinition.IsDepthDefinedByExternalSources = customJoinItemWithType.JoinItemDefinition.DepthByLayer;


                    // Nested join-item type definitions may be null; they get the same refresh
                    // only when they exist.
                    if (customJoinItemWithType.JoinItemDefinition?.TypeDefinition != null)
                    {
                        customJoinItemWithType.JoinItemDefinition.TypeDefinition.UpdateTypeInfo(dma, false);
                        customJoinItemWithType.JoinItemDefinition.TypeDefinition.IsDepthDefinedByExternalSources = customJoinItemWithType.JoinItemDefinition.DepthByLayer;
                    }
                }
            }
            catch
            {

            }
        }
    }
}
