/*
 * Creates the three custom trimmer view models of a joined opening and hands them out as
 * rule-parameter pages. CreateJoinedTrimmerRuleParameters rebuilds the whole list on each call, so
 * GeTrimmerVms yields the pages of the last call only, and nothing before the first call.
 * TopCripple is a plain settable property that this class never fills itself.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    /// <summary>
    /// The view models of a joined opening configuration's custom trimmers (left of the join,
    /// between the openings and right of it) and of its top cripples.
    /// </summary>
    public class JoindeOpeningVmsManager
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Holds the left, center and right trimmer in that order, and this order is the order the
        /// pages are handed out in.
        /// </summary>
        private readonly List<CustomTrimmerVmBase> _trimmerVms = new List<CustomTrimmerVmBase>();

        public JoindeOpeningVmsManager(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public CustomTopCrippleVm TopCripple { get; set; }

        /// <summary>
        /// The outer trimmers stand beside kings; the trimmers between the openings do not.
        /// </summary>
        public void CreateJoinedTrimmerRuleParameters(JoinedTrimmer trimmer, ConfigurationType ct, StructuralMaterialType mt, BeamTypesCahce beamCache,
            Document doc, TypesFilter typesFilter, bool extendEndsEnabled, OpeningOpeningJoinType joinType)
        {
            // The list is cleared first, so a repeated call replaces the pages instead of adding
            // three more.
            _trimmerVms.Clear();
            _trimmerVms.Add(CreateTrimmerVm(trimmer.LeftCustom.CustomTypeLeft, true, true, "", doc, typesFilter, extendEndsEnabled));
            // The center trimmer uses the left custom type of CenterCustom and is marked as a left
            // side without kings. Its title gets the localized " Center" suffix, which is "Center"
            // by fallback.
            _trimmerVms.Add(CreateTrimmerVm(trimmer.CenterCustom.CustomTypeLeft, true, false,
                " " + FramingLocalizationUtils.GetString("globalCaptionCenter", "Center"), doc, typesFilter, extendEndsEnabled));
            _trimmerVms.Add(CreateTrimmerVm(trimmer.RightCustom.CustomTypeRight, false, true, "", doc, typesFilter, extendEndsEnabled));
            // Rule parameters are built only after all three view models exist. Each one gets the
            // same beam cache, configuration type and material.
            _trimmerVms.ForEach(vm => vm.CreateCustomJoinRuleParameters(beamCache, ct, mt));
        }

        private CustomTrimmerVmBase CreateTrimmerVm(CustomTrimmerConnection connection, bool isLeft, bool hasKings, string nameSuffix,
            Document doc, TypesFilter typesFilter, bool extendEndsEnabled)
        {
            // The hasKings value is captured in the lambda, so it stays fixed for this view model.
            // The stud type is always trimmer and the instance-configuration flag is always false.
            var vm = new CustomTrimmerVmBase(connection, extendEndsEnabled, StudType.TrimmerStud, false, typesFilter, doc, isLeft, () => hasKings, _eventAggregator);
            // The suffix is appended to the title the base gave, and an empty suffix leaves that
            // title unchanged.
            vm.DisplayName += nameSuffix;
            return vm;
        }

        /// <summary>
        /// Returns the field list itself, not a copy, so a later CreateJoinedTrimmerRuleParameters
        /// changes what a caller holding this sequence sees.
        /// </summary>
        public IEnumerable<IRuleParameterExtendedProvider> GeTrimmerVms()
        {
            return _trimmerVms;
        }
    }
}
