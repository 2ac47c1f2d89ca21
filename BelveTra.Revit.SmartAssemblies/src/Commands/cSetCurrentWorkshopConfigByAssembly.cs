/*
 * Runs the action that sets the current workshop configuration by assembly through the shared Core
 * runner. A single Start stores the application and the localized group name in static Core
 * fields, then builds a Core with action "cSetCurrentWorkshopConfigByAssembly" and an empty
 * parameter. It runs the Core and returns its Result. No callback is passed on this path.
 */
using System.Text;

using Autodesk.Revit.Attributes;

using Autodesk.Revit.DB;

using Autodesk.Revit.UI;


using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.SmartAssemblies.Core;

namespace BelveTra.Revit.SmartAssemblies.Commands
     
{
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class cSetCurrentWorkshopConfigByAssembly : IExternalCommand, IExternalCommandAvailability, Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
        
    {
        
        public Result Execute
        
            (ExternalCommandData commandData, ref string message, ElementSet elements) 
        {
            
            return Start(commandData.Application);
            
           
        }
        
        public bool IsCommandAvailable
        
            (UIApplication applicationData, CategorySet selectedCategories) 
        {
            // Always true; the command is available in any context.
            return true;
        }

        public Result Start(UIApplication UiApp)
        {
            var selectedCommand = new Core.Core();
            
            // A shared static field, so it is overwritten on every command run.
            Core.Core.uiApp = UiApp;
            
            selectedCommand.action = "cSetCurrentWorkshopConfigByAssembly";
            Core.Core.TransactionGroupName = Ac.Mui.Localization
                .GetString("cSetCurrentWorkshopConfigByAssembly");
            selectedCommand.actionParam = "";
            // CalledFromCLT is left untouched on this Core.
            selectedCommand.Start();
            
            
            return selectedCommand.Result;
            
        }


    }
}
