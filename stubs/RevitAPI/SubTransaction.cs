// Stand-in for the Revit host (RevitAPI): SubTransaction, a step inside an open transaction that can be
// committed or rolled back on its own; it tracks its status.
using System;

namespace Autodesk.Revit.DB
{
    public class SubTransaction : IDisposable
    {
        public SubTransaction(Document document) { Document = document; }

        public Document Document { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start() => Status = TransactionStatus.Started;
        public TransactionStatus Commit() => Status = TransactionStatus.Committed;
        public TransactionStatus RollBack() => Status = TransactionStatus.RolledBack;
        public TransactionStatus GetStatus() => Status;
        public bool HasStarted() => Status == TransactionStatus.Started;
        public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;
        public void Dispose() { if (HasStarted()) RollBack(); }
    }
}
