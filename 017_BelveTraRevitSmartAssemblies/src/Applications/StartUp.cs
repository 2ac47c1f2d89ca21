namespace BelveTra.Revit.SmartAssemblies.Applications
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.UI;
    using BelveTra.Revit.FramingExtensions4D;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
    using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

    /// <summary>
    /// Revit loads this class as the add-in's entry point: OnStartup joins the Smart Assemblies
    /// dynamic update to the session (the assembly updater as the tool settings ask, its Idling
    /// work, its failure definition and the FailuresProcessing handler that rolls a prohibited
    /// assembly change back).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class StartUp : IExternalApplication
    {
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // The failure the updater posts must be defined before any document is changed.
            SmartAssembliesResolveCantChangeAssemblyFailure.CreateFailureDefinition();
            application.ControlledApplication.FailuresProcessing += SmartAssembliesDisallowAssemblyChangeFailureEvent.CheckWarnings;
            application.Idling += SmartAssembliesModifiedUpdater.IdleUpdate;

            // The updater hands the session on before it calls back into the engine.
            SmartAssembliesAssemblyManager.SetUiAplication = uiApp => Core.Core.uiApp = uiApp;
            // Workshop drawing and update dimension the assemblies' section views through it.
            SmartAssembliesAssemblyManager.GenerateCreateDimensionsCallBack = TMP.AssemblyDimensionManager.GenerateCreateDimensionsCallBack;

            // Registers the updater, or not, as the dynamic update settings say.
            GLOBAL_STATE.SMART_ASSEMBLIES_DYNAMIC_SETTINGS = new SmartAssembliesAddinInfo(application.ActiveAddInId);

            return Result.Succeeded;
        }
    }
}
