using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// One view of a workshop view configuration, as the tools that create, compare, tag and log
    /// views read it.
    /// </summary>
    public interface IViewConfigItem
    {
        RevitAssemblyViewType AssemblieViewType { get; }
        string ViewName { get; }
        FrameLayerType LayerType { get; }
        AssemblyViewViewNumberId ViewNumber { get; }
        ViewTemplateConfigItem ViewTemplate { get; }
        TaggingConfigItem TaggingTemplate { get; }
        DimensioningConfigItem DimensioningTemplate { get; }
        bool IsCreateViewOrCreateFreeView(WorkshopViewType workshopViewType);
        bool SetViewName(View view, string name, string viewNamePrefix = "", bool tryToSetOtherNameIfFailedToSetPassedOne = false, bool addErrorsToLog = true);
    }
}
