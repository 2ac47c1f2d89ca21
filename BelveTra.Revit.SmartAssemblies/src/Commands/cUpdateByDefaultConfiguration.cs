/*
 * Runs the update-by-default-configuration action through a Core instance. The class implements
 * only IExternalCommand, so there is no availability check. Start sets the static application and
 * a flattened localized group name, gives the Core action "cUpdateByDefaultConfiguration", an
 * empty parameter and the callback, runs it and returns its Result.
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
    public class cUpdateByDefaultConfiguration : IExternalCommand
        
    {
        
        public Result Execute
        
            (ExternalCommandData commandData, ref string message, ElementSet elements) 
        {
            
            // Binds to the two-argument Start with its default null callback, since no
            // one-argument overload exists.
            return Start(commandData.Application);
            
           
        }
        

        public Result Start(UIApplication UiApp, Action calledFromCLT = null)
        {
            var selectedCommand = new Core.Core();
            
            Core.Core.uiApp = UiApp;
            
            selectedCommand.action = "cUpdateByDefaultConfiguration";
            // CRLF pairs become spaces, so "A\r\nB" yields "A B" as the group name.
            Core.Core.TransactionGroupName = Ac.Mui.Localization
                .GetString("cUpdateByDefaultConfiguration").Replace("\r\n",  " ");
            selectedCommand.actionParam = "";
            selectedCommand.CalledFromCLT = calledFromCLT;
            selectedCommand.Start();
            
            
            return selectedCommand.Result;
            
        }


    }
}
