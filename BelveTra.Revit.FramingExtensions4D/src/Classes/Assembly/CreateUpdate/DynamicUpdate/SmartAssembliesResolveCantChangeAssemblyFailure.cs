/*
 * Declares the failure id used to cancel assembly type changes and registers its warning
 * definition with Revit. It also provides a failures processor that, when it finds this warning,
 * deletes the warning and commits instead of rolling back.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    public class SmartAssembliesResolveCantChangeAssemblyFailure : IFailuresProcessor
    {
        //The commit failure ids
        public static FailureDefinitionId UpdaterCancelFailureId = new FailureDefinitionId(new Guid("7255332D-16FB-4432-B7BD-36A4240F0151"));
        /// <summary>
        /// Revit accepts failure definitions only during application startup, so this must run
        /// then; any exception, such as a second registration, is swallowed.
        /// </summary>
        public static void CreateFailureDefinition()
        {
            try
            {
                FailureDefinition failureDef = FailureDefinition.CreateFailureDefinition(
                    UpdaterCancelFailureId, FailureSeverity.Warning, "Smart Assemblies. Changing assembly type is prohibited.");
            }
            catch
            { }
        }
        /// <summary>
        /// Deletes the first cancel warning found and commits the transaction; if there is none, or
        /// an error occurs, it returns Continue.
        /// </summary>
        public FailureProcessingResult ProcessFailures(FailuresAccessor failuresAccessor)
        {
            try
            {
                IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();

                foreach (FailureMessageAccessor failure in failures)
                {
                    if (failure.GetFailureDefinitionId() == UpdaterCancelFailureId)
                    {
                        failuresAccessor.DeleteWarning(failure);
                        return FailureProcessingResult.ProceedWithCommit;
                    }
                }
            }
            catch
            {
            }
            return FailureProcessingResult.Continue;
        }

        public void Dismiss(Document document)
        {
        }
    }
}
