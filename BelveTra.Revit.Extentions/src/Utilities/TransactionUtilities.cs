using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// Wraps Revit transactions like SubTransactionUtilities: failures never throw to the caller,
    /// and a failed start yields null.
    /// </summary>
    public static class TransactionUtilities
    {
        /// <summary>
        /// Starts a named transaction; init may set its failure handling options before the start.
        /// </summary>
        public static Transaction Start(Document document, string name, Action<Transaction> init = null)
        {
            try
            {
                Transaction transaction = new Transaction(document, name);
                init?.Invoke(transaction);
                transaction.Start();
                return transaction;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public static void Commit(Transaction transaction)
        {
            try
            {
                if (GetStatus(transaction) == TransactionStatus.Started)
                    transaction.Commit();
            }
            catch (Exception ex)
            {
                RollBack(transaction);
            }
        }

        public static void RollBack(Transaction transaction)
        {
            try
            {
                if (GetStatus(transaction) == TransactionStatus.Started)
                    transaction.RollBack();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Commits the work so far and starts the same transaction again for what follows.
        /// </summary>
        public static void CommitAndStartAgain(this Transaction transaction)
        {
            Commit(transaction);
            try
            {
                transaction.Start();
            }
            catch (Exception ex)
            {
            }
        }

        public static TransactionStatus GetStatus(Transaction transaction)
        {
            return transaction?.GetStatus() ?? TransactionStatus.Uninitialized;
        }
    }
}
