// Stand-in for the Revit host (RevitAPI): a transaction's failure handling options, which name the
// preprocessor that Revit hands the warnings of the transaction to when it is committed; the failures
// posted in a transaction (Document.PostFailure), which its commit hands to the FailuresProcessing
// handlers (a rollback asked for there rolls the transaction back).
using System.Linq;

namespace Autodesk.Revit.DB
{
    public interface IFailuresPreprocessor { }

    public interface IFailuresProcessor
    {
        FailureProcessingResult ProcessFailures(FailuresAccessor failuresAccessor);
        void Dismiss(Document document);
    }

    /// <summary>The kinds of failure an add-in made; a failure posted with an id is of that kind's severity.</summary>
    public class FailureDefinition
    {
        internal static readonly System.Collections.Generic.Dictionary<FailureDefinitionId, FailureDefinition> Registry = new System.Collections.Generic.Dictionary<FailureDefinitionId, FailureDefinition>();
        private FailureDefinition(FailureSeverity severity, string messageString) { Severity = severity; MessageString = messageString; }
        internal FailureSeverity Severity { get; }
        internal string MessageString { get; }
        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            if (Registry.ContainsKey(id))
                throw new Exceptions.ArgumentException("A failure definition with this id was already created.");
            return Registry[id] = new FailureDefinition(severity, messageString);
        }
    }

    public class FailureMessage
    {
        public FailureMessage(FailureDefinitionId id) { Id = id; }
        internal FailureDefinitionId Id { get; }
        internal System.Collections.Generic.List<ElementId> FailingElements { get; } = new System.Collections.Generic.List<ElementId>();
        public FailureMessage SetFailingElement(ElementId id) { FailingElements.Clear(); FailingElements.Add(id); return this; }
    }

    public class FailureHandlingOptions
    {
        internal FailureHandlingOptions() { }
        private IFailuresPreprocessor _preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { _preprocessor = preprocessor; return this; }
        public IFailuresPreprocessor GetFailuresPreprocessor() => _preprocessor;
        public bool GetClearAfterRollback() => _clearAfterRollback;
        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback) { _clearAfterRollback = clearAfterRollback; return this; }
        private bool _clearAfterRollback;
    }

    public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1, ProceedWithCommit = 2, WaitForUserInput = 3 }

    public enum FailureSeverity { None = 0, Warning = 1, Error = 2, DocumentCorruption = 3 }

    public enum FailureResolutionType { Invalid = -1, Default = 0, CreateElements = 1, DeleteElements = 2, SkipElements = 3, MoveElements = 4, FixElements = 5, DetachElements = 6, QuitEditMode = 7, UnlockConstraints = 8, SetValue = 9, SaveDocument = 10, ShowElements = 11, Others = 12 }

    /// <summary>The kind of a failure, compared by its guid.</summary>
    public class FailureDefinitionId
    {
        public FailureDefinitionId(System.Guid guid) { Guid = guid; }
        public System.Guid Guid { get; }
        public override bool Equals(object obj) => obj is FailureDefinitionId other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static class BuiltInFailures
    {
        public static class FamilyFailures
        {
            public static FailureDefinitionId CannotMakeTypeCB { get; } = new FailureDefinitionId(new System.Guid("3C5E2B1A-6F0D-4A7B-9B1E-0D5A7C9E2F41"));
        }
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity _severity;
        private readonly FailureDefinitionId _id;
        public FailureMessageAccessor(FailureSeverity severity, FailureDefinitionId id = null) { _severity = severity; _id = id; }
        public FailureSeverity GetSeverity() => _severity;
        public FailureDefinitionId GetFailureDefinitionId() => _id;
    }

    /// <summary>The failures of a transaction as its preprocessor sees them; deleted warnings leave the list.</summary>
    public class FailuresAccessor
    {
        private readonly System.Collections.Generic.List<FailureMessageAccessor> _messages;
        public FailuresAccessor(System.Collections.Generic.IEnumerable<FailureMessageAccessor> messages) { _messages = new System.Collections.Generic.List<FailureMessageAccessor>(messages); }
        public System.Collections.Generic.IList<FailureMessageAccessor> GetFailureMessages() => new System.Collections.Generic.List<FailureMessageAccessor>(_messages);
        public void DeleteWarning(FailureMessageAccessor failure) => _messages.Remove(failure);
        /// <summary>The stand-in resolves no failure itself, so none was attempted.</summary>
        public System.Collections.Generic.IList<FailureResolutionType> GetAttemptedResolutionTypes(FailureMessageAccessor failure) => new System.Collections.Generic.List<FailureResolutionType>();
        public string TransactionName { get; set; } = string.Empty;
        public string GetTransactionName() => TransactionName;
        /// <summary>The transaction whose failures these are (null when made without one): its options, and whether it can roll back.</summary>
        internal Transaction Transaction { get; set; }
        public bool CanRollBackPendingTransaction() => Transaction?.HasStarted() == true;
        public FailureHandlingOptions GetFailureHandlingOptions() => Transaction?.GetFailureHandlingOptions() ?? (_options ?? (_options = new FailureHandlingOptions()));
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { if (Transaction != null) Transaction.SetFailureHandlingOptions(options); else _options = options; }
        private FailureHandlingOptions _options;
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>The failures posted in the running transaction; its commit processes them.</summary>
        internal System.Collections.Generic.List<FailureMessage> PostedFailures { get; } = new System.Collections.Generic.List<FailureMessage>();
        public void PostFailure(FailureMessage message) => PostedFailures.Add(message);
    }

    public partial class Transaction
    {
        /// <summary>
        /// At commit: the failures posted meanwhile are handed to the FailuresProcessing handlers; when one asks for
        /// a rollback, the transaction is rolled back and the elements it added are removed, those it deleted restored.
        /// </summary>
        private bool ProcessPostedFailures()
        {
            if (_document.PostedFailures.Count == 0) return false;
            var accessor = new FailuresAccessor(_document.PostedFailures.Select(f => new FailureMessageAccessor(
                FailureDefinition.Registry.TryGetValue(f.Id, out var d) ? d.Severity : FailureSeverity.Warning, f.Id))) { Transaction = this, TransactionName = Name };
            _document.PostedFailures.Clear();
            var args = new Events.FailuresProcessingEventArgs(accessor);
            ApplicationServices.ControlledApplication.RaiseFailuresProcessing(_document, args);
            if (args.GetProcessingResult() != FailureProcessingResult.ProceedWithRollBack) return false;
            if (_elementsAtStart != null) _document.RestoreElements(_elementsAtStart);
            return true;
        }
    }
}
