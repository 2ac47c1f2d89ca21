/*
 * Wraps Revit SubTransaction start, commit and rollback so that their exceptions do not reach the
 * caller. Start returns null when creating or starting the sub-transaction throws, and Commit
 * accepts that null. Commit only commits a sub-transaction still in the Started state, and rolls
 * it back if committing throws.
 */
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.Extentions.Utilities
{
    public class SubTransactionUtilities
    {
        /// <summary>
        /// Откат подтранзакции
        /// </summary>
        /// <param name="subTransaction">Подтранзакция</param>
        public static void RollBack(SubTransaction subTransaction)
        {
            try
            {
                // Exceptions from RollBack are ignored, including those from a null argument or a
                // sub-transaction that has already finished.
                subTransaction.RollBack();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Подтверждение транзакции
        /// </summary>
        /// <param name="subTransaction">Подтранзакция</param>
        public static void Commit(SubTransaction subTransaction)
        {
            try
            {
                if (subTransaction != null)
                {
                    // A sub-transaction that was already committed or rolled back is left alone
                    // rather than raising an error.
                    if (subTransaction.GetStatus() == TransactionStatus.Started)
                    {
                        subTransaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                RollBack(subTransaction);
            }
        }

        /// <summary>
        /// Запуск подтранзакции
        /// </summary>
        /// <param name="document">Документ, в котором будет выполняться подтранзакция</param>
        /// <returns></returns>
        public static SubTransaction Start(Document document)
        {
            try
            {
                SubTransaction subTransaction = new SubTransaction(document);
                subTransaction.Start();
                return subTransaction;
            }
            catch (Exception ex)
            {
            }

            return null;
        }
    }
}
