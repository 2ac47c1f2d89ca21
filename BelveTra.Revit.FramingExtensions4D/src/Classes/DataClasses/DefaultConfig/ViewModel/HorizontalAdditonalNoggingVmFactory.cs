/*
 * Builds the view model for a horizontal additional nogging block. It wraps the given settings in
 * a horizontal additional-element view model, then hands that inner model to a new NoggingBlockVm.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingDimensioning;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public static class HorizontalAdditonalNoggingVmFactory
    {
        public static NoggingBlockVm CreateStandard(AdditionalElementCreateData settings, TotalFrame frame, TypesFilter typesFilter,
                bool extendEndsEnabled, Document doc, FormShowReason formShowReason, IEventAggregator eventAggregator)
        {
            // Always false, so the block is built with formulas off, while the inner model takes
            // its formula flag from the frame's tool settings.
            bool stud3DEnableFormulas = false;
            // Both models get the same settings object, types filter and configuration type from
            // the frame.
            var vm = new HorAdditionalElementVM(settings, typesFilter, frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements, frame.GetConfigurationType(), frame);
            // The show reason is set only on the inner model, not passed to the block.
            vm.showReason = formShowReason;

            // Block values come from settings.NoggingSettings.Block, and StudType.UseNoggingWidth
            // and TypeOfNogging.HorAdditionalNogging are fixed here.
            return new NoggingBlockVm(null,null, settings.NoggingSettings.Block, extendEndsEnabled, StudType.UseNoggingWidth, frame.GetConfigurationType(), 
                stud3DEnableFormulas, typesFilter, doc, TypeOfNogging.HorAdditionalNogging, eventAggregator, null, vm, null);
        }
    }
}
