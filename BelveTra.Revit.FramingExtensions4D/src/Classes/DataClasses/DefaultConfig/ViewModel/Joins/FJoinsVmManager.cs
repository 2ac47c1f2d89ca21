using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins
{
    /// <summary>
    /// The free end join tabs of the framing window, so that an action can run on the rule
    /// parameters of all of them.
    /// </summary>
    public class FJoinsVmManager
    {
        public List<FJoinInfoWPF> ViewModels = new List<FJoinInfoWPF>();

        public void Add(FJoinInfoWPF vm)
        {
            ViewModels.Add(vm);
        }

        public void ExecuteOnRuleParameters(Action<ObservableCollectionEx<RuleParameterExtended>> action)
        {
            ViewModels.ForEach(vm => action(vm.RuleParameters));
        }
    }
}
