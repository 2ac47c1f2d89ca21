/*
 * Keeps the left and right king stud join editors of one opening configuration in step with a
 * symmetry flag. CreateRuleParameters must run first: it builds both side view models over the
 * configuration's left and right king connections, puts the flag at the top of the left side's
 * rule list and listens to it. Each change of the flag hides or shows the right editor and renames
 * the left one. UpdateCustomJoinParameters later writes both sides back and then shares or copies
 * the left connection onto the right, and ReTriggerBeamTypesOpening re-sends the beam type values
 * of both sides.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using System.ComponentModel;
using System.Linq;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    public class CustomKingLeftAndRightVm
    {
        /// <summary>
        /// Source of the king connections read when the editors are built, and target of the
        /// symmetry flag and right connection written on update.
        /// </summary>
        private readonly DefaultOpeningFrameInfoBase _openingConfig;
        /// <summary>
        /// Passed unchanged to both side view models.
        /// </summary>
        private IEventAggregator _eventAggregator;
        public CustomKingVmBase LeftKingsVm { get; set; }
        public CustomKingVmBase RightKingsVm { get; set; }

        public CustomKingLeftAndRightVm(DefaultOpeningFrameInfoBase openingConfig, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _openingConfig = openingConfig;
        }

        public void Sync(bool kingsAreSymetrical)
        {
            SetVisibilityAndNames(kingsAreSymetrical);
        }

        private void SetVisibilityAndNames(bool kingsAreSymetrical)
        {
            // RightKingsVm is null until CreateRuleParameters runs. LeftKingsVm is used below
            // without such a check, so this method needs that call first.
            if (RightKingsVm != null)
            {
                RightKingsVm.IsVisible = !kingsAreSymetrical;
            }

            // With symmetry on, the right editor is hidden and the left one is captioned as
            // covering both sides, since on update its connection also becomes the right side's.
            if (kingsAreSymetrical)
            {
                LeftKingsVm.DisplayName = FramingLocalizationUtils.GetString("globalCaptionKingTabName", "") + " " +
                                          FramingLocalizationUtils.GetString("globalCaptionLeftAndRight", "Left & Right");
            }
            else
            {
                LeftKingsVm.DisplayName = FramingLocalizationUtils.GetString("globalCaptionKingTabName", "") + " " +
                                          FramingLocalizationUtils.GetString("globalCaptionLeftSide", "Left");

                RightKingsVm.DisplayName = FramingLocalizationUtils.GetString("globalCaptionKingTabName", "") + " " +
                                           FramingLocalizationUtils.GetString("globalCaptionRightSide", "Right");
            }
        }

        /// <summary>
        /// Raised by the symmetry flag created in CreateRuleParameters. A sender that is not a
        /// RuleParameterExtended yields null through the null-conditional and is ignored.
        /// </summary>
        private void KingsAreSymetricalChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var isKingsAreSymetrical = (sender as RuleParameterExtended)?.GetValueBoolean();

            if (isKingsAreSymetrical != null)
            {
                Sync(isKingsAreSymetrical.Value);
            }
        }

        public void CreateRuleParameters(Document doc, BeamTypesCahce beamCache, ConfigurationType ct,
            StructuralMaterialType mt, bool isInstanceConfiguration, TypesFilter typesFilter, bool extendEndsEnabled)
        {
            // The two sides differ only in their connection and in the boolean just before doc,
            // which is true for the left and false for the right.
            LeftKingsVm = new CustomKingVmBase(_openingConfig.CustomKingType.CustomKingTypeLeft, extendEndsEnabled, StudType.KingStud, isInstanceConfiguration, typesFilter, doc, true, _eventAggregator);
            LeftKingsVm.CreateCustomJoinRuleParameters(beamCache,ct,mt, true);

            RightKingsVm = new CustomKingVmBase(_openingConfig.CustomKingType.CustomKingTypeRight, extendEndsEnabled, StudType.KingStud, isInstanceConfiguration, typesFilter, doc, false, _eventAggregator);
            RightKingsVm.CreateCustomJoinRuleParameters(beamCache, ct, mt, true);

            // Seeded from the stored flag so the editor opens in the saved state.
            var rpKingsArerpKingsAreSymetrical = RuleParameterExtended.CreateBooleanParameter("rpKingsAreSymetrical", FramingLocalizationUtils.GetString("globalCaptionKingsAreSymetrical", ""),
                    _openingConfig.CustomKingType.IsSymetrical, true);

            // The handler is wrapped by EventHandlerUtils.MakeWeakSpecial, which also receives a
            // lambda that detaches it from this parameter.
            rpKingsArerpKingsAreSymetrical.PropertyChanged +=
                EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(KingsAreSymetricalChanged,
                    h => rpKingsArerpKingsAreSymetrical.PropertyChanged -= h);

            // Index 0 puts the flag first in the left list. The left editor stays visible in both
            // modes, so the flag can always be reached, and UpdateCustomJoinParameters looks it up
            // there by name.
            LeftKingsVm.RuleParameters.Insert(0, rpKingsArerpKingsAreSymetrical);

            // Applies the stored state once, because the handler only reacts to later changes of
            // the flag.
            SetVisibilityAndNames(_openingConfig.CustomKingType.IsSymetrical);
        }

        /// <summary>
        /// Both sides write back before the symmetry flag is read. A final update gives the right
        /// side an XML copy of the left, so later edits to one do not reach the other. A preview
        /// shares the left instance instead. An asymmetric preview, or a final update still holding
        /// the shared instance, restores the right view model's own connection, undoing a shared
        /// reference left by an earlier symmetrical preview.
        /// </summary>
        public void UpdateCustomJoinParameters(bool isPreview)
        {
            LeftKingsVm.UpdateCustomJoinParameters();
            RightKingsVm.UpdateCustomJoinParameters();

            // The flag exists only in the left list, so the lookup must use that list.
            _openingConfig.CustomKingType.IsSymetrical = LeftKingsVm.RuleParameters.FindParameter("rpKingsAreSymetrical").GetValueBoolean();

            if (_openingConfig.CustomKingType.IsSymetrical)
            {
                if (!isPreview)
                {
                    _openingConfig.CustomKingType.CustomKingTypeRight =
                        ObjectCopier.CloneXML(_openingConfig.CustomKingType.CustomKingTypeLeft);
                }
                else
                {
                    _openingConfig.CustomKingType.CustomKingTypeRight = _openingConfig.CustomKingType.CustomKingTypeLeft;
                }
            }
            else
            {
                if (isPreview || ReferenceEquals(_openingConfig.CustomKingType.CustomKingTypeRight, _openingConfig.CustomKingType.CustomKingTypeLeft))
                {
                    _openingConfig.CustomKingType.CustomKingTypeRight =
                        RightKingsVm.CustomConnection;
                }
            }
        }

        /// <summary>
        /// Assigning each beam type rule its own ValueString runs the setter again with an
        /// unchanged value, so whatever that setter does on assignment is repeated without altering
        /// the data.
        /// </summary>
        public void ReTriggerBeamTypesOpening()
        {
            try
            {
                // Matches names made of the side's GroupName followed by "ruleBeamType"; with a
                // group name "G", a rule named "GruleBeamTypeA" is picked. Where is lazy, so a
                // failure in this filter surfaces inside the loop and is caught by this try.
                var btRules = LeftKingsVm.RuleParameters.Where(
                    x => x.Name.StartsWith(LeftKingsVm.GroupName + "ruleBeamType"));

                foreach (var btRule in btRules)
                {
                    btRule.ValueString = btRule.ValueString;
                }
            }
            catch
            {
                // ignored
            }

            // A separate try lets the right side be re-sent even when the left side failed.
            try
            {
                var btRules = RightKingsVm.RuleParameters.Where(
                    x => x.Name.StartsWith(RightKingsVm.GroupName + "ruleBeamType"));

                foreach (var btRule in btRules)
                {
                    btRule.ValueString = btRule.ValueString;
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
