/*
 * Called by Revit when a transaction it is attached to reports failures; it checks each failure
 * message in turn, rolls the transaction back on the first one that has had three or more
 * resolution attempts or is the family CannotMakeTypeCB failure, and otherwise returns Continue.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Forms {
    public class CantReplaceWarningSwallower : IFailuresPreprocessor {
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
            IList<FailureResolutionType> failureResTypes =
                new List<FailureResolutionType>();
            IList<FailureMessageAccessor> failures =
                new List<FailureMessageAccessor>();
            failures = failuresAccessor.GetFailureMessages();

            string trName = failuresAccessor.GetTransactionName();

            foreach (FailureMessageAccessor fma in failures) {
                failureResTypes = failuresAccessor.GetAttemptedResolutionTypes(fma);
                // Three or more attempted resolution types on one message ends processing, and the
                // user is told before the rollback.
                if (failureResTypes.Count >= 3) {
                    TaskDialog.Show("Error", "Cannot resolve failures - transaction will be rolled back.");
                    return FailureProcessingResult.ProceedWithRollBack;
                }

                FailureDefinitionId failureId = fma.GetFailureDefinitionId();
                // This failure rolls back with no dialog, so the user sees nothing.
                if (failureId == BuiltInFailures.FamilyFailures.CannotMakeTypeCB) {                    
                    return FailureProcessingResult.ProceedWithRollBack;
                }                
            }
            // Reached only when no message matched either check.
            return FailureProcessingResult.Continue;
        }
    }
}
