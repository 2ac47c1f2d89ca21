/*
 * Starts the selected rebar image action through the shared Core runner. Every entry point ends in
 * the two-argument Start. That method fills the static Core fields for the application and the
 * localized transaction group name, creates a Core with action "cGenerateSelectedRebarImage" and
 * an empty parameter, stores the optional callback, runs it and returns the Core's Result.
 */
using System;



using System.Text;

using Autodesk.Revit.Attributes;

using Autodesk.Revit.DB;

using Autodesk.Revit.UI;


using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.SmartAssemblies.Core;

namespace BelveTra.Revit.SmartAssemblies.Commands.Rebar
     
{
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class cGenerateSelectedRebarImage : IExternalCommand, IExternalCommandAvailability, Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
        
    {
        
        /// <summary>
        /// Only the application is passed on; message and elements are not used, so no error text
        /// reaches Revit through message.
        /// </summary>
        public Result Execute
        
            (ExternalCommandData commandData, ref string message, ElementSet elements) 
        {
            
            return Start(commandData.Application);
            
           
        }
        
        public bool IsCommandAvailable
        
            (UIApplication applicationData, CategorySet selectedCategories) 
        {
            // Unconditionally true, so availability never depends on the current selection.
            return true;
        }

        public Result Start(UIApplication uiApp)
        {
            // Same path as Execute: a null callback is forwarded.
            return Start(uiApp, null);
        }

        public Result Start(UIApplication uiApp, Action calledFromCLT = null)
        {
            Core.Core.uiApp = uiApp;
            
            Core.Core.TransactionGroupName = Ac.Mui.Localization
                .GetString("cGenerateSelectedRebarImage");

            Core.Core selectedCommand = new Core.Core()
            {
                action = "cGenerateSelectedRebarImage",
                actionParam = "",
            };
            selectedCommand.CalledFromCLT = calledFromCLT; selectedCommand.Start();

            return selectedCommand.Result;
            
        }


    }
}
