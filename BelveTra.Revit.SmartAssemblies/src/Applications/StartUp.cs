namespace BelveTra.Revit.SmartAssemblies.Applications
{
    using System.Collections.Generic;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using BelveTra.Revit.FramingExtensions4D;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
    using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.SmartAssemblies;
    using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
    using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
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
            // The updater's answers: each callback gives true when the user cancelled, and the caller
            // then names the assembly as a main one and stores its info under its new type.
            // "Recalculate": the changed main assembly's workshop drawing brought to its new members.
            SmartAssembliesAssemblyManager.RecalculateAssemblyCallback = (assembly, tr) => new DetailViewBatchUpdater(assembly.Document).CreateUpdateDetailViews(new List<AssemblyInstance> { assembly }, tr, true) == Result.Cancelled;
            // "Yes": the changed assembly becomes the main one of its own type.
            SmartAssembliesAssemblyManager.MakeNewAssemblyCallback = MakeNewAssembly;

            // Registers the updater, or not, as the dynamic update settings say.
            GLOBAL_STATE.SMART_ASSEMBLIES_DYNAMIC_SETTINGS = new SmartAssembliesAddinInfo(application.ActiveAddInId);

            return Result.Succeeded;
        }

        /// <summary>
        /// A main assembly is the one that owns the views of its type, so the new one is drawn by its
        /// configuration as DetailViewBatchUpdater draws a main assembly (which skips an assembly that
        /// owns no views yet): views, dimensions, then the sheet. Cancelled without a configuration.
        /// </summary>
        private static bool MakeNewAssembly(AssemblyInstance assembly, Transaction tr)
        {
            var instanceConfig = AssemblyInfo.GetInstanceConfiguration(assembly);
            var config = AssemblyInfo.GetAssemblyConfiguration(assembly);
            if (config == null)
                return true;
            var dimensions = instanceConfig != null ? instanceConfig.DimensionConfigurations : SmartAssembliesCache.GetAllDimensioningConfigsFull(assembly.Document);
            new SmartAssembliesMultiAssemblyPlusFreeDetailViewsManager(new UIDocument(assembly.Document), assembly, config,
                SmartAssembliesAssemblyManager.GenerateCreateDimensionsCallBack(dimensions, tr, assembly.Document)).Update();
            UpdateAssembly.ApplySheetTemplate(assembly, BelveTra.ElementUtils.CollectorUtils.GetAllAssemblyViews(assembly), config, true, false);
            return false;
        }
    }
}
