/*
 * Presents one nogging block's settings as a single editable list of rule parameters. The list
 * combines the custom-join settings inherited from the base with whichever sub view models the
 * block was built with: NoggingInfoVM, CutOpeningsInfoVM, HorAdditionalElementVM or
 * VerticalFreeNogingInfoVM, each of which is optional. CreateRuleParameters must run first,
 * because it builds that list, fills it with this class's own, the join and the sub view models'
 * parameters, reorders it and attaches PropertyChangedMy. UpdateFromRuleParameters later writes
 * edited values back into the sub view models and the shared _base1 settings. PropertyChangedMy
 * forwards each change to the sub view models and then adjusts read-only state and visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.MenuBuilder;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using Point = System.Windows.Point;
using Prism.Events;
using System.Security.AccessControl;
using BelveTra.CommonControls;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    public class NoggingBlockVm : CustomJoinVmBase
    {
        private readonly NoggingBlock _block;
        private readonly NoggingInfoVM _otherSettingsVm;
        private TypeOfNogging _typeOfNogging;
        private readonly CutOpeningsInfoVM _cutOpeningVm;
        private readonly HorAdditionalElementVM _horAdditionalVm;
        private VerticalFreeNogingInfoVM _oldVertFreeVm;
        public NoggingSettings NoggingSettings;
        /// <summary>
        /// Configuration type kept from construction; PropertyChangedMy uses it to decide whether
        /// toggling ActAsSiding affects ruleUseLastRow.
        /// </summary>
        private ConfigurationType _ct;

        public NoggingBlockVm(NoggingSettings noggingSettings, NoggingInfoVM otherSettingsVm, NoggingBlock block, bool extendEndsEnabed, StudType studType, ConfigurationType ct, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, TypeOfNogging typeOfNogging, IEventAggregator eventAggregator, CutOpeningsInfoVM cutOpeningVm = null, HorAdditionalElementVM horAdditionalVm = null, VerticalFreeNogingInfoVM oldVertFreeVm = null) : base(block.Block, extendEndsEnabed, studType, isInstanceConfiguration, typesFilter, doc, false, eventAggregator)
        {
            _ct = ct;
            _oldVertFreeVm = oldVertFreeVm;
            NoggingSettings = noggingSettings;
            _horAdditionalVm = horAdditionalVm;
            _cutOpeningVm = cutOpeningVm;
            _typeOfNogging = typeOfNogging;
            _block = block;
            _otherSettingsVm = otherSettingsVm;

            // TAG defaults to Nogging and becomes VerticalNogging for vertical noggings;
            // NoggingVmFactory overwrites it again for vertical free noggings.
            GroupName = "NoggingBlock";
            TAG = "Nogging";
            if (typeOfNogging == TypeOfNogging.VerticalNogging)
            {
                TAG = "VerticalNogging";
            }
        }

        public void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt)
        {
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            // The external/internal choice is built for every block but only added when the
            // condition below holds, and it is shown only in roof mode. Options are keyed by enum
            // member name, the same form that ValueString is set in.
            RuleParameterExtended exIntCondition = new RuleParameterExtended()
            {
                Name = "ExternalInternalType",
                Caption = FramingLocalizationUtils.GetString("globalCaptionExternalInternalIs"),
                IsVisible = GLOBAL_STATE.IsRoof()
            };
            // Added only for standard nogging blocks whose stud type is not the vertical nogging
            // stud; cut-opening and vertical free blocks have no NoggingInfoVM, so they get none
            // of the four settings below.
            if (_otherSettingsVm != null && StudsType != StudType.VerticalNoggingStud)
            {
                foreach (ExternalInternalType enumVal in Enum.GetValues(typeof(ExternalInternalType)))
                {
                    exIntCondition.AddKeyValue(Enum.GetName(typeof(ExternalInternalType), enumVal), MultilangEnumerationConv.GetMultilanguageString(enumVal));
                }
                exIntCondition.ValueString = Enum.GetName(typeof(ExternalInternalType), _otherSettingsVm._base1.ExternalInternalType);
                exIntCondition.SetDataType(typeof(string));
                RuleParameters.Add(exIntCondition);
            }

            // Horizontal noggings get the option to split other noggings, and single vertical
            // noggings the option to be split; both start from the value in _base1.
            if (_otherSettingsVm != null && StudsType.IsHorizontalNogging())
            {
                RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ThisElementsSplitsOtherNoggings", FramingLocalizationUtils.GetString("labelThisElementsSplitsOtherNoggings"), _otherSettingsVm._base1.ThisElementsSplitsOtherNoggings));
            }
            if (_otherSettingsVm != null && StudsType.IsVerticalNoggingSingle())
            {
                RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter("OtherElementsSplitsThisNogging", FramingLocalizationUtils.GetString("labelOtherElementsSplitsThisNogging"), _otherSettingsVm._base1.OtherElementsSplitsThisNogging));
            }
            if (_otherSettingsVm != null)
            {
                RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ActAsSiding", FramingLocalizationUtils.GetString("globalCaptionFrameBnbPlaceAsSiding"), _otherSettingsVm._base1.ActAsSiding, !ct.IsSidingConfiguration()));
            }
            // Join parameters go in after this class's own ones and before the sub view models'
            // parameters, and they stay in that order until the reordering below.
            CreateCustomJoinRuleParameters(beamCache, ct, mt);
            // Each sub view model builds its own list before that list is appended here.
            if (_otherSettingsVm != null)
            {
                _otherSettingsVm.CreateRuleParameters(doc, lengthFormat, beamCache, ct, mt);
                RuleParameters.AddRange(_otherSettingsVm.RuleParameters);
            }

            if (_cutOpeningVm != null)
            {
                _cutOpeningVm.CreateRuleParameters(doc, beamCache, mt);
                RuleParameters.AddRange(_cutOpeningVm.RuleParameters);
            }
            if (_horAdditionalVm != null)
            {
                _horAdditionalVm.CreateRuleParameters(doc, beamCache, mt);
                RuleParameters.AddRange(_horAdditionalVm.RuleParameters);
            }

            if (_oldVertFreeVm != null)
            {
                // The vertical free sub view model gets an empty length format rather than the one
                // passed in.
                _oldVertFreeVm.CreateRuleParameters(doc, string.Empty, beamCache, ct, mt);
                RuleParameters.AddRange(_oldVertFreeVm.RuleParameters);
            }
            // Reordering runs only after every parameter has been added, since a name can be moved
            // only once it is in the list.
            MoveInsertNoggingsSettingToTop();
            // The change handler is attached to the finished list, either through a weak wrapper
            // that is given a callback removing it from PropertyChanged, or directly, depending on
            // the global switch.
            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                _ruleParameters.SetPropertyChangedEventHandler(EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, h => _ruleParameters.PropertyChanged -= h));
            }
            else
            {
                _ruleParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            }
        }

        /// <summary>
        /// Each call moves a parameter to index 0, so the names are listed here in reverse of their
        /// final order and the last call ends up first. For a vertical free block the list then
        /// starts with insertNoggings_Rule, alignWithProjectBasePoint,
        /// ruleFrameHostStructuralFilter, BayType, ruleUseShortNoggings. Names that are not present
        /// are skipped.
        /// </summary>
        private void MoveInsertNoggingsSettingToTop()
        {
            if (_oldVertFreeVm != null)
            {
                MoveSettingToTop("verticalNoggingIntersectsStudResolveType");
                MoveSettingToTop("SillHeaderSplitsNoggingsOnEndPoints");
                MoveSettingToTop("ruleUseShortNoggings");
                MoveSettingToTop("BayType");
                MoveSettingToTop("ruleFrameHostStructuralFilter");
                MoveSettingToTop("alignWithProjectBasePoint");
                MoveSettingToTop("insertNoggings_Rule");
            }
            else
            {
                // ruleFrameHostStructuralFilter is moved twice in this branch, and the second move
                // decides its place. The list therefore begins with Description,
                // insertNoggings_Rule, ruleFrameHostStructuralFilter, BayType, and the moved group
                // ends with ruleUseLastRow.
                MoveSettingToTop("ruleUseLastRow");
                MoveSettingToTop("alignWithProjectBasePoint");
                MoveSettingToTop("verticalNoggingIntersectsStudResolveType");
                MoveSettingToTop("ruleFrameHostStructuralFilter");
                MoveSettingToTop("ruleFrameHostJoinTypeFilter");
                // These four are moved only when a cut-opening sub view model is present.
                if (_cutOpeningVm != null)
                {
                    MoveSettingToTop("cutBracing_Rule");
                    MoveSettingToTop("rotateBySlope");
                    MoveSettingToTop("ruleCrossTopToStud");
                    MoveSettingToTop("ruleCrossDiagonalCripple");
                }
                MoveSettingToTop("ruleDiagonalNoggingPlacementType");
                MoveSettingToTop("ruleUseShortNoggings");
                MoveSettingToTop("BayType");
                MoveSettingToTop("ruleFrameHostStructuralFilter");
                MoveSettingToTop("insertNoggings_Rule");
                MoveSettingToTop("Description");
            }
        }

        /// <summary>
        /// Removes the named parameter and reinserts it at the front. A name that is not found does
        /// nothing, and any exception is caught and ignored.
        /// </summary>
        private void MoveSettingToTop(string name)
        {
            try
            {
                RuleParameterExtended exIntCondition = RuleParameters.FindParameter(name);
                if (exIntCondition != null)
                {
                    RuleParameters.Remove(exIntCondition);
                    RuleParameters.Insert(0, exIntCondition);
                }
            }
            catch
            {

            }
            
        }

        /// <summary>
        /// Forces a T connection and always builds the join parameters as editable, whatever
        /// isReadOnly value the caller passes.
        /// </summary>
        public override void CreateCustomJoinRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool isReadOnly = true)
        {
            _connectionType = WallJoinType.T;
            base.CreateCustomJoinRuleParameters(beamCache, ct, mt, false);
        }

        /// <summary>
        /// Sub view models read their own parameters first, then the join settings are updated, and
        /// finally this class's four settings are copied into _base1.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            _otherSettingsVm?.UpdateFromRuleParameters(doc);
            _cutOpeningVm?.UpdateFromRuleParameters(doc);
            _horAdditionalVm?.UpdateFromRuleParameters(doc);
            _oldVertFreeVm?.UpdateFromRuleParameters(doc);
            UpdateCustomJoinParameters();

            //обновление внутренних настроек
            if (_otherSettingsVm != null)
            {
                // Each field is updated in its own try block, so a failure on one leaves that
                // field unchanged without skipping the rest. Each call passes the current value
                // along with the parameter name.
                try
                {
                    _otherSettingsVm._base1.ExternalInternalType = RuleParameters.UpdateEnum<ExternalInternalType>("ExternalInternalType", _otherSettingsVm._base1.ExternalInternalType);
                }
                catch
                {

                }
                try
                {
                    _otherSettingsVm._base1.ThisElementsSplitsOtherNoggings = RuleParameters.UpdateBoolean("ThisElementsSplitsOtherNoggings", _otherSettingsVm._base1.ThisElementsSplitsOtherNoggings);
                }
                catch
                {

                }
                try
                {
                    _otherSettingsVm._base1.OtherElementsSplitsThisNogging = RuleParameters.UpdateBoolean("OtherElementsSplitsThisNogging", _otherSettingsVm._base1.OtherElementsSplitsThisNogging);
                }
                catch
                {

                }
                try
                {
                    _otherSettingsVm._base1.ActAsSiding = RuleParameters.UpdateBoolean("ActAsSiding", _otherSettingsVm._base1.ActAsSiding);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Every change is forwarded to all present sub view models before this class reacts, so
        /// their own dependent rules run first.
        /// </summary>
        public void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            _otherSettingsVm?.PropertyChangedMy(sender, e);
            _cutOpeningVm?.PropertyChangedMy(sender, e);
            _horAdditionalVm?.PropertyChangedMy(sender, e);
            _oldVertFreeVm?.PropertyChangedMy(sender, e);

            if (sender is RuleParameterExtended ex)
            {
                if (ex.Name == "insertNoggings_Rule")
                {
                    // Turning insertNoggings_Rule off makes the join and nogging-behaviour
                    // parameters read-only, and turning it on makes them editable again.
                    bool isReadOnly = !ex.GetValueBoolean();
                    RuleParameters.SetReadOnlyForParameter("customJoinRuleParameter", isReadOnly);
                    RuleParameters.SetReadOnlyForParameter("ExternalInternalType", isReadOnly);
                    RuleParameters.SetReadOnlyForParameter("ThisElementsSplitsOtherNoggings", isReadOnly);
                    RuleParameters.SetReadOnlyForParameter("OtherElementsSplitsThisNogging", isReadOnly);
                    RuleParameters.SetReadOnlyForParameter("ActAsSiding", isReadOnly);
                }

                // Applies only outside siding configurations. Checking ActAsSiding shows
                // ruleUseLastRow and sets it to true; unchecking it hides ruleUseLastRow but keeps
                // its value.
                if (ex.Name == "ActAsSiding" && !_ct.IsSidingConfiguration())
                {
                    RuleParameters.SetVisibilityForParameter("ruleUseLastRow", ex.GetValueBoolean());
                    if (ex.GetValueBoolean())
                    {
                        RuleParameters.SetValueStringForParameter("ruleUseLastRow", true.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns a Roman numeral only for standard nogging blocks. Blocks with a cut-opening,
        /// additional-element or vertical free sub view model, or with no sub view model at all,
        /// give an empty string.
        /// </summary>
        public string GetIndexString()
        {
            if (_cutOpeningVm != null || _horAdditionalVm != null || _oldVertFreeVm != null)
            {
                return string.Empty;
            }
            if (_otherSettingsVm != null)
            {
                return NoggingInfoVM.GetRomanNumberFromIndex(_otherSettingsVm.Index);
            }
            return string.Empty;
        }

        /// <summary>
        /// Stores the new index in the NoggingInfoVM and refreshes the insertNoggings_Rule caption
        /// from it; if the lookup or the caption update throws, only the index changes. Does
        /// nothing for blocks without a NoggingInfoVM.
        /// </summary>
        public void SetIndex(int index)
        {
            if (_otherSettingsVm != null)
            {
                _otherSettingsVm.Index = index;
                try
                {
                    _otherSettingsVm.RuleParameters.FindParameter("insertNoggings_Rule").Caption = _otherSettingsVm.GetInsertNoggingsCaption();
                }
                catch
                {

                }
            }
        }
    }
}
