/*
 * The tests check how a prohibited assembly-type change is blocked. A helper opens a transaction,
 * creates a level, posts a failure against it and commits. With the updater's FailuresProcessing
 * handler attached, only the prohibited-change failure id turns the commit into a rollback and
 * removes the new level. The second test gives the failure processor an accessor that holds an
 * unrelated warning and the prohibited one. The processor deletes only the prohibited warning and
 * asks to commit; once that warning is gone, it returns Continue.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    /// <summary>
    /// The "assembly type change prohibited" failure the Smart Assemblies updater posts: its
    /// FailuresProcessing handler rolls the transaction back, other failures let it commit; the
    /// failure processor deletes the warning and commits.
    /// </summary>
    public class AssemblyChangeFailureTests
    {
        /// <summary>
        /// A fresh random id can never equal the prohibited-change failure id, so it stands for any
        /// other failure the handler must let through.
        /// </summary>
        private static readonly FailureDefinitionId Other = new FailureDefinitionId(Guid.NewGuid());

        /// <summary>
        /// Returns the commit status and hands out the created level, so the caller can check
        /// afterwards whether that element survived the commit.
        /// </summary>
        private static TransactionStatus CommitWith(Document doc, FailureDefinitionId failure, out Element added)
        {
            var transaction = new Transaction(doc, "Change");
            transaction.Start();
            added = Level.Create(doc, 10);
            doc.PostFailure(new FailureMessage(failure).SetFailingElement(added.Id));
            return transaction.Commit();
        }

        [Fact]
        public void TheProhibitedChangeIsRolledBackAndOtherFailuresCommit()
        {
            // The handler has to be attached before any commit, because the commit outcome is
            // decided inside FailuresProcessing.
            new Autodesk.Revit.ApplicationServices.ControlledApplication().FailuresProcessing += SmartAssembliesDisallowAssemblyChangeFailureEvent.CheckWarnings;
            var doc = new Document();

            Assert.Equal(TransactionStatus.Committed, CommitWith(doc, Other, out Element kept));
            Assert.NotNull(doc.GetElement(kept.Id));

            // A rolled-back transaction takes the level it created with it, so looking that level
            // up by id returns null.
            Assert.Equal(TransactionStatus.RolledBack, CommitWith(doc, SmartAssembliesResolveCantChangeAssemblyFailure.UpdaterCancelFailureId, out Element undone));
            Assert.Null(doc.GetElement(undone.Id));
        }

        [Fact]
        public void TheFailureProcessorDeletesTheProhibitedChangeWarningAndCommits()
        {
            var processor = new SmartAssembliesResolveCantChangeAssemblyFailure();
            var warning = new FailureMessageAccessor(FailureSeverity.Warning, SmartAssembliesResolveCantChangeAssemblyFailure.UpdaterCancelFailureId);
            var accessor = new FailuresAccessor(new[] { new FailureMessageAccessor(FailureSeverity.Warning, Other), warning });

            // The unrelated warning stays in the accessor; only the prohibited-change one is
            // removed before the processor asks to commit.
            Assert.Equal(FailureProcessingResult.ProceedWithCommit, processor.ProcessFailures(accessor));
            Assert.DoesNotContain(warning, accessor.GetFailureMessages());
            // On the second call there is no prohibited warning left to delete, so the processor
            // no longer asks for a commit and returns Continue.
            Assert.Equal(FailureProcessingResult.Continue, processor.ProcessFailures(accessor));
        }
    }
}
