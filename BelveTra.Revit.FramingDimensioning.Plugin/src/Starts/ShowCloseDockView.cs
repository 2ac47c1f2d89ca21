/*
 * Toggles the dockable pane whose id is built from dockGuid, which is imported statically from
 * StartUp: a shown pane is hidden and a hidden pane is shown.
 */
using Autodesk.Revit.UI;
using static BelveTra.Revit.FramingDimensioning.Plugin.Applications.StartUp;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
   public class ShowCloseDockView : ICommandStart
   {
      public Result Start(UIApplication uiApp)
      {
         var pane = uiApp.GetDockablePane(new DockablePaneId(dockGuid));
         if (pane.IsShown())
         {
            pane.Hide();
         }
         else
         {
            pane.Show();
         }

         return Result.Succeeded;
      }
   }
}
