/*
 * Defines the Revit external commands of the framing dimensioning plug-in as thin subclasses of
 * StartCommand, each giving a factory that builds an ICommandStart from the UIApplication. Execute
 * checks the licence first; if it fails, Execute reports the component's display name through
 * Revit's message and returns Failed without building the start. Otherwise it builds a new start
 * for this call and returns that start's Start result as the command result. Every command
 * declares manual transaction mode, so opening any transaction is left to the start.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Selectors;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using System;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Commands
{
    /// <summary>
    /// The ribbon's commands: each runs one start once the licence of the component is granted.
    /// </summary>
    public abstract class StartCommand : IExternalCommand
    {
        /// <summary>
        /// The factory runs on every Execute, so each command invocation gets a fresh start object.
        /// </summary>
        private readonly Func<UIApplication, ICommandStart> _start;

        protected StartCommand(Func<UIApplication, ICommandStart> start)
        {
            _start = start;
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The check comes before the factory runs, so factories that read the active document
            // or view are never run without a licence.
            if (!CurrentPackage.CheckLicence())
            {
                message = "No licence for " + CurrentComponent.Component.DisplayName;
                return Result.Failed;
            }
            // The same UIApplication goes both to the factory and to Start.
            return _start(commandData.Application).Start(commandData.Application);
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class cOpenAsyncView : StartCommand { public cOpenAsyncView() : base(a => new OpenAsyncView()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cOpenAsyncCollapsableSubView : StartCommand
    {
        /// <summary>
        /// A new SmartDimensionsAsyncMainViewVM is built for each invocation and handed to the
        /// start along with the application.
        /// </summary>
        public cOpenAsyncCollapsableSubView() : base(a => new OpenAsyncCollapsableSubView(a, vm: new SmartDimensionsAsyncMainViewVM(null, false))) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cShowCloseDockView : StartCommand { public cShowCloseDockView() : base(a => new ShowCloseDockView()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cOpenConfigurations : StartCommand { public cOpenConfigurations() : base(a => new OpenConfigurations()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cDimensionElementsInView : StartCommand
    {
        /// <summary>
        /// Elements come from the view that is active when the command runs, wrapped in a
        /// QuickProvider. The false flag contrasts with the true in cDimensionSelectedElements.
        /// </summary>
        public cDimensionElementsInView() : base(a => new DimensionElements(new ElementsSelectorFromView(new QuickProvider<View>(a.ActiveUIDocument.ActiveView)), false)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cDimensionSelectedElements : StartCommand
    {
        /// <summary>
        /// Elements come from an ElementPicker on the active UI document rather than from the whole
        /// view.
        /// </summary>
        public cDimensionSelectedElements() : base(a => new DimensionElements(new ElementPicker(a.ActiveUIDocument), true)) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cUpdateDimensionsInView : StartCommand { public cUpdateDimensionsInView() : base(a => new UpdateDimensionsInView()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cDeleteDimensionsInView : StartCommand { public cDeleteDimensionsInView() : base(a => new DeleteDimensionsInView()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cModifyDimensions : StartCommand { public cModifyDimensions() : base(a => new ModifyDimensions()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cUpdateDimensions : StartCommand { public cUpdateDimensions() : base(a => new UpdateDimensions()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cDeleteDimensions : StartCommand { public cDeleteDimensions() : base(a => new DeleteDimensions()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cDimensionElement : StartCommand { public cDimensionElement() : base(a => new DimensionElement()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cOpenElementConfiguration : StartCommand { public cOpenElementConfiguration() : base(a => new OpenElementConfiguration()) { } }

    [Transaction(TransactionMode.Manual)]
    public class cOpenConfigLocations : StartCommand { public cOpenConfigLocations() : base(a => new OpenConfigLocations()) { } }
}
