using System;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.SmartAssemblies.RebarImages;

namespace BelveTra.Revit.SmartAssemblies.Core
{
    /// <summary>
    /// Entry object for one Smart Assemblies command, on the pattern of 019's Core. The command sets
    /// uiApp, TransactionGroupName and action (or hands a start to the constructor) before calling
    /// Start, and reads Result afterwards.
    /// </summary>
    public class Core
    {
        public static UIApplication uiApp;
        public static string TransactionGroupName;
        public static System.Drawing.Bitmap WindowIcon;

        public Result Result;
        public string action;
        public string actionParam;
        public Action CalledFromCLT;

        private readonly ICommandStart _commandStart;

        public Core()
        {
        }

        public Core(UIApplication uiApplication, ICommandStart commandStart, string transactionGroupName)
        {
            uiApp = uiApplication;
            _commandStart = commandStart;
            TransactionGroupName = transactionGroupName;
        }

        /// <summary>
        /// The selected command runs only through the licensing manager, as in 019.
        /// </summary>
        public void Start()
        {
            BelveTra.Revit.Extentions.Licencing.LicencingManager.LaunchProtectedTool(StartProtected);
        }

        /// <summary>
        /// If the licence check fails, the method returns and no command runs; Result keeps
        /// whatever value it had before.
        /// </summary>
        public void StartProtected()
        {
            Ac.Mui.Utils.Culture.ResetCurrentCultureToOriginal();
            Ac.Mui.Localization.Language = BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetDesiredLanguage("en");
            Ac.Mui.Utils.Culture.SetEnglishDecimalNumberFormat();

            if (BelveTra.Revit.Extentions.Nlm.Nl.CheckLicence(CurrentPackage.Package, CurrentPackage.InstalledPackage, CurrentComponent.Component, CurrentComponentId.Id) == false)
            {
                return;
            }

            Ac.Mui.Localization.DebugMode = false;
            BelveTra.Revit.Extentions.Nlm.Nl.ResetTimer(CurrentPackage.Package);
            RunAction();
        }

        /// <summary>
        /// What the licence check guards: the start handed to the constructor, or the action.
        /// An action string that matches no case leaves Result Succeeded and does nothing.
        /// </summary>
        public void RunAction()
        {
            Result = Result.Succeeded;
            if (_commandStart != null)
            {
                Result = _commandStart.Start(uiApp);
                return;
            }
            // Action strings must match the command class names exactly.
            switch (action)
            {
                case "cGenerateSelectedRebarImage":
                    Result = RebarImageGenerator.GenerateSelected(uiApp.ActiveUIDocument);
                    break;
                case "cGenerateHostRebarImages":
                    Result = RebarImageGenerator.GenerateForSelectedHosts(uiApp.ActiveUIDocument);
                    break;
                case "cGenerateProjectRebarImages":
                    Result = RebarImageGenerator.GenerateForProject(uiApp.ActiveUIDocument.Document);
                    break;
                case "cPathConfiguration":
                    ConfigurationRepositoryPathUtils.ConfigurePath(TransactionGroupName);
                    break;
                case "cRevitTemplateFilePathConfiguration":
                    Result = TemplateProjectLocationService.TempalteFilesPathConfiguration(uiApp, TransactionGroupName);
                    break;
                case "cTransferProjectStandarts":
                    Result = TemplateProjectLocationService.TransferProjectStandarts(uiApp);
                    break;
                case "cLoadAnnotationSymbols":
                    Result = TemplateProjectLocationService.LoadAnnotationSymbols(uiApp.ActiveUIDocument.Document, TransactionGroupName);
                    break;
            }
        }
    }
}
