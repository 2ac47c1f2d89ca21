using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.UI;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BIDGUI.ElementViewController;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection.Commands;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.SmartAssemblies.Commands;
using BelveTra.Revit.SmartAssemblies.RebarImages;
using BelveTra.Revit.SmartTags;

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
            BelveTra.Revit.Extentions.Common.Culture.CultureUtils.SetUiCulture("en");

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
            Document doc = uiApp.ActiveUIDocument?.Document;
            switch (action)
            {
                case "cUpdateAssembly":
                    Result = new AssemblyUpdater(uiApp, FrameAssemblyType.Frame, new SmartTagsConfigManager()).UpdateAssembly();
                    break;
                case "cWorkShopDrawing":
                    // The transaction is only handed to the dimensions callback (set by StartUp), which does not use it.
                    Result = new DetailViewBatchUpdater(doc).CreateUpdateDetailViews(SelectedAssemblies(), null, false);
                    break;
                case "cShowAssemblies":
                    ShowAssemblies();
                    break;
                case "cUpdateRecalculate":
                    // The service writes the parameters without a transaction of its own; what it
                    // wrote before a cancel stays.
                    using (var transaction = new Transaction(doc, TransactionGroupName))
                    {
                        transaction.Start();
                        Result = new CalculateAssemblyDimensionParametersService(uiApp.ActiveUIDocument).PromptToCalculateAssemblyDimensionParameters(TransactionGroupName);
                        transaction.Commit();
                    }
                    break;
                case "cUpdateByDefaultConfiguration":
                    Result = UpdateByDefaultConfiguration(doc);
                    break;
                case "cWorkshopConfig":
                    ShowWorkshopConfig(doc, AssemblyViewConfigRepository.GetRepository(doc).DefaultConfigInfo.ConfigurationName);
                    break;
                case "cShowToolConfig":
                    ShowToolConfig();
                    break;
                case "cSetCurrentWorkshopConfigByAssembly":
                {
                    var assembly = SelectedAssembly();
                    var configuration = assembly == null ? null : new FrameAssemblyConfigurationSystem(doc).GetAssemblyConfigFramingTools(assembly);
                    if (configuration == null) { Result = Result.Cancelled; break; }
                    var repository = AssemblyViewConfigRepository.GetRepository(doc);
                    repository.DefaultConfigInfo.ConfigurationName = configuration.ConfigurationName;
                    repository.DefaultConfigInfo.Persist();
                    break;
                }
                case "cOpenAssInstanceConfig":
                {
                    var assembly = SelectedAssembly();
                    var instanceConfiguration = assembly == null ? null : AssemblyInfo.GetOrCreateInstanceConfiguration(assembly);
                    if (instanceConfiguration == null) { Result = Result.Cancelled; break; }
                    ShowInstanceConfig(doc, instanceConfiguration);
                    break;
                }
                case "cSaveConfigurationFromAssembly":
                {
                    // Saved under the configuration's own name (Persist's fallback).
                    var assembly = SelectedAssembly();
                    var instanceConfiguration = assembly == null ? null : AssemblyInfo.GetInstanceConfiguration(assembly);
                    if (instanceConfiguration?.Configuration == null) { Result = Result.Cancelled; break; }
                    instanceConfiguration.Configuration.Persist();
                    break;
                }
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

        /// <summary>
        /// No file states this action; it is read from its neighbours: cUpdateAssembly and
        /// cWorkShopDrawing update by each assembly's own configuration, cSetCurrentWorkshopConfigByAssembly
        /// makes an assembly's configuration the repository's default. Here the default goes the other
        /// way: the selected assemblies' types (main and copies) take the default configuration in
        /// place of their own (also in an instance configuration), then their views and sheet are
        /// brought to it as in cWorkShopDrawing. Cancelled without a default or a selection.
        /// </summary>
        private static Result UpdateByDefaultConfiguration(Document doc)
        {
            var configuration = AssemblyViewConfigRepository.GetDefaultConfig(doc);
            var assemblies = configuration == null ? null : SelectedAssemblies();
            if (assemblies == null || assemblies.Count == 0)
                return Result.Cancelled;
            foreach (var assembly in assemblies.SelectMany(FramingAssemblyManagerUtils.GetAllAssemblyInstancesOfSameType).GroupBy(x => x.Id).Select(x => x.First()))
            {
                var info = AssemblyInfo.Get(assembly);
                info.ConfigurationName = configuration.ConfigurationName;
                info.Persist(assembly);
                var instanceConfiguration = AssemblyInfo.GetInstanceConfiguration(assembly);
                if (instanceConfiguration == null)
                    continue;
                instanceConfiguration.Configuration = configuration;
                AssemblyInfo.PersistAsInstance(assembly, instanceConfiguration);
            }
            return new DetailViewBatchUpdater(doc).CreateUpdateDetailViews(assemblies, null, false);
        }

        /// <summary>
        /// The first selected Smart Assembly, or the one the user picks; null when none is picked.
        /// </summary>
        private static AssemblyInstance SelectedAssembly()
        {
            return SelectedAssemblies().FirstOrDefault();
        }

        private static System.Collections.Generic.List<AssemblyInstance> SelectedAssemblies()
        {
            return FramedHostObjectSelectionManager.GetSelectedAssembliesOrPrompt(uiApp.ActiveUIDocument,
                Ac.Mui.Localization.GetString("globalMessageSelectFrameAssembly"));
        }

        // The windows open in methods of their own: a method that names a WPF window type cannot
        // even start where WPF is missing, and the other actions must not depend on it.
        private static void ShowWorkshopConfig(Document doc, string currentConfigurationName)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            new FramingWorkshopConfigShower(doc).InitWorkshopDrawingForm(currentConfigurationName, true).ShowDialog();
#pragma warning restore CS0618 // Type or member is obsolete
        }

        // The modeless assemblies window.
        private static void ShowAssemblies()
        {
            new MainAndCopiesShowManager().ShowFloatingMenu(uiApp, AssembliesTools(uiApp), TransactionGroupName);
        }

        /// <summary>
        /// The assemblies window's tools: isolating the picked framed hosts with their frames and
        /// unhiding them, and the Smart Assemblies commands that work on the selected assemblies (a
        /// row of the window selects a main assembly and its copies), each started as from outside
        /// (ISmartRevitAppWithResult), so through its own licence check.
        /// </summary>
        public static FramingAssembliesCommandProvider AssembliesTools(UIApplication uiApp)
        {
            var tools = new FramingAssembliesCommandProvider();
            tools.Commands.AddRange(FramingAssembliesCommandProvider.SetIsolateController(
                new IdenticalFrameHostIsolateCommands(new ElementViewControl(null, null, new DocumentContainer(uiApp)))));
            foreach (Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult tool in new Ac.AppApi.Controllers.Interfaces.ISmartRevitAppWithResult[]
                { new cUpdateAssembly(), new cWorkShopDrawing(), new cUpdateRecalculate(), new cSetCurrentWorkshopConfigByAssembly(), new cOpenAssInstanceConfig() })
            {
                string name = tool.GetType().Name;
                tools.AddToolCommandAction(tool.Start, name, Ac.Mui.Localization.GetString(name).Replace("\r\n", " "), Ac.Mui.Localization.GetString(name + "Tooltip", ""));
            }
            return tools;
        }

        private static void ShowToolConfig()
        {
            var settings = new SmartAssembliesSettings();
            RevitOwnerWindowHandler.SetOwner(settings);
            settings.ShowDialog();
        }

        private static void ShowInstanceConfig(Document doc, AssemblyViewInstanceConfig instanceConfiguration)
        {
            var form = new MainWindow(FrameHostType.WallFrame);
            new ConfigManagerWithCommands(form, doc, instanceConfiguration);
            form.ShowDialog();
        }
    }
}
