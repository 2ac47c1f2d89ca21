using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.InsertElements
{
    /// <summary>
    /// The transaction the tools share while they insert and update elements; null when none is
    /// set. Tools that open their own transaction check first whether this one is running.
    /// </summary>
    public static class GlobalTransaction
    {
        public static Transaction Transaction { get; set; }

        /// <summary>Starts the shared transaction when it is set and not running.</summary>
        public static void StartTransaction()
        {
            if (Transaction != null && Transaction.GetStatus() != TransactionStatus.Started)
            {
                Transaction.Start();
            }
        }

        /// <summary>Commits the shared transaction when it is running.</summary>
        public static void CommitTransaction()
        {
            if (Transaction != null && Transaction.GetStatus() == TransactionStatus.Started)
            {
                Transaction.Commit();
            }
        }

        /// <summary>Commits the pending work and leaves the shared transaction closed.</summary>
        public static void CommitOnlyTransaction() => CommitTransaction();

        /// <summary>Commits the pending work and starts the shared transaction again for the work that follows.</summary>
        public static void CommitTransactionWallPlus()
        {
            CommitTransaction();
            StartTransaction();
        }
    }
}
