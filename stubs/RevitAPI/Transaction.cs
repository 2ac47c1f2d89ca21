// Stand-in for the Revit host (RevitAPI): Transaction tracks its status; a model changes only inside one. TransactionGroup groups them.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Transactions and groups here track only their status and a per-document count of open
    /// transactions. Revit throws when a second transaction starts on a document, or when Commit or
    /// RollBack runs on one that was never started; these just proceed.
    /// </summary>
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public partial class Transaction : IDisposable
    {
        private static readonly Dictionary<Document, int> _open = new Dictionary<Document, int>();
        private readonly Document _document;

        public Transaction(Document document) : this(document, string.Empty) { }
        public Transaction(Document document, string name) { _document = document; Name = name; }

        public string Name { get; set; }
        public void SetName(string name) => Name = name;
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        internal static bool IsOpen(Document document) => _open.TryGetValue(document, out var n) && n > 0;

        public TransactionStatus Start() { return Start(Name); }
        public TransactionStatus Start(string name)
        {
            Name = name;
            _elementsAtStart = new List<Element>(_document.Elements);
            _open[_document] = (_open.TryGetValue(_document, out var n) ? n : 0) + 1;
            return Status = TransactionStatus.Started;
        }

        private List<Element> _elementsAtStart;
        public TransactionStatus Commit() { if (ProcessPostedFailures()) return RollBack(); Close(); return Status = TransactionStatus.Committed; }
        /// <summary>
        /// RollBack only lowers the open count and sets the status, leaving the document's elements
        /// as they are, whereas Revit undoes the transaction's changes.
        /// </summary>
        public TransactionStatus RollBack() { Close(); return Status = TransactionStatus.RolledBack; }
        public bool HasStarted() => Status == TransactionStatus.Started;
        public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;
        public TransactionStatus GetStatus() => Status;
        private FailureHandlingOptions _failureHandlingOptions = new FailureHandlingOptions();
        public FailureHandlingOptions GetFailureHandlingOptions() => _failureHandlingOptions;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _failureHandlingOptions = options;

        private void Close()
        {
            if (Status == TransactionStatus.Started) _open[_document]--;
        }

        public void Dispose() { if (Status == TransactionStatus.Started) RollBack(); }
    }

    /// <summary>Groups transactions; a roll back restores the elements the document held at its start.</summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private List<Element> _elementsAtStart;

        public TransactionGroup(Document document) : this(document, string.Empty) { }
        public TransactionGroup(Document document, string name) { _document = document; Name = name; }

        public string Name { get; set; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start() => Start(Name);
        public TransactionStatus Start(string name) { Name = name; _elementsAtStart = new List<Element>(_document.Elements); return Status = TransactionStatus.Started; }
        public TransactionStatus Commit() => Status = TransactionStatus.Committed;
        public TransactionStatus Assimilate() => Status = TransactionStatus.Committed;
        public TransactionStatus RollBack() { if (_elementsAtStart != null) _document.RestoreElements(_elementsAtStart); return Status = TransactionStatus.RolledBack; }
        public bool HasStarted() => Status == TransactionStatus.Started;
        public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;

        public void Dispose() { if (Status == TransactionStatus.Started) RollBack(); }
    }
}
