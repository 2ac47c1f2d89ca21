using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    /// <summary>
    /// Configuration tree manager of the hip/valley window: the frame layer's hip/valley configurations, each shown with the roof beam marks.
    /// </summary>
    public class HipValleyConfigVmConfigManager : GenericConfigManager<HipValleyConfigVm, HipValleyVmTreeWindowVM>
    {
        public HipValleyConfigVmConfigManager(TreeConfigMainWindow form, Document doc, string activateConfiguration = "") : base(
            HipValleyConfigRepository.GetRepository(doc, FrameLayerType.Frame),
            x => new HipValleyVmTreeWindowVM(x, HipValleyMarkRepository.GetRepository()), form, doc, activateConfiguration)
        { }

        /// <summary>The repository writes its own default configuration when none exists, and nothing extra runs after loading.</summary>
        protected override void OnNoConfigurationsFound(List<HipValleyConfigVm> configsFromRepository) { }
        protected override void OnAllConfigurationsWasReadFromRepository(List<HipValleyConfigVm> configsFromRepository) { }
    }
}
