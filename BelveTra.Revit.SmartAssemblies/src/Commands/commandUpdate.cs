/*
 * Opens an update download page in a browser. GetUpdateURL prefers an "UpdateUrl" value from the
 * current component's parameters and falls back to the static default. Start opens that address
 * through the link launcher and reports success.
 */
using BelveTra.Revit.SmartAssemblies.Commands;
using BelveTra.Revit.SmartAssemblies.Core;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;



namespace BelveTra.Revit.SmartAssemblies.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class commandUpdate : IExternalCommand, Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Start(commandData.Application);
        }

        /// <summary>
        /// Public and static, so other code may reassign it before GetUpdateURL reads it.
        /// </summary>
        public static String UpdateUrl = "http://updates.example/Smart-Assemblies-download-page-001/";

        public static string GetUpdateURL()
        {
            // Any non-null parameter value, including an empty one, wins over the default. The
            // value is fetched twice: once here for the check and again for the return.
            if (CurrentComponent.Component.Parameters.GetValue("UpdateUrl") != null)
            {
                return CurrentComponent.Component.Parameters.GetValue("UpdateUrl");
            }
            return UpdateUrl;
        }


        public Result Start(UIApplication UiApp)
        {

            Ac.Gui.Controls.HttpLinkLauncher.OpenLink(GetUpdateURL());
            // Succeeded is returned in every case; the outcome of OpenLink does not affect it.
            return Result.Succeeded;
        }
    }
    
    
}
