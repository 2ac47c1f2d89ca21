/*
 * Runs the workshop drawing action through the shared Core runner, with an optional window icon.
 * Execute and the one-argument Start pass null for both the callback and the icon. The
 * three-argument Start stores the icon, the application and the localized group name in static
 * Core fields, sets action "cWorkShopDrawing" on a new Core, runs it and returns its Result.
 */
using Ac.AppApi.Controllers.Interfaces;
using BelveTra.Revit.SmartAssemblies.Core;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Drawing;
using System.Text;

namespace BelveTra.Revit.SmartAssemblies.Commands
{
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class cWorkShopDrawing : IExternalCommand, IExternalCommandAvailability, Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
        
    {
        
        public Result Execute
        
            (ExternalCommandData commandData, ref string message, ElementSet elements) 
        {
            
            return Start(commandData.Application);
            
           
        }
        
        public bool IsCommandAvailable
        
            (UIApplication applicationData, CategorySet selectedCategories) 
        {
            // Unconditionally true.
            return true;
        }

        public Result Start(UIApplication UiApp)
        {
            // Passes null for both the callback and the icon.
            return Start(UiApp, null, null);
        }

        public Result Start(UIApplication UiApp, Action calledFromCLT = null, System.Drawing.Bitmap windowIcon = null)
        {
            var selectedCommand = new Core.Core();

            // Static, so a call without an icon resets any icon left by an earlier call to null,
            // rather than keeping it.
            Core.Core.WindowIcon = windowIcon;
            Core.Core.uiApp = UiApp;
            
            selectedCommand.action = "cWorkShopDrawing";
            Core.Core.TransactionGroupName = Ac.Mui.Localization
                            .GetString("cWorkShopDrawing");
            selectedCommand.actionParam = "";
            selectedCommand.CalledFromCLT = calledFromCLT;
            // Called after the icon, application, group name and instance fields are all set.
            selectedCommand.Start();
            
            
            return selectedCommand.Result;
            
        }


    }
}
