using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins
{
    /// <summary>
    /// The end connections of one frame, left and right, as edited for that frame: one view model
    /// per end, built from the end segment's own connection.
    /// </summary>
    public class BothEndModifyVmManager
    {
        private readonly List<LJoinInfoVM> _viewModels = new List<LJoinInfoVM>();

        public BothEndModifyVmManager(EndFrameSegment left, EndFrameSegment right, TotalFrame frame, Document doc, BeamTypesCahce beamCache, IEventAggregator eventAggregator)
        {
            foreach (var segment in new[] { left, right })
            {
                if (segment?.ConnectionConfig == null)
                {
                    continue;
                }
                var vm = new LJoinInfoVM(segment.JoinType, null, frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements, eventAggregator);
                vm.CreateRuleParameters(segment, doc, frame, beamCache, frame.GetConfigurationType());
                _viewModels.Add(vm);
            }
        }

        public ObservableCollectionEx<IRuleParameterExtendedProvider> GetTabs()
        {
            return new ObservableCollectionEx<IRuleParameterExtendedProvider>(_viewModels);
        }

        /// <summary>
        /// Each end's beam type row is raised again, so the rows that depend on it follow it.
        /// </summary>
        public void RetriggerBeamTypes()
        {
            foreach (var vm in _viewModels)
            {
                var beamType = vm.RuleParameters?.FirstOrDefault(x => x.Name != null && x.Name.EndsWith("ruleBeamType"));
                if (beamType != null)
                {
                    vm.PropertyChangedMy(beamType, null);
                }
            }
        }

        public void ExecuteOnRuleParameters(Action<ObservableCollectionEx<RuleParameterExtended>> action)
        {
            _viewModels.ForEach(x => action(x.RuleParameters));
        }
    }
}
