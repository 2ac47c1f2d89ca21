/*
 * Registers a Revit external application whose startup forces static initialization of two package
 * types, builds the standard and async-view menus, then initializes the bootstrapper; shutdown
 * does no cleanup.
 */
namespace BelveTra.Revit.FramingDimensioning.Plugin.Applications
{
    using BelveTra.Revit.FramingDimensioning.Plugin.Menu;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.UI;
    using System;

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class StartUp : IExternalApplication
    {
        // 1DA31E1B-0DEB-4232-A399-B69FD150D502
        public static Guid dockGuid = Guid.Parse("1DA31E1B-0DEB-4232-A399-B69FD150D502");

        public Result OnShutdown(UIControlledApplication application)
        {
            // No teardown happens here; the method only reports success back to Revit.
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // Hack для того чтобы сработал BaseUserSettings<T>() статический конструктор в двоичном пакете
            System.Runtime.CompilerServices.
                RuntimeHelpers.RunClassConstructor(typeof(CurrentPackage).TypeHandle);

            // Runs the second type's static constructor eagerly, for the same reason as the call
            // above.
            System.Runtime.CompilerServices.
                RuntimeHelpers.RunClassConstructor(typeof(CurrentComponent).TypeHandle);

            new StandardMenuCreator().Create(application);
            new AsyncViewMenuCreator().Create(application); // AsyncViewMenuCreator должен быть последним

            // Runs only after both menus exist, so bootstrapping never starts before ribbon
            // creation.
            BootStrapper.InitBootStrapper();
            
            return Result.Succeeded;
        }
    }
}
