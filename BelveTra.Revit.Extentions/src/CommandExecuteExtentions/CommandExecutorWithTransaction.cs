using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.CommandExecuteExtentions
{
    /// <summary>
    /// Executor with transaction. 
    /// </summary>
    public class CommandExecutorWithTransaction
    {
        private UIDocument _uiDoc;
        private Func<UIDocument, Result> _callback;

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="callback"></param>
        public CommandExecutorWithTransaction(Func<UIDocument, Result> callback)
        {
            _callback = callback;
        }

        #endregion

        /// <summary>
        /// Execute with transaction.
        /// </summary>
        /// <param name="uiDoc"></param>
        public void Execute(UIDocument uiDoc)
        {
            // Any exception from starting the transaction, the callback or the commit is
            // passed on, so the caller learns that the command failed.
            try
            {
                Transaction transaction = TransactionUtilities.Start(uiDoc.Document, ConfigAppDomain.GetComponentDisplayName());
                // Starts as Cancelled so that a callback that throws leaves the transaction rolled
                // back.
                Result result = Result.Cancelled;
                try
                {
                    result = _callback(uiDoc);
                }
                finally
                {
                    try
                    {
                        // Only Succeeded commits; Failed and Cancelled both roll the changes back.
                        if (result == Result.Succeeded)
                        {
                            TransactionUtilities.Commit(transaction);
                        }
                        else
                        {
                            TransactionUtilities.RollBack(transaction);
                        }
                    }
                    catch { throw; }
                }
            }
            catch { throw; }
        }
    }
}
