namespace BelveTra.Revit.FramingExtensions4D.Applications
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
    using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
    using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

    /// <summary>
    /// Revit loads this class as the framing add-in's entry point: OnStartup sets what the framing
    /// tools expect at start (the framing assemblies' dynamic update, the frame copy updater as its
    /// setting says, and the assembly callback that frame copies rebuild their assemblies with).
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
            // Registers the framing assembly updater, or not, as the dynamic update settings say.
            GLOBAL_STATE.FRAMING_ASSEMBLIES_DYNAMIC_SETTINGS = new FramingAddinInfo(application.ActiveAddInId, application);

            if (GLOBAL_SETTINGS.START_FRAME_COPY_TRIGGER)
            {
                FrameCopyTriggerUpdater.RegisterUpdater(application.ActiveAddInId);
            }

            // Copies of frames rebuild their hosts' assemblies as the similar hosts' assembly tool does.
            GLOBAL_STATE.CreateAssemblyCalback = wallsAndFrames =>
            {
                Document doc = wallsAndFrames[0].FrameHost.Document;
                return new FrameAssemblyCreator(new UIApplication(doc.Application), SmartDimensionsAvailableParametersProvider.Create(doc)).CreateAssemblyMock(wallsAndFrames);
            };

            return Result.Succeeded;
        }
    }
}
