/*
 * Starts a command with the Revit application and reports its Result.
 */
namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
    using Autodesk.Revit.UI;

    public interface ICommandStart
    {
        Result Start(UIApplication uiApp);
    }
}
