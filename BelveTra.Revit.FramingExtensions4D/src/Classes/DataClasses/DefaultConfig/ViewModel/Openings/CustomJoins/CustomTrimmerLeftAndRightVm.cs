/*
 * Keeps the left and right trimmer stud join editors of one opening configuration in step with a
 * symmetry flag, the same scheme as the king stud editors but on the configuration's
 * CustomTrimmerType. CreateRuleParameters builds both side view models, puts the flag first in the
 * left list and listens to it; each change hides or shows the right editor and renames the tabs.
 * Each side also gets a callback that asks the configuration's king settings whether that side has
 * a count. UpdateCustomJoinParameters writes both sides back, then shares or copies the left
 * connection onto the right.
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
using System;
using System.ComponentModel;
using System.Linq;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    public class CustomTrimmerLeftAndRightVm
    {
        private readonly DefaultOpeningFrameInfoBase _openingConfig;
        /// <summary>
        /// Taken once in the constructor; if the configuration's CustomTrimmerType is later
        /// replaced by another object, this class still reads and writes the earlier one.
        /// </summary>
        private readonly CustomTrimmerType _customTrimmerType;
        private IEventAggregator _eventAggregator;
        public CustomTrimmerVmBase LeftTrimmersVm { get; set; }
        public CustomTrimmerVmBase RightTrimmersVm { get; set; }

        public CustomTrimmerLeftAndRightVm(DefaultOpeningFrameInfoBase openingConfig, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _openingConfig = openingConfig;
            _customTrimmerType = openingConfig.CustomTrimmerType;
        }

        public void Sync(bool trimmersAreSymetrical)
        {
            SetVisibilityAndNames(trimmersAreSymetrical);
        }

        private void SetVisibilityAndNames(bool trimmersAreSymetrical)
        {
            // Both sides are null-checked here, so Sync or a flag change before
            // CreateRuleParameters does nothing instead of failing.
            if (RightTrimmersVm != null)
            {
                RightTrimmersVm.IsVisible = !trimmersAreSymetrical;
            }

            // With symmetry on, the right editor is hidden and the left one is captioned for both
            // sides, since on update its connection also becomes the right side's.
            if (trimmersAreSymetrical)
            {
                if (LeftTrimmersVm != null)
                    LeftTrimmersVm.DisplayName = FramingLocalizationUtils.GetString("globalCaptionTrimmer", "") + " " +
                                             FramingLocalizationUtils.GetString("globalCaptionLeftAndRight", "Left & Right");
            }
            else
            {
                if (LeftTrimmersVm != null)
                    LeftTrimmersVm.DisplayName = FramingLocalizationUtils.GetString("globalCaptionTrimmer", "") + " " +
                                             FramingLocalizationUtils.GetString("globalCaptionLeftSide", "Left");
                if (RightTrimmersVm != null)
                    RightTrimmersVm.DisplayName = FramingLocalizationUtils.GetString("globalCaptionTrimmer", "") + " " +
                                              FramingLocalizationUtils.GetString("globalCaptionRightSide", "Right");
            }
        }

        /// <summary>
        /// Raised by the flag created in CreateRuleParameters; a sender that is not a
        /// RuleParameterExtended yields null and is ignored.
        /// </summary>
        private void TrimmersAreSymetricalChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var isTrimmersAreSymetrical = (sender as RuleParameterExtended)?.GetValueBoolean();

            if (isTrimmersAreSymetrical != null)
            {
                Sync(isTrimmersAreSymetrical.Value);
            }
        }

        public void CreateRuleParameters(Document doc, BeamTypesCahce beamCache, ConfigurationType ct,
            StructuralMaterialType mt, bool isInstanceConfiguration, TypesFilter typesFilter, bool extendEndsEnabled)
        {
            // The lambda reads _openingConfig.CustomKingType each time it runs, so it reflects the
            // king settings at that moment rather than at construction. The left side asks about
            // FrameSide.Left, the right about FrameSide.Right, and the boolean before the lambda
            // is true only for the left.
            LeftTrimmersVm = new CustomTrimmerVmBase(_customTrimmerType.CustomTypeLeft, extendEndsEnabled, StudType.TrimmerStud, isInstanceConfiguration, typesFilter, doc, true, () => _openingConfig.CustomKingType.HasCount(Frame.FrameSide.Left), _eventAggregator);
            LeftTrimmersVm.CreateCustomJoinRuleParameters(beamCache,ct,mt, true);

            RightTrimmersVm = new CustomTrimmerVmBase(_customTrimmerType.CustomTypeRight, extendEndsEnabled, StudType.TrimmerStud, isInstanceConfiguration, typesFilter, doc, false, () => _openingConfig.CustomKingType.HasCount(Frame.FrameSide.Right), _eventAggregator);
            RightTrimmersVm.CreateCustomJoinRuleParameters(beamCache, ct, mt, true);

            // Named "rpAreSymetrical"; UpdateCustomJoinParameters looks it up by this name in the
            // left list.
            var rpTrimmersAreSymetrical = RuleParameterExtended.CreateBooleanParameter("rpAreSymetrical",
                FramingLocalizationUtils.GetString("globalCaptionTrimmersAreSymetrical", ""),
                _customTrimmerType.IsSymetrical, true);

            // The handler is wrapped by EventHandlerUtils.MakeWeakSpecial, which also receives a
            // lambda that detaches it from this parameter.
            rpTrimmersAreSymetrical.PropertyChanged +=
                EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(TrimmersAreSymetricalChanged,
                    h => rpTrimmersAreSymetrical.PropertyChanged -= h);

            // Index 0 puts the flag first in the left list; the left editor stays visible in both
            // modes, so the flag can always be reached.
            LeftTrimmersVm.RuleParameters.Insert(0, rpTrimmersAreSymetrical);

            // Applies the stored state once, because the handler only reacts to later changes of
            // the flag.
            SetVisibilityAndNames(_customTrimmerType.IsSymetrical);
        }

        /// <summary>
        /// A final update stores an XML copy of the left side on the right; a preview shares the
        /// left instance. An asymmetric preview, or a final update still holding the shared instance,
        /// restores the right view model's own connection, replacing any shared reference from an earlier preview.
        /// </summary>
        public void UpdateCustomJoinParameters(bool isPreview)
        {
            LeftTrimmersVm.UpdateCustomJoinParameters();
            RightTrimmersVm.UpdateCustomJoinParameters();

            // The flag exists only in the left list, so the lookup must use that list.
            _customTrimmerType.IsSymetrical = LeftTrimmersVm.RuleParameters.FindParameter("rpAreSymetrical").GetValueBoolean();

            if (_customTrimmerType.IsSymetrical)
            {
                if (!isPreview)
                {
                    _customTrimmerType.CustomTypeRight =
                        ObjectCopier.CloneXML(_customTrimmerType.CustomTypeLeft);
                }
                else
                {
                    _customTrimmerType.CustomTypeRight = _customTrimmerType.CustomTypeLeft;
                }
            }
            else
            {
                if (isPreview || ReferenceEquals(_customTrimmerType.CustomTypeRight, _customTrimmerType.CustomTypeLeft))
                {
                    // The as cast yields null when the right view model's connection is not a
                    // CustomTrimmerConnection, and the right side is then set to null.
                    _customTrimmerType.CustomTypeRight =
                        RightTrimmersVm.CustomConnection as CustomTrimmerConnection;
                }
            }
        }

        /// <summary>
        /// Assigning each beam type rule its own ValueString runs the setter again with an
        /// unchanged value, so whatever that setter does on assignment is repeated without altering
        /// data.
        /// </summary>
        public void ReTriggerBeamTypesOpening()
        {
            try
            {
                // Matches names made of the side's GroupName followed by "ruleBeamType"; with a
                // group name "G", a rule named "GruleBeamTypeA" is picked. Where is lazy, so a
                // failure in the filter surfaces inside the loop and this try.
                var btRules = LeftTrimmersVm.RuleParameters.Where(
                    x => x.Name.StartsWith(LeftTrimmersVm.GroupName + "ruleBeamType"));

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
                var btRules = RightTrimmersVm.RuleParameters.Where(
                    x => x.Name.StartsWith(RightTrimmersVm.GroupName + "ruleBeamType"));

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
