/*
 * Runs the assembly update action through the shared Core runner. Execute and the one-argument
 * Start reach the two-argument Start with a null callback. That method stores the application and
 * a single-line localized group name in static Core fields, sets action "cUpdateAssembly", an
 * empty parameter and the callback on a new Core, runs it and returns its Result.
 */
using System;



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
    public class cUpdateAssembly : IExternalCommand, IExternalCommandAvailability, Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
        
    {
        
        public Result Execute
        
            (ExternalCommandData commandData, ref string message, ElementSet elements) 
        {
            
            return Start(commandData.Application);
            
           
        }
        
        public bool IsCommandAvailable
        
            (UIApplication applicationData, CategorySet selectedCategories) 
        {
            // Always true, so the command is never disabled.
            return true;
        }

        public Result Start(UIApplication UiApp)
        {
            return Start(UiApp, null);
        }

        public Result Start(UIApplication UiApp, Action calledFromCLT = null)
        {
            var selectedCommand = new Core.Core();
            
            Core.Core.uiApp = UiApp;
            
            selectedCommand.action = "cUpdateAssembly";
            // Each CRLF pair in the localized label becomes a space, so a two-line label "A\r\nB"
            // turns into "A B". A lone "\n" is left in place.
            Core.Core.TransactionGroupName = Ac.Mui.Localization
                .GetString("cUpdateAssembly").Replace("\r\n", " ") ;
            selectedCommand.actionParam = "";
            selectedCommand.CalledFromCLT = calledFromCLT;
            selectedCommand.Start();
            
            
            return selectedCommand.Result;
            
        }


    }
}
