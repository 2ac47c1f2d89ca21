/*
 * Reacts when the user changes the type of an assembly instance whose stored AssemblyInfo name no
 * longer matches its type name. A dynamic model updater, registered with RegisterUpdater, triggers
 * Execute, which prompts the user. Depending on the answer it rebuilds or recalculates the
 * assembly through SmartAssembliesAssemblyManager, or posts the cancel failure so the failures
 * handler rolls the change back. Work that has to run later is queued with EnqueueTask and run one
 * task per Idling event by IdleUpdate, which also selects and shows the assembly left in
 * ShowMainAssembly. The static ALLOW_TO_EXECUTE flag is cleared while this code edits assemblies
 * itself, so those edits do not re-enter Execute.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BelveTra.ElementUtils;
    using BelveTra.Revit.Extentions.Utilities;
    using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly;
    using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
    using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
    using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
    using BelveTra.Utilities.AppDomainUtils;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Events;
    using Autodesk.Revit.UI;
    using Ac.Mui;
    using Ac.ProgressBar;
    using Autodesk.Revit.UI.Selection;
    using BelveTra.ElementUtils.RevitUiUtils;
    using System.Windows;
    using Localization = Ac.Mui.Localization;
    /// <summary>
    /// Revit updater object; one instance per registration, identified only by the fixed GUID
    /// below.
    /// </summary>
    public class SmartAssembliesModifiedUpdater : IUpdater
    {
        private readonly UpdaterId _updaterId = null;
        public SmartAssembliesModifiedUpdater(AddInId addinId)
        {
            // A fixed GUID keeps the updater id the same across sessions, which lets
            // UnregisterUpdater find the registration by building a fresh instance.
            this._updaterId = new UpdaterId(addinId, new Guid("A52FEEEC-96D6-48FD-BC9D-BDD72849A158"));
        }
        public string GetAdditionalInformation()
        {
            return "Contoso Assembly Updater. Monitors Assembly Instance changes.";
        }
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.GridsLevelsReferencePlanes;
        }
        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }
        public string GetUpdaterName()
        {
            return "Contoso Assembly Updater";
        }
        public static void RegisterUpdater(AddInId addInId)
        {
            try
            {
                IUpdater updater = new SmartAssembliesModifiedUpdater(addInId);
                if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
                {
                    // The second argument marks the updater as optional, so documents edited with
                    // it can later be opened without the add-in and without an updater warning.
                    UpdaterRegistry.RegisterUpdater(updater, true);
                    // The trigger is limited to the Assemblies category and to changes of the
                    // element type parameter, so Execute only fires when an assembly instance is
                    // switched to another type.
                    ElementFilter elementFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_Assemblies
                    });
                    ElementId elementId = new ElementId(BuiltInParameter.ELEM_TYPE_PARAM);
                    UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), elementFilter, Element.GetChangeTypeParameter(elementId));
                }
            }
            catch
            {
            }
        }
        public static void UnregisterUpdater(AddInId addInId)
        {
            try
            {
                // A new instance is enough here because the id depends only on the add-in id and
                // the fixed GUID.
                IUpdater updater = new SmartAssembliesModifiedUpdater(addInId);
                if (UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
                {
                    UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set by Execute when the user answers "No"; IdleUpdate selects and shows this element on
        /// the next Idling event and then clears it.
        /// </summary>
        public static Element ShowMainAssembly;
        /// <summary>
        /// Re-entry guard shared by Execute, the queued tasks and IdleUpdate; while false, Execute
        /// does nothing.
        /// </summary>
        public static bool ALLOW_TO_EXECUTE = true;
        public void Execute(UpdaterData data)
        {
            if (ALLOW_TO_EXECUTE)
            {
                try
                {
                    Document doc = data.GetDocument();
                    // The component library path for the document's unit system is stored in the
                    // app-domain config before any callback runs that may read it.
                    string libraryLocation = LibraryUtilities.GetLibraryLocation(doc.DisplayUnitSystem, ConfigAppDomain.GetComponentLibaryPath(), true);
                    ConfigAppDomain.SetValue("PelreLiaRevitBidExtentionsD47.LibraryPathFull", libraryLocation);
                    // Only modified instances whose type name differs from their stored
                    // AssemblyInfo name come back here.
                    var assemblies = GetSmartAssembliesThatAssembliesTypeWasChanged(data, doc);
                    if (assemblies.Any())
                    {
                        SmartAssembliesAssemblyManager.SetUiAplication(new Autodesk.Revit.UI.UIApplication(doc.Application));
                        // Remembers the assembly being processed so the catch block can still post
                        // a rollback failure for it.
                        Tuple<AssemblyInstance, AssemblyInfo> current = null;
                        try
                        {
                            foreach (var ass in assemblies)
                            {
                                current = ass;
                                // The list is built from the stored (previous) assembly name, and
                                // the changed instance is appended to it because its current type
                                // name now differs from that name.
                                var list = FramingAssemblyManagerUtils.GetAllAssemblyInstancesOfType(doc, ass.Item2.AssemblyName);
                                list.Add(ass.Item1);

                                AssemblyInstance mainAssembly = FramingAssemblyManagerUtils.GetMainAssemblieByOwningViews(list);
                                string answer = "";
                                SmartAssembliesAssemblyManager manager = null;
                                // The two-way "update or recalculate" prompt is used only when the
                                // changed instance is itself the main assembly, and only then is a
                                // manager built for a later MainAssemblyChanged. A result other
                                // than "Yes" or "No" leaves the answer empty, which leads to the
                                // rollback branch below.
                                if (mainAssembly != null && mainAssembly.Id == ass.Item1.Id)
                                {
                                    MainAssemblyAndCopies mainAssemblyAndCopies = new MainAssemblyAndCopies(
                                        mainAssembly, list);

                                    manager = new SmartAssembliesAssemblyManager(
                                        mainAssemblyAndCopies, null, SmartDimensionsAvailableParametersProvider.Create(doc), true);

                                    var result = AssemblyModifiedTriggerBase.PromptToSelectUpdateOrRecaluclateMain(ass.Item1);

                                    if (result == "Yes")
                                    {
                                        answer = "Yes";

                                    }
                                    else if (result == "No")
                                    {
                                        answer = "Recalculate";
                                    }
                                }
                                else
                                {
                                    // Copies get the general prompt; "No" here later makes
                                    // IdleUpdate show the main assembly.
                                    answer = AssemblyModifiedTriggerBase.PromptToSelectAnswer(ass.Item1);
                                }

                                if (answer == "Yes" || answer == "Recalculate")
                                {
                                    // Cleared so the assembly edits made by the callbacks below do
                                    // not trigger Execute again.
                                    ALLOW_TO_EXECUTE = false;
                                    bool success = false;
                                    if (answer == "Recalculate")
                                    {
                                        // Regenerating before and after the recalculation gives
                                        // the callback current geometry and leaves the document up
                                        // to date for the next step.
                                        DocumentRefreshUtils.RegenerateDocument(doc);
                                        success = SmartAssembliesAssemblyManager.RecalculateAssemblyCallback(ass.Item1, null);
                                        DocumentRefreshUtils.RegenerateDocument(doc);
                                        // If recalculation fails, the assembly is renamed from its
                                        // main element and its AssemblyInfo is rewritten, so the
                                        // stored name again matches the type.
                                        if (!success)
                                        {
                                            FrameAssemblyUpdater.UpdateAssemblyName(ass.Item1, ass.Item1.GetMainElementOfAssembly(), true);
                                            SmartAssembliesChangeTypeUtils.SetAssemblyInfo(AssemblyInfo.Get(ass.Item1), ass.Item1);
                                        }
                                    }
                                    else
                                    {
                                        success = SmartAssembliesAssemblyManager.MakeNewAssemblyCallback(ass.Item1, null);
                                    }
                                    // After a successful callback the cancel failure is still
                                    // posted, and the return ends the loop, so any remaining
                                    // assemblies are not handled in this call.
                                    if (success)
                                    {
                                        ALLOW_TO_EXECUTE = true;
                                        PostFailure(ass, doc);
                                        return;
                                    }
                                    else
                                    {
                                        ALLOW_TO_EXECUTE = true;
                                        if (manager != null)
                                        {
                                            // The full main-assembly update is deferred to
                                            // IdleUpdate and runs on a later Idling event, not
                                            // inside the updater.
                                            EnqueueTask(() =>
                                            {
                                                ALLOW_TO_EXECUTE = false;
                                                // Progress is shown and hidden only when it was not
                                                // already visible, so an outer progress window stays
                                                // open.
                                                var isShowing = Progress.IsShown;
                                                if (!isShowing)
                                                {
                                                    Progress.Show(Localization.GetString("buttonUpdate"), true);
                                                    Progress.ShowCancelButton();
                                                }
                                                manager.MainAssemblyChanged();
                                                ALLOW_TO_EXECUTE = true;
                                                if (!isShowing)
                                                {
                                                    Progress.Hide(true);
                                                }
                                            });
                                        }
                                    }
                                    RevitSendKeys.PressEscape();
                                    RevitSendKeys.PressEscape();
                                }
                                else
                                {
                                    // Every answer other than "Yes" or "Recalculate" posts the
                                    // cancel failure, so the type change is rolled back; "No" also
                                    // queues the main assembly to be shown.
                                    if (answer == "No")
                                    {
                                        ShowMainAssembly = mainAssembly;
                                    }
                                    
                                    PostFailure(ass, doc);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // On any error the guard is restored and the assembly being processed,
                            // if any, gets the rollback failure.
                            ALLOW_TO_EXECUTE = true;
                            if (current != null)
                            {
                                PostFailure(current, doc);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// The posted message carries the failing instance id;
        /// SmartAssembliesDisallowAssemblyChangeFailureEvent.CheckWarnings reacts to its definition
        /// id by rolling back the transaction.
        /// </summary>
        static void PostFailure(Tuple<AssemblyInstance, AssemblyInfo> ass, Document doc)
        {
            FailureMessage failuremessage = new FailureMessage(
                        SmartAssembliesResolveCantChangeAssemblyFailure.UpdaterCancelFailureId);
            failuremessage.SetFailingElement(ass.Item1.Id);
            doc.PostFailure(failuremessage);
        }
        /// <summary>
        /// Builds (instance, info) pairs for modified assembly instances that carry AssemblyInfo
        /// and whose type name no longer matches the stored name.
        /// </summary>
        private static List<Tuple<AssemblyInstance, AssemblyInfo>> GetSmartAssembliesThatAssembliesTypeWasChanged(UpdaterData data, Document doc)
        {
            var assemblies = new List<Tuple<AssemblyInstance, AssemblyInfo>>();
            // Get the added, modified and deleted elements.
            var addedElementIds = AssemblyModifiedTriggerBase.GetAddedElements(data, doc);
            var modifiedElementIds = AssemblyModifiedTriggerBase.GetModifiedElements(data, doc);
            var deletedElementIds = AssemblyModifiedTriggerBase.GetDeletedElements(data, doc);

            IEnumerable<AssemblyInstance> addedAssemblyInstances = addedElementIds.FindAll(
                                                        x => x is AssemblyInstance).Cast<AssemblyInstance>();
            IEnumerable<AssemblyInstance> deletedAssemblyInstances = deletedElementIds.FindAll(
                                                        x => x is AssemblyInstance).Cast<AssemblyInstance>();

            IEnumerable<AssemblyInstance> modifiedAssemblyInstances =
                modifiedElementIds.FindAll(x => x is AssemblyInstance).Cast<AssemblyInstance>();

            IEnumerable<AssemblyInstance> assemblies2 = modifiedAssemblyInstances;

            if (assemblies2.Any())
            {
                foreach (var element in assemblies2)
                {
                    var info = AssemblyInfo.Get(element);
                    // Instances without stored AssemblyInfo are not tracked by this updater and
                    // are skipped.
                    if (info == null)
                    {
                        continue;
                    }
                    assemblies.Add(new Tuple<AssemblyInstance, AssemblyInfo>(element, info));
                }
                // Example: stored name "A1" and type name "A2" is kept; "A2" and "A2" is dropped
                // because nothing changed relative to the stored name.
                assemblies.RemoveAll(x => x.Item1.AssemblyTypeName == x.Item2.AssemblyName);
                // A stored name of "-" is excluded as well.
                assemblies.RemoveAll(x => x.Item2.AssemblyName == "-");
            }
            return assemblies;
        }
        public static Queue<System.Action> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }
        /// <summary>
        /// The lock is shared with IdleUpdate, which holds it while dequeuing and running a task.
        /// </summary>
        public static void EnqueueTask(System.Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
        }

        private static Queue<System.Action> _tasks = new Queue<System.Action>();

        /// <summary>
        /// Idling handler; the sender is cast to UIApplication to reach the active document.
        /// </summary>
        public static void IdleUpdate(object sender, IdlingEventArgs e)
        {
            try
            {
                if (ShowMainAssembly != null)
                {
                    UIApplication app = sender as UIApplication;
                    SelectionUtils.SelectElement(app.ActiveUIDocument, ShowMainAssembly, true);
                    app.ActiveUIDocument.ShowElements(ShowMainAssembly);
                    ShowMainAssembly = null;
                }
                // The guard is forced off while a queued task runs and switched back on afterwards
                // only if it was on before, so a guard already cleared by Execute stays cleared.
                var previousAllowToExecute = ALLOW_TO_EXECUTE;
                try
                {
                    ALLOW_TO_EXECUTE = false;
                    lock (_tasks)
                    {
                        // At most one task runs per Idling event; the rest wait for later events.
                        if (_tasks.Count > 0)
                        {
                            var task = _tasks.Dequeue();
                            // The task runs while the lock is held, so EnqueueTask calls from
                            // other threads wait until it finishes.
                            task();
                        }
                    }
                }
                catch { }
                finally
                {
                    if (previousAllowToExecute)
                    {
                        ALLOW_TO_EXECUTE = true;
                    }
                }
            }
            catch { }
        }
    }
}
