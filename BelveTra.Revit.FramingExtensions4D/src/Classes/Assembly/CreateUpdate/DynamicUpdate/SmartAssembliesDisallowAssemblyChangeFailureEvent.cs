/*
 * Rolls back any transaction whose failures include the cancel failure that
 * SmartAssembliesModifiedUpdater.PostFailure posts. The handler scans the pending failure messages
 * for SmartAssembliesResolveCantChangeAssemblyFailure.UpdaterCancelFailureId. On the first match
 * it asks for a rollback with failures cleared afterwards; otherwise processing continues
 * normally.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    public static class SmartAssembliesDisallowAssemblyChangeFailureEvent
    {
        public static void CheckWarnings(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor failuresAccessor = e.GetFailuresAccessor();
            foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
            {
                if (failure.GetFailureDefinitionId() == SmartAssembliesResolveCantChangeAssemblyFailure.UpdaterCancelFailureId)
                {
                    var canRollback = failuresAccessor.CanRollBackPendingTransaction();

                    failuresAccessor.GetFailureHandlingOptions().SetClearAfterRollback(true);
                    // Rolling back undoes the whole pending transaction, including the assembly
                    // type change that made the updater post the failure.
                    e.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);

                    FailureHandlingOptions fho =
                      failuresAccessor.GetFailureHandlingOptions();
                    fho.SetClearAfterRollback(true);
                    failuresAccessor.SetFailureHandlingOptions(fho);
                    return;
                }
            }
            // Reached only when no message carries the cancel id, so unrelated failures get
            // Revit's normal handling.
            e.SetProcessingResult(FailureProcessingResult.Continue);
        }
    }
}
