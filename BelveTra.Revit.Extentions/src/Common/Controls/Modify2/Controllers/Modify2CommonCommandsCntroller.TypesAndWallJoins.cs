/*
 * Context-menu commands for a grid that lists Revit elements. They edit the selected cell values,
 * change a material reference, change or replace the family type (carrying the selected column
 * values over), toggle wall joins, and write flip, orientation or swing text into a chosen
 * parameter. Click handlers pass their work to TaskExecutor.ExecuteTaskModalOrModless. The task
 * methods then start a transaction, either directly when the browser's form is modeless or through
 * StartTransactionForModeless, and refresh the browser once something has changed. Every command
 * reads its targets from _elementBrowser. The check methods decide whether a change fits the whole
 * selection before any dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Ac.Gui;
using Ac.Mui;
using Ac.ProgressBar;

using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Controls.SwingDirection;
using BelveTra.Revit.Extentions.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    public partial class Modify2CommonCommandsCntroller : ElementInfoControlerModify2, IModifyElementsController2
    {
        #region controldataset Rows operations

        /// <summary>
        /// Asks once for a value through FormGetValue, seeded with the first selected cell, then
        /// applies it to every selected cell. A writable instance parameter with Double or Integer
        /// storage is written in the model, mirrored in the cell, and sets refreshNeeded. A type
        /// parameter, or a column with no parameter, only gets the grid cell updated when the cell
        /// is editable. refreshNeeded is only ever set to true here, so the caller's earlier value
        /// survives when nothing is written to the model.
        /// </summary>
        private void ChangeValue(DataGridView dataGridView, ref bool refreshNeeded)
        {
            // With no selected cells nothing happens. Cell 0 only seeds the dialog; the loop below
            // covers all selected cells.
            if (dataGridView.SelectedCells.Count > 0)
            {
                FormGetValue form = new FormGetValue(Ac.Mui.Localization.GetString("menuItemChangeValue"), dataGridView.SelectedCells[0]);
                form.ShowDialog();

                if (form.DialogResult == DialogResult.OK)
                {
                    string column2Sort = "";
                    List<Tuple<DataRow, string>> rows = new List<Tuple<DataRow, string>>();
                    // Captures the sort column and the current rows through the out parameters, so
                    // that IfColumnSortedAfterChange can restore the grid ordering after the
                    // values change.
                    if (BidBrowserModify2.IfColumnSortedBeforeChange(dataGridView, out column2Sort, out rows))
                    { }

                    foreach (DataGridViewCell dataGridViewCell in dataGridView.SelectedCells)
                    {
                        // The hidden AGAElementHid column carries the row's ElementInfoCS, which
                        // links the row back to its Revit element.
                        ElementInfoCS elementInfo = dataGridViewCell.OwningRow.Cells["AGAElementHid"].Value as ElementInfoCS;
                        bool isInstanceParameter = false;

                        // isInstanceParameter is reset for each cell and reports whether the
                        // column name matched an instance parameter or a type parameter.
                        Parameter parameter = ParameterUtilsAc.GetParameter_InstanceOrType(elementInfo.Element, dataGridViewCell.OwningColumn.Name, ref isInstanceParameter);
                        if (parameter != null && isInstanceParameter)
                        {
                            // Instance parameters that are read-only, or that store strings or
                            // ElementIds, are skipped entirely, so their cells keep the old value.
                            if (!parameter.IsReadOnly && (parameter.StorageType == StorageType.Double || parameter.StorageType == StorageType.Integer))
                            {
                                ParameterUtilsAc.SetParameterValueString(parameter, form.ReturnValue);
                                dataGridViewCell.Value = form.ReturnValue;
                                refreshNeeded = true;
                            }
                        }
                        else
                        {
                            // Reached for type parameters and for columns that resolve to no
                            // parameter. Only the displayed cell changes here; nothing is written
                            // to the model.
                            if (!dataGridViewCell.ReadOnly && !isInstanceParameter)
                            {
                                dataGridViewCell.Value = form.ReturnValue;
                            }
                        }
                    }

                    BidBrowserModify2.IfColumnSortedAfterChange(dataGridView, column2Sort, rows);

                    _elementBrowser.bidBrowser.buttonExport2Excel.Focus();
                }
            }
        }

        #endregion

        #region change menu commands

        /// <summary>
        /// Returns true only when every selected element has the named parameter and none of them
        /// stores an ElementId. The first missing or ElementId parameter returns false at once. An
        /// empty list returns true.
        /// </summary>
        private bool Check4ChangeParametersVisible(List<Element> selectedElements, string parameterNames)
        {
            foreach (Element oElement in selectedElements)
            {
                Parameter p = ParameterUtilsAc.GetParameter(oElement, parameterNames);
                if (p != null)
                {
                    if (p.StorageType == StorageType.ElementId)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same test as Check4ChangeParametersVisible, applied to each element's type instead. An
        /// element without a type fails the whole check. An empty list returns true.
        /// </summary>
        private bool Check4ChangeTypeParametersVisible(List<Element> selectedElements, string parameterNames)
        {
            foreach (Element oElement in selectedElements)
            {
                Element oEType = ElementInfoUtils.GetObjectTypeAsElement(oElement);
                if (oEType != null)
                {
                    Parameter p = ParameterUtilsAc.GetParameter(oEType, parameterNames);
                    if (p != null)
                    {
                        if (p.StorageType == StorageType.ElementId)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only when the first selected grid column resolves on the element to a writable
        /// ElementId parameter whose data type is a material reference. A null element, a missing
        /// parameter, or any exception (including having no selected column) gives false.
        /// </summary>
        private bool Check4Material(Element oElement)
        {
            try
            {
                if (oElement != null)
                {
                    bool isInstanceParameter = false;
                    Parameter p = ParameterUtilsAc.GetParameter_InstanceOrType(oElement, _elementBrowser.GetSelectedColumns()[0].Name, ref isInstanceParameter);
                    if (p != null)
                    {
                        if (!p.IsReadOnly)
                        {
                            if (p.StorageType == StorageType.ElementId)
                            {
                                if (p.Definition.GetDataType() == SpecTypeId.Reference.Material)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Uses one sample element to decide whether the column is a material reference and to
        /// build the choice list. It shows a single-select dialog and, on OK, writes the chosen id
        /// to the same-named parameter of every element in elementsToChange. It returns the chosen
        /// material's name, or an empty string when the check fails, the dialog is cancelled or the
        /// id does not resolve. No transaction is started here, so the caller must have one open
        /// for p.Set.
        /// </summary>
        private string ChangeMaterial(Element element, DataGridViewColumn dataGridViewColumn, List<Element> elementsToChange)
        {
            string materialChanedTo = string.Empty;

            bool isInstanceParameter = false;
            Parameter p = ParameterUtilsAc.GetParameter_InstanceOrType(element, dataGridViewColumn.Name, ref isInstanceParameter);
            if (p != null && !p.IsReadOnly && p.StorageType == StorageType.ElementId)
            {
                Element elMaterial = CollectorUtils.GetElement(element.Document, p.AsElementId());
                // Accepts either a current value that points at an element in the Materials
                // category, or a material-reference parameter found on the element through its
                // definition, which covers a parameter that has no material assigned yet.
                if ((elMaterial != null && elMaterial.Category != null && elMaterial.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Material) ||
                    (p.Definition.GetDataType() == SpecTypeId.Reference.Material && ParameterUtilsAc.GetParameter(element, p.Definition) != null))
                {
                    // The list is drawn from the current material's category, or from the
                    // Materials category when there is no current material.
                    DataTable dt = PrepareDataTAbleForChangeMaterial(element, elMaterial);
                    FormShowData form = new FormShowData(dt.DefaultView, "Change Material",
                    DataGridViewSelectionMode.FullRowSelect, new bool[] { true, false }, new int[] { 300 },
                    new string[] { "Material", "" }, 0);
                    form.Width = 300;
                    form.EnableDoubleClick();
                    form.dataGrid.MultiSelect = false;

                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        DataGridViewSelectedRowCollection rows = form.dataGrid.SelectedRows;
                        ElementId selectedId = null;
                        foreach (System.Windows.Forms.DataGridViewRow row in rows)
                        {
                            // The CategoryId column holds the material's ElementId. MultiSelect is
                            // off, so only the first selected row is read.
                            selectedId = (ElementId)row.Cells["CategoryId"].Value;
                            break;
                        }

                        if (selectedId != null)
                        {
                            Element elTypeChangedTo = CollectorUtils.GetElement(element.Document, selectedId);
                            if (elTypeChangedTo != null)
                            {
                                foreach (Element el in elementsToChange)
                                {
                                    try
                                    {
                                        // Each target element resolves its own parameter by column
                                        // name. A type parameter here changes the type, and so
                                        // affects every instance of that type.
                                        isInstanceParameter = false;
                                        p = ParameterUtilsAc.GetParameter_InstanceOrType(el, dataGridViewColumn.Name, ref isInstanceParameter);
                                        if (p != null)
                                        {
                                            // Each Set is wrapped in its own try, so one element
                                            // that fails does not stop the remaining elements.
                                            p.Set(selectedId);
                                        }
                                    }
                                    catch
                                    { }
                                }
                                // The name is returned once the chosen material resolves, whether
                                // or not each individual Set succeeded.
                                materialChanedTo = elTypeChangedTo.Name;
                            }
                        }
                    }
                }
            }
            return materialChanedTo;
        }

        /// <summary>
        /// Builds a two-column table of material names and ids from the non-type elements of the
        /// relevant category. The table is sorted by name through its DefaultView, which is what
        /// FormShowData displays; the underlying row order is unchanged.
        /// </summary>
        private static DataTable PrepareDataTAbleForChangeMaterial(Element element, Element elMaterial)
        {
            FilteredElementCollector fec = new FilteredElementCollector(element.Document);
            List<Element> ltMaterials = new List<Element>();
            if (elMaterial != null && elMaterial.Category != null)
            {
                ltMaterials = fec.OfCategoryId(elMaterial.Category.Id).WhereElementIsNotElementType().ToElements() as List<Element>;
            }
            else
            {
                ltMaterials = fec.OfCategory(BuiltInCategory.OST_Material).WhereElementIsNotElementType().ToElements() as List<Element>;
            }

            DataTable dt = new DataTable();
            dt.Columns.Add("CategoryName", typeof(string));
            dt.Columns.Add("CategoryId", typeof(ElementId));

            foreach (Element elt in ltMaterials)
            {
                // The columns are named CategoryName and CategoryId but hold each material's name
                // and id. ChangeMaterial reads the id back from CategoryId.
                dt.Rows.Add(new object[] { elt.Name, elt.Id });
            }

            dt.DefaultView.Sort = "CategoryName";

            return dt;
        }

        /// <summary>
        /// Check family in all selected
        /// </summary>
        public bool CheckIfChangeTypeIsAvailable(List<Element> selectedElements, out Family fam)
        {
            // True only when every element is a FamilyInstance that accepts a type assignment and
            // all of them share one family. That family, identified by Id, is returned in fam. For
            // an empty list the loop is skipped and true is returned with fam still null.
            fam = null;

            foreach (Element oElement in selectedElements)
            {
                if (oElement is FamilyInstance)
                {
                    FamilyInstance fi = oElement as FamilyInstance;
                    if (!fi.CanHaveTypeAssigned())
                    {
                        return false;
                    }

                    if (fam == null)
                    {
                        fam = fi.Symbol.Family;
                    }
                    else
                    {
                        // For example, a door from family A followed by a door from family B
                        // returns false here, even though both can have a type assigned.
                        if (fam.Id != fi.Symbol.Family.Id)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check family in all selected
        /// </summary>
        public bool CheckIfChangeTypeIsAvailable(List<Element> selectedElements)
        {
            // Same per-element test without the shared-family rule. ReplaceFamilyType uses it,
            // because its target type comes from CategoryBrowserForm rather than from a single
            // family.
            foreach (Element oElement in selectedElements)
            {
                if (oElement is FamilyInstance)
                {
                    FamilyInstance fi = oElement as FamilyInstance;
                    if (!fi.CanHaveTypeAssigned())
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists every type of the selection's common family, lets the user pick one, and changes
        /// each selected instance that does not already use it. The grid gets a full
        /// RefreshDataHEAVY only when at least one instance changed.
        /// </summary>
        private void ChangeFamilyTypeEPP()
        {
            List<Element> selectedElements = _elementBrowser.GetSelectedElements();

            Family fam = null;
            if (!CheckIfChangeTypeIsAvailable(selectedElements, out fam))
            {
                return;
            }

            DataTable dt = new DataTable();
            dt.Columns.Add("FamilySymbolName", typeof(string));
            dt.Columns.Add("FamilySymbolId", typeof(ElementId));

            // Each family type becomes one row of name and id. The dialog shows them sorted by
            // name.
            foreach (FamilySymbol fs in fam.Symbols())
            {
                dt.Rows.Add(new object[] { fs.Name, fs.Id });
            }
            dt.DefaultView.Sort = "FamilySymbolName";

            FormShowData form = new FormShowData(dt.DefaultView, "Change Family Type",
            DataGridViewSelectionMode.FullRowSelect, new bool[] { true, false }, new int[] { 300 },
            new string[] { "Family Type", "" }, 0);
            form.EnableDoubleClick();
            form.dataGrid.MultiSelect = false;

            if (form.ShowDialog() == DialogResult.OK)
            {
                DataGridViewSelectedRowCollection rows = form.dataGrid.SelectedRows;
                ElementId selectedId = null;
                foreach (System.Windows.Forms.DataGridViewRow row in rows)
                {
                    // MultiSelect is off, so only the first selected row is read, from its
                    // FamilySymbolId cell.
                    selectedId = (ElementId)row.Cells["FamilySymbolId"].Value;
                    break;
                }

                bool refreshNeeded = false;
                if (selectedId != null)
                {
                    Transaction transaction = null;
                    System.Windows.Forms.Form f = this._elementBrowser.FindForm();
                    // A transaction named after the form's caption is started only when the
                    // browser's form is modeless. In the modal case ChangeTypeId runs without a
                    // transaction started here.
                    if (!f.Modal)
                    { transaction = TransactionUtilities.Start(_document, f.Text); }

                    try
                    {
                        foreach (Element oElement in selectedElements)
                        {
                            FamilyInstance fi = oElement as FamilyInstance;
                            if (fi != null)
                            {
                                // Instances that already use the chosen type are skipped, so
                                // refreshNeeded reflects real changes only.
                                if (fi.Symbol.Id != selectedId)
                                {
                                    oElement.ChangeTypeId(selectedId);
                                    refreshNeeded = true;
                                }
                            }
                        }

                        if (transaction != null)
                        {
                            TransactionUtilities.Commit(transaction);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception rolls back everything changed so far. refreshNeeded may
                        // already be true, for example after the first instance changed, so the
                        // grid still refreshes after a rollback.
                        if (transaction != null)
                        {
                            TransactionUtilities.RollBack(transaction);
                        }
                    }
                }

                if (refreshNeeded)
                {
                    this._elementBrowser.RefreshDataHEAVY(false, false);
                }
            }
        }

        #region modifier commands

        private void menuItemReplaceType_Click(object sender, EventArgs e)
        {
            // The click handler only schedules the work; ReplaceFamilyType does the change inside
            // the task.
            TaskExecutor.ExecuteTaskModalOrModless(() => this.menuItemReplaceType_ClickTask(sender, e), "");
        }

        private void menuItemReplaceType_ClickTask(object sender, EventArgs e)
        {
            ReplaceFamilyType();
        }

        private void menuItemChangeType_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => this.menuItemChangeType_ClickTask(sender, e), "");
        }

        private void menuItemChangeType_ClickTask(object sender, EventArgs e)
        {
            ChangeFamilyTypeEPP();
        }

        /// <summary>
        /// Takes a snapshot, by name, of each selected-column parameter that
        /// IsValidParameterForCopying accepts. Names that are not found or not accepted are
        /// skipped, so the result can be shorter than neededParameters.
        /// </summary>
        private List<ParameterInformation> SaveParameters(FamilyInstance fi, List<string> neededParameters)
        {
            List<ParameterInformation> parameters = new List<ParameterInformation>();
            Parameter parameter = null;
            ParameterInformation parameterInformation = null;
            foreach (string nameParameter in neededParameters)
            {
                parameter = ParameterUtilsAc.GetParameter(fi, nameParameter);
                if (ParameterInformation.IsValidParameterForCopying(parameter))
                {
                    parameterInformation = new ParameterInformation(parameter);
                    parameters.Add(parameterInformation);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Writes each saved value back to the instance by name. Every restore has its own try, so
        /// a parameter that no longer exists or cannot be set does not stop the rest.
        /// </summary>
        public void RestoreParameters(FamilyInstance fi, List<ParameterInformation> parameters)
        {
            foreach (ParameterInformation parameterInformation in parameters)
            {
                try
                {
                    parameterInformation.RestoreParameterByName(fi);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Replaces the type of the selected family instances with one picked in
        /// CategoryBrowserForm. Values of the selected grid columns are carried across each type
        /// change. Commit happens only if something changed. Every other exit, including early
        /// returns, cancel and exceptions, reaches the finally block, which rolls back a
        /// transaction that is still started.
        /// </summary>
        private void ReplaceFamilyType()
        {
            Transaction transaction = null;
            try
            {
                // A failure to find the form or to start the transaction is swallowed. transaction
                // then stays null and the changes proceed without one started here.
                try
                {
                    System.Windows.Forms.Form f = this._elementBrowser.FindForm();
                    if (!f.Modal)
                    { transaction = TransactionUtilities.Start(_document, f.Text); }
                }
                catch
                {
                }

                List<Element> oSelectedElements = _elementBrowser.GetSelectedElements();
                // The visible column names decide which parameter values are carried across the
                // type change.
                List<string> neededParameters = _elementBrowser.GetSelectedColumnsNames();

                // These returns happen after the transaction has started. The finally block rolls
                // it back because it is still in the Started state.
                if (oSelectedElements.Count == 0) return;

                if (!CheckIfChangeTypeIsAvailable(oSelectedElements)) return;

                CategoryBrowserForm fcb = new CategoryBrowserForm();
                fcb.ShowKeepOldDimensionsCheckBox(false);
                fcb.buttonEditFamilySetVisible(false);
                fcb.buttonCloseVisible(true);
                fcb.buttonOkVisible(true);
                // The browser is scoped to the first selected element's category and receives the
                // whole selection.
                fcb.InitializeForTypeChange(_uiApp, oSelectedElements[0].Category.Id, oSelectedElements);

                fcb.Text = Ac.Mui.Localization.GetString("menuItemReplaceElement");

                if (fcb.ShowDialog() == DialogResult.OK)
                {
                    if (fcb.SelectedElementId != null)
                    {
                        List<ParameterInformation> parameters = null;
                        bool refreshNeeded = false;
                        foreach (Element oElement in oSelectedElements)
                        {
                            // The progress bar is shown on the first pass of the loop and hidden
                            // once the loop ends.
                            if (!Progress.IsShown)
                            {
                                Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
                            }
                            // IsValidType drops elements the chosen type cannot apply to, and
                            // instances already of that type are skipped. The FamilyInstance casts
                            // hold because CheckIfChangeTypeIsAvailable has already passed.
                            if (oElement.IsValidType(fcb.SelectedElementId) &&
                                ((FamilyInstance)oElement).Symbol.Id != fcb.SelectedElementId)
                            {
                                // Values are read before ChangeTypeId and written back right after
                                // it, so the selected columns keep their instance values across
                                // the swap.
                                parameters = SaveParameters((FamilyInstance)oElement, neededParameters);

                                oElement.ChangeTypeId(fcb.SelectedElementId);
                                RestoreParameters((FamilyInstance)oElement, parameters);

                                refreshNeeded = true;
                            }
                        }

                        if (Progress.IsShown)
                        {
                            Progress.Hide();
                        }

                        // The transaction is committed only when at least one element changed.
                        // Otherwise it stays started and the finally block rolls it back.
                        if (refreshNeeded)
                        {
                            if (transaction != null)
                            {
                                TransactionUtilities.Commit(transaction);
                            }

                            this._elementBrowser.RefreshDataLIGHT("", null, true, false, false);

                            if (Progress.IsShown)
                            {
                                Progress.Hide();
                            }
                        }
                        else
                        {
                            if (Progress.IsShown)
                            {
                                Progress.Hide();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the command without a message. The finally block still rolls
                // back a started transaction, which discards partial type changes.
                return;
            }
            finally
            {
                if (transaction != null)
                {
                    // The status test keeps a transaction that was already committed from being
                    // rolled back.
                    if (TransactionUtilities.GetStatus(transaction) == TransactionStatus.Started)
                    { TransactionUtilities.RollBack(transaction); }
                }
            }
        }
        #endregion

        #region Walls allow join at end

        /// <summary>
        /// Filters the browser's selection down to walls and drops every other element. The
        /// returned list can be empty.
        /// </summary>
        public List<Wall> GetSelectwedWalls()
        {
            List<Element> elems = _elementBrowser.GetSelectedElements();

            List<Wall> walls = new List<Wall>();
            foreach (Element el in elems)
            {
                if (el is Wall)
                {
                    Wall wall = el as Wall;
                    if (wall != null)
                    {
                        walls.Add(wall);
                    }
                }
            }

            return walls;
        }

        public void menuItemAllowWallJoinsAtEnd_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemAllowWallJoinsAtEnd_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Allows joins at both wall ends, index 0 and index 1, for every selected wall. Selected
        /// elements that are not walls are ignored. No transaction is started in this method.
        /// </summary>
        public void menuItemAllowWallJoinsAtEnd_ClickTask(object sender, EventArgs e)
        {
            List<Element> elems = _elementBrowser.GetSelectedElements();

            foreach (Element el in elems)
            {
                if (el is Wall)
                {
                    WallUtils.AllowWallJoinAtEnd(el as Wall, 0);
                    WallUtils.AllowWallJoinAtEnd(el as Wall, 1);
                }
            }
        }

        public void menuItemDisallowWallJoinsAtEnd_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemDisallowWallJoinsAtEnd_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Mirror of the allow command: disallows joins at ends 0 and 1 of every selected wall and
        /// ignores other elements.
        /// </summary>
        public void menuItemDisallowWallJoinsAtEnd_ClickTask(object sender, EventArgs e)
        {
            List<Element> elems = _elementBrowser.GetSelectedElements();

            foreach (Element el in elems)
            {
                if (el is Wall)
                {
                    WallUtils.DisallowWallJoinAtEnd(el as Wall, 0);
                    WallUtils.DisallowWallJoinAtEnd(el as Wall, 1);
                }
            }
        }

        /// <summary>
        /// Builds the wall joins submenu and inserts it into the grid context menu at the given
        /// index: allow or disallow the joins at both ends, allow them only at intersections,
        /// disallow them to the selected walls with the gap of the user's configuration, and that
        /// configuration. cmGrid_Opening shows it only when every selected element is a wall.
        /// </summary>
        private void InitalizeWallJoinsMenuItem(int index)
        {
            menuItemAllowWallJoinsAtEnd = NewWallJoinsMenuItem("menuItemAllowWallJoinsAtEnd", menuItemAllowWallJoinsAtEnd_Click);
            menuItemDisallowWallJoinsAtEnd = NewWallJoinsMenuItem("menuItemDisallowWallJoinsAtEnd", menuItemDisallowWallJoinsAtEnd_Click);
            // Each click creates a new WallJoinsManager and reads the selected walls at that
            // moment, not when the menu is built.
            menuItemAllowWallJoinsAtEndOnlyIntersections = NewWallJoinsMenuItem("menuItemAllowWallJoinsAtEndOnlyIntersections",
                (s, e) => ExecuteWallJoinsTask(s, () => new BID.WallJoins.WallJoinsManager(_uiApp).AllowWallJoinsOnlyIntersections(GetSelectwedWalls())));
            menuItemDisallowWallJoinsToSelected = NewWallJoinsMenuItem("menuItemDisallowWallJoinsToSelected",
                (s, e) => ExecuteWallJoinsTask(s, () => new BID.WallJoins.WallJoinsManager(_uiApp).DisallowWallJoinsToSelectedFormConfig(GetSelectwedWalls(), _uiApp)));
            // The configuration item opens its form directly, without ExecuteWallJoinsTask, so no
            // transaction is started for it.
            menuItemWallJoinsConfiguration = NewWallJoinsMenuItem("menuItemWallJoinsConfiguration",
                (s, e) => BID.WallJoins.Configuration.WallJoinsConfiguration.ShowConfigurationForm(_uiApp));

            // The parent has no Click handler and only opens the submenu.
            menuItemWallJoins = NewWallJoinsMenuItem("menuItemWallJoins", null);
            menuItemWallJoins.DropDownItems.AddRange(new ToolStripItem[] { menuItemAllowWallJoinsAtEnd, menuItemDisallowWallJoinsAtEnd,
                menuItemAllowWallJoinsAtEndOnlyIntersections, menuItemDisallowWallJoinsToSelected, menuItemWallJoinsConfiguration });
            // Inserting at index shifts every existing item at or after that position down by one.
            GridContextMenu.Items.Insert(index, menuItemWallJoins);
        }

        /// <summary>
        /// The item's Name also serves as its localization key for the displayed text. A null
        /// handler leaves the item without a Click event, which is how the parent submenu item is
        /// built.
        /// </summary>
        private ToolStripMenuItem NewWallJoinsMenuItem(string name, EventHandler click)
        {
            var menuItem = new ToolStripMenuItem();
            menuItem.Name = name;
            menuItem.Size = new System.Drawing.Size(203, 22);
            menuItem.Text = Localization.GetString(name);
            if (click != null)
            {
                menuItem.Click += click;
            }
            return menuItem;
        }

        /// <summary>
        /// Runs a wall joins change inside the modeless transaction, named after the clicked item.
        /// </summary>
        private void ExecuteWallJoinsTask(object sender, Action task)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() =>
            {
                // The transaction is named after the clicked item's text, or gets a null name when
                // the sender is not a ToolStripItem.
                StartTransactionForModeless((sender as ToolStripItem)?.Text);
                try
                {
                    task();
                }
                finally
                {
                    // The finally block commits even when the task throws. The exception then
                    // continues out of the lambda to TaskExecutor.
                    CommitModelessTransaction(false);
                }
            }, "");
        }

        #endregion Walls allow join at end

        private void menuItemWriteHandFlipOrientation_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemWriteHandFlipOrientation_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Gathers the category, the target text parameter and the elements from the grid, then
        /// asks SwingDirection.Write to fill that parameter with one of two localized captions, for
        /// not flipped/mirrored or for flipped/mirrored. On success the parameter is added to the
        /// browser's columns and the grid refreshes. Every exception is swallowed, in both the
        /// inner and the outer scope.
        /// </summary>
        private void menuItemWriteHandFlipOrientation_ClickTask(object sender, EventArgs e)
        {
            try
            {
                string parameter = null;
                List<Element> elementsToChange = null;
                DataGridView dataGridView = _elementBrowser.bidBrowser.DataGridView;
                bool sortPresent = false;
                Category category = null;

                // A false result, for example when the grid offers no usable category or elements,
                // ends the command before any transaction starts.
                if (!CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out sortPresent, ref category, ref parameter,
                    ref elementsToChange, ref dataGridView, _uiApp.ActiveUIDocument.Document, StorageType.String))
                {
                    return;
                }

                try
                {
                    StartTransactionForModeless(Ac.Mui.Localization.GetString("menuItemWriteHandFlipOrientation"));

                    // When a sort is present, the target parameter is chosen again through
                    // InstaceTextParametersGetter, limited to text parameters of the category.
                    if (sortPresent)
                    {
                        Autodesk.Revit.DB.Document doc = _uiApp.ActiveUIDocument.Document;
                        parameter = InstaceTextParametersGetter.GetParameter(doc, category, "", SpecTypeId.String.Text,
                            "", 0, 0, false, false);
                    }

                    // This return is inside the try block, so CommitModelessTransaction in the
                    // finally block still runs.
                    if (String.IsNullOrWhiteSpace(parameter)) return;

                    // A single selected element widens the command to every element of its
                    // category in the browser. For example, one selected door row writes the text
                    // to all doors listed.
                    if (elementsToChange.Count == 1)
                    {
                        elementsToChange = _elementBrowser.GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                    }

                    bool isNeedToCloseOnCancel = false;

                    if (SwingDirection.SwingDirection.Write(_uiApp.ActiveUIDocument.Document, category, parameter,
                          ref elementsToChange, Ac.Mui.Localization.GetString("globalCaptionNotFlippedMirrored"),
                          Ac.Mui.Localization.GetString("globalCaptionFlippedMirrored"),
                          true, menuItemWriteHandFlipOrientation.Text, true, isNeedToCloseOnCancel))
                    {
                        _elementBrowser.AddToAllParametersIfNeeded(parameter, elementsToChange);
                        _elementBrowser.AddToSelectedParameters(parameter);
                        _elementBrowser.RefreshDataLIGHT(parameter, null, true, true, false);
                    }
                }
                catch
                { }
                finally
                {
                    CommitModelessTransaction(false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void menuItemCalculateOrientation_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCalculateOrientation_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Uses the same grid gathering as the hand/flip command, then stores each element's
        /// orientation in the chosen text parameter through
        /// OrientationServices.SaveElementOrientation. It adds the parameter as a browser column
        /// and refreshes. The transaction is committed in the finally block whether or not writing
        /// succeeded.
        /// </summary>
        private void menuItemCalculateOrientation_ClickTask(object sender, EventArgs e)
        {
            string parameter = null;
            List<Element> elementsToChange = null;
            DataGridView dataGridView = _elementBrowser.bidBrowser.DataGridView;
            bool sortPresent = false;
            Category category = null;

            // This call sits outside any try block, so an exception here reaches TaskExecutor
            // instead of being swallowed.
            if (!CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out sortPresent, ref category, ref parameter,
                ref elementsToChange, ref dataGridView, _uiApp.ActiveUIDocument.Document, StorageType.String))
            {
                return;
            }

            try
            {
                StartTransactionForModeless(Ac.Mui.Localization.GetString("menuItemCalculateOrientation"));

                if (sortPresent)
                {
                    Document doc = _uiApp.ActiveUIDocument.Document;

                    parameter = InstaceTextParametersGetter.GetParameter(doc, category, "", SpecTypeId.String.Text,
                        "", 0, 0, false, false);
                }

                if (String.IsNullOrWhiteSpace(parameter)) return;

                // As in the hand/flip command, a single element expands to all elements of its
                // category shown in the browser.
                if (elementsToChange.Count == 1)
                {
                    elementsToChange = _elementBrowser.GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                }

                foreach (Element el in elementsToChange)
                {
                    // Elements are written one at a time with no per-element catch. The first
                    // failure skips the remaining elements and the column refresh, and the outer
                    // catch absorbs it.
                    OrientationServices.SaveElementOrientation(el, parameter);
                }

                _elementBrowser.AddToAllParametersIfNeeded(parameter, elementsToChange);
                _elementBrowser.AddToSelectedParameters(parameter);
                _elementBrowser.RefreshDataLIGHT(parameter, null, true, true, false);
            }
            catch
            { }
            finally
            {
                CommitModelessTransaction(false);
            }
        }

        private void menuItemSetSwingDirection_Click(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemSetSwingDirection_ClickTask(sender, e), "");
        }

        /// <summary>
        /// Writes swing direction text into the chosen parameter through SwingDirection.Write, with
        /// no captions and no dialog title. Zero or one gathered element is replaced by a null list
        /// before the call.
        /// </summary>
        private void menuItemSetSwingDirection_ClickTask(object sender, EventArgs e)
        {
            string parameter = null;
            List<Element> elementsToChange = null;
            DataGridView dataGridView = _elementBrowser.bidBrowser.DataGridView;
            bool sortPresent = false;
            Category category = null;

            if (!CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out sortPresent, ref category, ref parameter,
                ref elementsToChange, ref dataGridView, _uiApp.ActiveUIDocument.Document, StorageType.String))
            {
                return;
            }

            try
            {
                StartTransactionForModeless(Ac.Mui.Localization.GetString("menuItemSetSwingDirection"));

                if (sortPresent)
                {
                    Autodesk.Revit.DB.Document doc = _uiApp.ActiveUIDocument.Document;

                    parameter = InstaceTextParametersGetter.GetParameter(doc, category, "", SpecTypeId.String.Text,
                        "", 0, 0, false, false);
                }

                if (String.IsNullOrWhiteSpace(parameter)) return;

                // Unlike the other two commands, a small selection becomes null rather than the
                // category's elements. That null goes to Write by reference.
                if (elementsToChange.Count == 0 || elementsToChange.Count == 1)
                { elementsToChange = null; }

                if (SwingDirection.SwingDirection.Write(_uiApp.ActiveUIDocument.Document, category, parameter,
                    ref elementsToChange,
                    null,
                    null,
                    false, null, false, false))
                {
                    // If Write leaves the list null, every element in the browser is used to
                    // register the new column before the refresh.
                    if (elementsToChange == null)
                    { elementsToChange = _elementBrowser.GetAllElementsAsElements(); }

                    _elementBrowser.AddToAllParametersIfNeeded(parameter, elementsToChange);
                    _elementBrowser.AddToSelectedParameters(parameter);
                    _elementBrowser.RefreshDataLIGHT(parameter, null, true, true, false);
                }
            }
            catch
            { }
            finally
            {
                // The commit runs on every path after the transaction started, including the early
                // return for an empty parameter name and a swallowed exception.
                CommitModelessTransaction(false);
            }
        }

        #endregion change menu commands

    }
}
