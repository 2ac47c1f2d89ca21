using System;
using Panel = System.Windows.Forms.Panel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Element manager of a modeless browser: what changes the model (the dynamic section box)
    /// runs through the modeless task executor, in a transaction of the given name.
    /// </summary>
    public class InterFerenceCheck_BidBrowserElementManager : BidBrowserElementManagerModify2
    {
        protected string _transactionName;
        protected Action<Action> _enqueTasksModeless;

        public InterFerenceCheck_BidBrowserElementManager(BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp, Panel panel, string transactionName, Action<Action> enqueTasksModeless)
            : base(formBidBrowser, elementObjectColumnName, uiApp, panel)
        {
            _transactionName = transactionName;
            _enqueTasksModeless = enqueTasksModeless;
            _modellesForm = true;
        }

        public override void CreateDynamicSectionBox()
        {
            if (_enqueTasksModeless == null)
            {
                base.CreateDynamicSectionBox();
                return;
            }
            _enqueTasksModeless(() =>
            {
                using (Transaction transaction = new Transaction(_document, _transactionName))
                {
                    transaction.Start();
                    base.CreateDynamicSectionBox();
                    transaction.Commit();
                }
            });
        }
    }
}
