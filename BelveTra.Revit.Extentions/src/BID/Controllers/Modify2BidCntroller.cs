/*
 * Adds two entries to the element browser's grid context menu, one to define connections and one
 * to draw area boundaries, and shows each only when the whole selection fits it. InitController
 * takes the application, document and context menu from the browser, hooks the menu's Opening
 * event, runs the base setup and then inserts the items. On each opening, the categories of the
 * selected elements decide which items are visible. The click handlers act on the same selection
 * and close the browser form when their work completes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using Ac.Mui;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Common.Controls.DefineConnections;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;

namespace BelveTra.Revit.Extentions.BID.Controllers
{
    public class Modify2BidCntroller : Modify2CommonCommandsCntroller, IModifyElementsController2
    {
        /// <summary>
        /// Both are copied from the browser in InitController and stay unset until it runs.
        /// </summary>
        private Autodesk.Revit.UI.UIApplication _uiApp;
        private Autodesk.Revit.DB.Document _document;

        /// <summary>
        /// Created in InitalizeMenu; Grid_Opening sets their Visible flags, so the menu must not
        /// open before InitController has run.
        /// </summary>
        protected ToolStripMenuItem menuItemDefineConnections;
        protected ToolStripMenuItem menuItemDrawAreaBoundaries;
        void IModifyElementsController2.InitController(ref ElementBrowserModify2 elementBrowser)
        {
            this._elementBrowser = elementBrowser;
            this._uiApp = this._elementBrowser.uiApp;
            this._document = this._elementBrowser.uiApp.ActiveUIDocument.Document;
            this.GridContextMenu = elementBrowser.bidBrowser.GridContextMenu;
            this.GridContextMenu.Opening += Grid_Opening;
            // Set before the base call, so the value is already false while base.InitController
            // runs.
            this.createClassificationMenu = false;
            base.InitController(ref elementBrowser);
            // Runs after the base setup and looks up an existing item by name, so that item must
            // already be in GridContextMenu for the new entries to be inserted.
            this.InitalizeMenu();
        }

        private void Grid_Opening(object sender, EventArgs e)
        {
            int framingCategoryId = (int)BuiltInCategory.OST_StructuralFraming;
            int linesCategoryId = (int)BuiltInCategory.OST_Lines;
            // Both flags start true and are cleared by any selected element that does not fit;
            // with an empty selection both items stay visible.
            bool enablesMechanicalConnections = true;
            bool enableAreaBoundaries = true;
            menuItemDefineConnections.Visible = false;

            List<Element> selElems = this._elementBrowser.GetSelectedElements();
            foreach (Element elem in selElems)
            {
                // A null element, or one without a category, disqualifies both actions.
                if (elem == null || elem.Category == null)
                {
                    enablesMechanicalConnections = false;
                    enableAreaBoundaries = false;
                }
                else
                {
                    // Define connections is offered only when every selected element is in the
                    // structural framing category.
                    if (elem.Category.Id.IntegerValue == framingCategoryId)
                    {

                    }
                    else
                    {
                        enablesMechanicalConnections = false;
                    }

                    // Area boundaries require every element to be in the lines category, so a
                    // mixed selection hides both items.
                    if (elem.Category.Id.IntegerValue == linesCategoryId)
                    {

                    }
                    else
                    {
                        enableAreaBoundaries = false;
                    }
                }
            }
            menuItemDefineConnections.Visible = enablesMechanicalConnections;
            menuItemDrawAreaBoundaries.Visible = enableAreaBoundaries;
        }

        private void InitalizeMenu()
        {
            this.menuItemDefineConnections = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDefineConnections.Name = "menuItemDefineConnections";
            this.menuItemDefineConnections.Size = new System.Drawing.Size(203, 22);
            this.menuItemDefineConnections.Text = Localization.GetString("DefineConnectionsForm");
            this.menuItemDefineConnections.Click += new System.EventHandler(DefineConnections_Click);

            this.menuItemDrawAreaBoundaries = new System.Windows.Forms.ToolStripMenuItem();
            menuItemDrawAreaBoundaries.Name = "menuItemDrawAreaBoundaries";
            menuItemDrawAreaBoundaries.Size = new System.Drawing.Size(203, 22);
            menuItemDrawAreaBoundaries.Text = Localization.GetString("menuItemDrawAreaBoundaries");
            menuItemDrawAreaBoundaries.Click += new System.EventHandler(DrawAreaBoundaries_Click);

            // Both items are inserted at the same index, so the second insert pushes the first one
            // down: the order becomes define connections, draw area boundaries, then the named
            // item. If no item has that name, neither entry is added to the menu.
            for (int i = 0; i < GridContextMenu.Items.Count; i++) 
            {
                if(GridContextMenu.Items[i].Name == "menuItemSetFramingLocationMark")
                {
                    GridContextMenu.Items.Insert(i, menuItemDrawAreaBoundaries);
                    GridContextMenu.Items.Insert(i, menuItemDefineConnections);
                    break; 
                }
            }
        }

        private void DrawAreaBoundaries_Click(object sender, EventArgs e)
        {
            // A SubTransaction needs a transaction already started on the document; here it groups
            // the boundary drawing so it can be committed or rolled back as one unit.
            SubTransaction subTrans = new SubTransaction(_document);
            subTrans.Start();
            try
            {
                AreaManager areaManager = new AreaManager(this._document);
                List<Element> selectedElements = this._elementBrowser.GetSelectedElements();
                Autodesk.Revit.UI.Result result = areaManager.DrawAreaBoundaryCurves(selectedElements);
                // Only a Succeeded result commits and closes the browser form with OK; any other
                // result, or any exception, falls through to the rollback below.
                if (result == Autodesk.Revit.UI.Result.Succeeded)
                {
                    subTrans.Commit();
                    MODIFY2_TEST browserForm = _elementBrowser.FindForm() as MODIFY2_TEST;
                    if (browserForm != null)
                    {
                        browserForm.DialogResult = DialogResult.OK;
                        browserForm.Close();
                    }
                    return;
                }
            }
            catch (Exception)
            {
            }
            subTrans.RollBack();
        }

        private void DefineConnections_Click(object sender, EventArgs e)
        {
            DefineConnectionsForm frm = new DefineConnectionsForm(Localization.GetString("DefineConnectionsForm"));
            frm.ShowDialog();
            // Cancelling the dialog leaves the model and the browser untouched.
            if(frm.DialogResult == DialogResult.OK)
            {
                SetLoad setLoad = new SetLoad(_uiApp);
                HashSet<ElementInfoCS> elementInfoCSs = this._elementBrowser.GetSelectedElementInfoCSs();
                // The combo box's selected value is passed as a string together with the checkbox
                // state, and the loads are applied to the selected element infos.
                setLoad.SetLoads(elementInfoCSs, frm.cbAccordingTo.SelectedValue.ToString(), frm.checkBoxGoodCooperation.Checked);

                MODIFY2_TEST browserForm = this._elementBrowser.FindForm() as MODIFY2_TEST;
                if (browserForm != null)
                {
                    // The view is regenerated and the exit code set before closing, so the form's
                    // owner receives refreshPropertyBoxes; if the browser form is not found, none
                    // of this happens.
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(this._uiApp.ActiveUIDocument);
                    browserForm.ExitCode = BelveTra.Global.FormExitCodes.refreshPropertyBoxes;
                    browserForm.Close();
                }
            }
        }
    }
}
