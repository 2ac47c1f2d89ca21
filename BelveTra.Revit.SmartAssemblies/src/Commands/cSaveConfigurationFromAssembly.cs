/*
 * Runs the save-configuration-from-assembly action through a Core instance. The class implements
 * only IExternalCommand, with no availability check and no one-argument Start. Its action key and
 * localization key both come from the class's own type name rather than a literal. Start runs the
 * Core and returns its Result.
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
    public class cSaveConfigurationFromAssembly : IExternalCommand
    {
        
        public Result Execute
        
            (ExternalCommandData commandData, ref string message, ElementSet elements) 
        {
            
            // No one-argument Start exists here, so this binds to the two-argument overload with
            // its default null callback.
            return Start(commandData.Application);
            
           
        }
        

        public Result Start(UIApplication UiApp, Action calledFromCLT = null)
        {
            var selectedCommand = new Core.Core();
            
            Core.Core.uiApp = UiApp;
            
            // typeof(...).Name yields "cSaveConfigurationFromAssembly", which keeps the action and
            // localization keys tied to the class name even if the class is renamed.
            string commandName = typeof(cSaveConfigurationFromAssembly).Name;
            selectedCommand.action = commandName;
            Core.Core.TransactionGroupName = Ac.Mui.Localization
                .GetString( commandName);
            selectedCommand.actionParam = "";
            selectedCommand.CalledFromCLT = calledFromCLT;
            selectedCommand.Start();

          
            return selectedCommand.Result;
            
        }


    }
}
