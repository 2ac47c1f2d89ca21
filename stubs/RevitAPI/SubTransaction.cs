// Stand-in for the Revit host (RevitAPI): SubTransaction, a step inside an open transaction that can be
// committed or rolled back on its own; it tracks its status, and a roll back restores the elements
// the document held at its start.
using System;

namespace Autodesk.Revit.DB
{
    public class SubTransaction : IDisposable
    {
        public SubTransaction(Document document) { Document = document; }

        public Document Document { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        private System.Collections.Generic.List<Element> _elementsAtStart;

        public TransactionStatus Start() { _elementsAtStart = new System.Collections.Generic.List<Element>(Document.Elements); return Status = TransactionStatus.Started; }
        public TransactionStatus Commit() => Status = TransactionStatus.Committed;
        public TransactionStatus RollBack() { if (_elementsAtStart != null) Document.RestoreElements(_elementsAtStart); return Status = TransactionStatus.RolledBack; }
        public TransactionStatus GetStatus() => Status;
        public bool HasStarted() => Status == TransactionStatus.Started;
        public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;
        public void Dispose() { if (HasStarted()) RollBack(); }
    }
}
