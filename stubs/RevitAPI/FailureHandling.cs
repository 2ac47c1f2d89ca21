// Stand-in for the Revit host (RevitAPI): a transaction's failure handling options, which name the
// preprocessor that Revit hands the warnings of the transaction to when it is committed.
namespace Autodesk.Revit.DB
{
    public interface IFailuresPreprocessor { }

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

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity _severity;
        public FailureMessageAccessor(FailureSeverity severity) { _severity = severity; }
        public FailureSeverity GetSeverity() => _severity;
    }

    /// <summary>The failures of a transaction as its preprocessor sees them; deleted warnings leave the list.</summary>
    public class FailuresAccessor
    {
        private readonly System.Collections.Generic.List<FailureMessageAccessor> _messages;
        public FailuresAccessor(System.Collections.Generic.IEnumerable<FailureMessageAccessor> messages) { _messages = new System.Collections.Generic.List<FailureMessageAccessor>(messages); }
        public System.Collections.Generic.IList<FailureMessageAccessor> GetFailureMessages() => new System.Collections.Generic.List<FailureMessageAccessor>(_messages);
        public void DeleteWarning(FailureMessageAccessor failure) => _messages.Remove(failure);
    }
}
