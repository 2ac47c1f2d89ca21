using System;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Utilities
{
    public class InterFerenceCheck_Bem : InterFerenceCheck_BidBrowserElementManager
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InterFerenceCheck_Bem"/> class.
        /// </summary>
        /// <param name="formBidBrowser">The form bid browser.</param>
        /// <param name="elementObjectColumnName">Name of the element object column.</param>
        /// <param name="uiApp">The UI application.</param>
        /// <param name="panel">The panel.</param>
        /// <param name="transactionName">Name of the transaction.</param>
        /// <param name="enqueTasksModeless">The enque tasks modeless.</param>
        public InterFerenceCheck_Bem(BidBrowserModify2 formBidBrowser, string elementObjectColumnName, UIApplication uiApp, Panel panel, string transactionName, Action<Action> enqueTasksModeless) : base
            (
                formBidBrowser,
                elementObjectColumnName,
                uiApp,
                panel,
                transactionName,
                enqueTasksModeless
            )
        {            
        }
        #endregion

        #region Methods

        /// <summary>
        /// Handles the BidBrowser.TreeAfterSelect event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        public override void _bidBrowser_TreeAfterSelect(object sender, EventArgs e)
        {
            // This runs on every tree selection change, so any failure is swallowed to keep the
            // browser responsive.
            try
            {
                // With the dynamic section box on, the box is fitted to the levels of the elements
                // now selected in the grid.
                if (_dynamicSectionBoxStatus)
                {
                    _dynamicSectionBox.BoxLevelsWithSelectedElements(_bidBrowser.dataGridView, _objectColumnName, _document);
                }
                else
                {
                    // When it is off, the box is reset only if one was created, and the view is
                    // refreshed so the reset shows at once.
                    if (_dynamicSectionBox != null)
                    {
                        _dynamicSectionBox.ResetSectionBox();
                        _uidoc.RefreshActiveView();
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
        #endregion
    }
}
