/*
 * Contract for adding menu entries to Revit during application startup.
 */
namespace BelveTra.Revit.FramingDimensioning.Plugin.Menu
{
    using Autodesk.Revit.UI;

    public interface IMenuCreator
    {
        void Create(UIControlledApplication uiContrApp);
    }
}
