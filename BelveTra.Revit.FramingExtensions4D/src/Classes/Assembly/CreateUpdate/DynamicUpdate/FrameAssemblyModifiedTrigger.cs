/*
 * Revit dynamic updater for assemblies. Any change to an assembly element fires Execute, which
 * queues the ids of modified assemblies that have a non-null Get() result and pass
 * IsMainAssemblieByOwningViews. The work itself is deferred: the Idling handler takes one queued
 * id per call, reloads the assembly from the active document and runs the copy update through
 * FrameAssemblyManager. The static ALLOW_TO_EXECUTE flag is off during that update, so the
 * assembly changes it makes are not queued again. The queue is static and shared, and every access
 * to it is under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Persistance;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate
{
    /// <summary>
    /// Dynamic updater of the main-assembly-and-copies system: when a main framing assembly is
    /// modified, its copies are brought in step with it (FrameAssemblyManager.MainAssemblyChanged)
    /// on the next Idling, outside the updater's transaction.
    /// </summary>
    public class FrameAssemblyModifiedTrigger : AssemblyModifiedTriggerBase, IUpdater
    {
        private readonly UpdaterId _updaterId;

        public FrameAssemblyModifiedTrigger(AddInId addinId)
        {
            // The fixed GUID keeps the updater id the same in every session, so registration and
            // unregistration always refer to the same updater.
            _updaterId = new UpdaterId(addinId, new Guid("6F0B2C7E-3A41-4D52-9E18-B7C5A2D4E913"));
        }

        /// <summary>Cleared while the copies are updated, which modifies assemblies again.</summary>
        public static bool ALLOW_TO_EXECUTE = true;

        /// <summary>
        /// Shared by Execute and IdleUpdate. Every access locks the queue itself, and an id appears
        /// in it at most once.
        /// </summary>
        private static readonly Queue<ElementId> _changedMainAssemblies = new Queue<ElementId>();

        public string GetAdditionalInformation() => "Framing Assembly Updater. Updates the copies of a modified main framing assembly.";

        public ChangePriority GetChangePriority() => ChangePriority.GridsLevelsReferencePlanes;

        public UpdaterId GetUpdaterId() => _updaterId;

        public string GetUpdaterName() => "Framing Assembly Updater";

        public static void RegisterUpdater(AddInId addInId, UIControlledApplication uiApp)
        {
            Register(addInId);
            // Removing the handler before adding it means repeated registration never attaches
            // IdleUpdate twice.
            uiApp.Idling -= IdleUpdate;
            uiApp.Idling += IdleUpdate;
        }

        public static void RegisterUpdater(AddInId addInId, UIApplication uiApp)
        {
            Register(addInId);
            uiApp.Idling -= IdleUpdate;
            uiApp.Idling += IdleUpdate;
        }

        public static void UnregisterUpdater(AddInId addInId, UIControlledApplication uiApp)
        {
            Unregister(addInId);
            uiApp.Idling -= IdleUpdate;
        }

        public static void UnregisterUpdater(AddInId addInId, UIApplication uiApp)
        {
            Unregister(addInId);
            uiApp.Idling -= IdleUpdate;
        }

        private static void Register(AddInId addInId)
        {
            IUpdater updater = new FrameAssemblyModifiedTrigger(addInId);
            // An updater that is already registered is left as it is, so a second Register call
            // adds no second trigger.
            if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
            {
                // The second argument registers the updater as optional.
                UpdaterRegistry.RegisterUpdater(updater, true);
                // The trigger fires on any kind of change to an element in the assemblies
                // category.
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(),
                    new ElementMulticategoryFilter(new List<BuiltInCategory> { BuiltInCategory.OST_Assemblies }),
                    Element.GetChangeTypeAny());
            }
        }

        private static void Unregister(AddInId addInId)
        {
            var id = new FrameAssemblyModifiedTrigger(addInId).GetUpdaterId();
            if (UpdaterRegistry.IsUpdaterRegistered(id))
                UpdaterRegistry.UnregisterUpdater(id);
        }

        /// <summary>Queues the modified framing assemblies that are main assemblies.</summary>
        public void Execute(UpdaterData data)
        {
            // This is false while UpdateCopies runs, so the updater ignores the assembly changes
            // that the copy update makes itself.
            if (!ALLOW_TO_EXECUTE)
                return;
            try
            {
                // The query is lazy and only runs during the foreach below, inside the lock.
                var changedMains = GetModifiedElements(data, data.GetDocument()).OfType<AssemblyInstance>()
                    .Where(x => x.Get() != null && x.IsMainAssemblieByOwningViews());
                lock (_changedMainAssemblies)
                {
                    foreach (AssemblyInstance assembly in changedMains)
                    {
                        // The Contains check keeps a main assembly queued once, so several edits
                        // before the next Idling lead to a single update.
                        if (!_changedMainAssemblies.Contains(assembly.Id))
                            _changedMainAssemblies.Enqueue(assembly.Id);
                    }
                }
            }
            catch { }
        }

        /// <summary>Idling handler: updates the copies of one queued main assembly per call.</summary>
        public static void IdleUpdate(object sender, IdlingEventArgs e)
        {
            ElementId mainId;
            lock (_changedMainAssemblies)
            {
                // Returning at once keeps the handler cheap on the frequent Idling calls when
                // nothing is queued.
                if (_changedMainAssemblies.Count == 0)
                    return;
                // The id is dequeued under the lock, but the update runs outside it, so Execute
                // can keep queuing in the meantime.
                mainId = _changedMainAssemblies.Dequeue();
            }
            // The id is resolved in whichever document is active at Idling. If that document lacks
            // the element, or the element is no longer an assembly, the id is dropped without an
            // update.
            Document doc = (sender as UIApplication)?.ActiveUIDocument?.Document;
            if (doc?.GetElement(mainId) is AssemblyInstance main)
                UpdateCopies(main);
        }

        public static void UpdateCopies(AssemblyInstance main)
        {
            // The previous value is saved and restored in finally, so a nested call never
            // re-enables the updater early.
            var previousAllowToExecute = ALLOW_TO_EXECUTE;
            try
            {
                ALLOW_TO_EXECUTE = false;
                // Any exception from the copy update is swallowed, and the flag is still restored.
                new FrameAssemblyManager(new MainAssemblyAndCopies(main, GLOBAL_SETTINGS.FramingMainAssemblyCallback), null).MainAssemblyChanged();
            }
            catch { }
            finally
            {
                ALLOW_TO_EXECUTE = previousAllowToExecute;
            }
        }
    }
}
