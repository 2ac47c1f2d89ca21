/*
 * Updates framed multi-host assemblies one after another under a cancellable progress window and
 * collects errors for a report shown at the end. The parameterless UpdateAssembly gathers frame
 * assemblies from the hosts in the active document, sorts them by level and id, and passes them to
 * the list overload. The list overload builds one configuration system and runs a
 * FrameAssemblyUpdater for each assembly, sharing the parameter-filter provider and the optional
 * tagging manager. UpdateAssemblyFromTrigger wraps a single-assembly update in its own
 * transaction.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using Autodesk.Revit.DB;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate
{
    public class AssemblyUpdater
    {
        private readonly UIApplication _uiApp;
        private FrameAssemblyType _frameAssemblyType;
        private readonly ISmartTags _taggingManager;
        private Transaction _tr;
        private readonly ISmartDimensionsAvailableParameterFilters _documentParametersProvider;

        public AssemblyUpdater(UIApplication uiApp,
            FrameAssemblyType frameAssemblyType, ISmartTags taggingManager) : this(uiApp, frameAssemblyType)
        {
            _taggingManager = taggingManager;
        }

        public AssemblyUpdater(UIApplication uiApp,
            FrameAssemblyType frameAssemblyType)
        {
            _frameAssemblyType = frameAssemblyType;
            _uiApp = uiApp;
            // Read from the active UI document at construction, so there must be an open active
            // document when an updater is created.
            _documentParametersProvider = SmartDimensionsAvailableParametersProvider.Create(_uiApp.ActiveUIDocument.Document);
        }

        /// <summary>
        /// A null or empty list skips the progress window entirely. The finally block still runs
        /// the error report, and the method returns Succeeded.
        /// </summary>
        public Result UpdateAssembly(List<MultiHostAssemblyInstanceInfo> assemblies)
        {
            try
            {
                if (assemblies != null && assemblies.Count > 0)
                {
                    Progress.Show(FramingLocalizationUtils.GetString("messageUpdatingAssemblySheet"), true);
                    Progress.ShowCancelButton();

                    int i = 0;
                    // The error logger is initialised once per batch, so the report at the end
                    // covers every assembly in this call.
                    AssemblyErrorLoger.Init();
                    // One configuration system is built per batch and reused by every
                    // FrameAssemblyUpdater.
                    var frameAssemblyConfigSystem = new FrameAssemblyConfigurationSystem(_uiApp.ActiveUIDocument.Document);

                    foreach (var info in assemblies)
                    {
                        if (info.Assembly != null)
                        {
                            // The counter only grows for entries whose Assembly is set. For
                            // example, with 3 entries where the middle one is null, the status
                            // reads 1 of 3 and then 2 of 3.
                            Progress.SetStatus(string.Format(
                                FramingLocalizationUtils.GetString("messageUpdatingMultipleAssemblySheet"), ++i,
                                assemblies.Count));
                            Progress.SetTitle(
                                string.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleAssemblySheet"),
                                    i, assemblies.Count) + ". " +
                                string.Format(FramingLocalizationUtils.GetString("globalMessageWallMark"),
                                    info.Assembly.Name));
                            // A failure in one assembly is swallowed so the rest of the batch
                            // still runs. It is left to FrameAssemblyUpdater or the error logger
                            // to record it.
                            try
                            {
                                new FrameAssemblyUpdater(info, _uiApp, frameAssemblyConfigSystem, _documentParametersProvider, _taggingManager)
                                .Update();
                            }
                            catch
                            {
                                // ignored
                            }
                        }

                        // Checked after every entry, including null ones. Cancelling stops the
                        // loop before the next assembly but keeps the work already done, and the
                        // finally block still hides the progress window and shows the report.
                        if (Progress.IsShown && Progress.WasTerminatedByUser) return Result.Cancelled;
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
                AssemblyErrorLoger.ShowReportIfHasAnyItems();
            }

            return Result.Succeeded;
        }

        public Result UpdateAssembly()
        {
            List<MultiHostAssemblyInstanceInfo> assemblies = null;
            try
            {
                // Collects only FrameAssemblyType.Frame assemblies. If this throws, the list stays
                // null and the overload returns Succeeded without doing anything. If the sort or
                // the selection clearing throws instead, the list already collected is still used.
                assemblies = FramedHostObjectSelectionManager.GetAssembliesFromHosts(
                    _uiApp.ActiveUIDocument.Document,
                    _uiApp.ActiveUIDocument,
                    FrameAssemblyType.Frame,
                    null,
                    new GenericModelStackAssembly.GenericStackAssembly());
                assemblies = SortUtilities.SortByLevelAndId(assemblies);
                SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
            }
            catch
            {
                // ignored
            }

            return UpdateAssembly(assemblies);
        }

        #region static methods

        public static Result UpdateAssemblyFromTrigger(MultiHostAssemblyInstanceInfo asssembly, UIApplication uiApp)
        {
            // The transaction is opened here and not in UpdateAssembly, so the caller of the list
            // overload has to supply one some other way.
            var tr = TransactionUtilities.Start(uiApp.ActiveUIDocument.Document, "Framing Assembly", FramingStartupUtils.InitFailureHandlingOptions);
            // Built without a tagging manager, so the per-assembly update gets a null one.
            var updater = new AssemblyUpdater(uiApp, FrameAssemblyType.Frame);
            var result = updater.UpdateAssembly(new List<MultiHostAssemblyInstanceInfo>() { asssembly });
            // Commits whatever the result is, including Cancelled, because UpdateAssembly swallows
            // its own exceptions and always returns normally.
            TransactionUtilities.Commit(tr);

            return result;
        }
        #endregion
    }

}
