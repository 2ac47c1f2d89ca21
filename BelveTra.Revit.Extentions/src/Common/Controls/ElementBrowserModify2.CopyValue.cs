/*
 * Copies a value from one browser column into a chosen target parameter on the Revit element
 * behind each grid row, using two near-identical handlers. Each handler gets the category, target
 * parameter and elements from CopyHostElementMarkGetDataFromDataGridREFACTORED, and may ask the
 * user for a writable text parameter. It then offers the visible columns whose parameter on the
 * first row's element fits the target's storage type, and lets the user pick one source. That
 * value is written row by row, mirrored into the grid, and the data refreshed. When the hosting
 * form is modeless, the handler opens a Revit transaction itself and commits it in the finally
 * block; exceptions are swallowed by empty catch blocks.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Repository;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Utilities;
using static BelveTra.Common.Extentions.DateTimeExtentions;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static Ac.Mui.Localization;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class ElementBrowserModify2 : UserControl
    {
        public void menuItemCopyValue_ClickTask(object sender, EventArgs e)
        {
            // True when the hosting form is not shown modally; only in that case does this method
            // open and later close its own transaction.
            var mdless = !FindForm().Modal;
            Transaction t = null;
            try
            {
                if (mdless)
                {
                    try
                    {
                        t = new Transaction(uiApp.ActiveUIDocument.Document);
                        // The transaction is named with the localized menu caption. A failure here
                        // is ignored and leaves t null or unstarted, so every later RollBack or
                        // Commit call is wrapped in its own try.
                        t.Start(GetString("menuItemCopyValue"));
                    }
                    catch
                    {
                    }
                }

                string parameterName = null;
                List<Element> whereFamilies = null;
                var dataGridView = bidBrowser.DataGridView;
                bool elementsSelected = false;
                Category category = null;
                // The helper fills category, parameterName, whereFamilies and elementsSelected
                // through out/ref arguments. When it returns false nothing is copied, though the
                // finally block still runs.
                if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out elementsSelected, ref category, ref parameterName, ref whereFamilies, ref dataGridView, uiApp.ActiveUIDocument.Document, showMessageIfParameterIsNull: true))
                {
                    if (elementsSelected)
                    {
                        // With elements selected, the helper's parameter name is replaced by the
                        // user's pick among the category's visible, non-read-only text parameters;
                        // an empty result means the user cancelled.
                        parameterName = SortMarkClasses.InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(uiApp.ActiveUIDocument.Document, category, "", SpecTypeId.String.Text, GetString("globalCaptionSelectWhereToCopy"));
                    }

                    // A blank name ends the command before any parameter is touched.
                    if (string.IsNullOrWhiteSpace(parameterName))
                    {
                        if (mdless)
                        {
                            try
                            {
                                t.RollBack();
                            }
                            catch
                            {
                            }
                        }

                        return;
                    }

                    // Read-only rows are never written. The first editable selected row is the
                    // reference whose element decides the target parameter's storage type and
                    // which columns are offered; it is taken before the widening below, so it
                    // stays a selected row.
                    var selectedFamilies = GetSelectedRows().Where(r => !r.ReadOnly).ToList();
                    var selectedFamily = selectedFamilies.FirstOrDefault();
                    // When the helper reports exactly one element, the copy widens to every
                    // editable row of the category. For example, one selected door in a grid of 40
                    // editable door rows gives 40 writes.
                    if (whereFamilies.Count() == 1)
                    {
                        whereFamilies = GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                        selectedFamilies = GetAllRows().Where(r => !r.ReadOnly).ToList();
                    }

                    // The hidden "AGAElementHid" column holds the ElementInfoCS that ties the grid
                    // row to its Revit element.
                    var selectedFamilyE = GetBoundRow(selectedFamily)["AGAElementHid"] as ElementInfoCS;
                    var selectedFamilyParameter = ParameterUtilsAc.GetParameter(selectedFamilyE.Element, parameterName);
                    // If the target stores a String, every visible column qualifies, even one with
                    // no parameter on the element, because its cell text is copied. Otherwise only
                    // columns whose parameter exists on the reference element with the same
                    // storage type are offered; for example, a Double target lists only Double
                    // columns. Each entry pairs the column name with that Parameter object, which
                    // may be null.
                    var parametersToCopy = new List<KeyValuePair<string, object>>(from col in bidBrowser.dataGridView.Columns.Cast<DataGridViewColumn>().Where(col => col.Visible)
                    let param = ParameterUtilsAc.GetParameter(selectedFamilyE.Element, col.Name)
                    where selectedFamilyParameter.StorageType == StorageType.String || param is object && param.StorageType == selectedFamilyParameter.StorageType
                    select new KeyValuePair<string, object>(col.Name, param));

                    // The rows built here are read back below through their "Parameter Name" and
                    // "Parameter" cells.
                    var selectToCopy = PrepareDataTable(parametersToCopy);
                    string paramNameDesc = GetString("globalCaptionParameterName") + " [" + LabelUtils.GetLabelForSpec(SpecTypeId.String.Text) + "]";
                    string paramValueDesc = GetString("globalCaptionParameter");
                    var area = GetString("globalCaptionSelectToWhatToCopy");
                    var showData = new FormShowData(selectToCopy.DefaultView, area, DataGridViewSelectionMode.FullRowSelect, new[] { true, false }, new[] { 300 }, new string[] { paramNameDesc, paramValueDesc }, 0d);
                    showData.ShowDataCellDoubleClick += SortMarkClasses.InstaceTextParametersGetter.FormShowData_CellDoubleClick;
                    // With MultiSelect off, at most one source row comes back, so the outer loop
                    // below runs once at most.
                    showData.dataGrid.MultiSelect = false;

                    if (showData.ShowDialog() == DialogResult.OK)
                    {
                        if (selectedFamilies.Count != 0)
                        {
                            // Registers the target parameter with the browser's parameter lists,
                            // using the first row's element as the sample, before any value is
                            // written.
                            AddToAllParametersIfNeeded(parameterName, new List<Element> { ((GetBoundRow(selectedFamilies[0])["AGAElementHid"] as ElementInfoCS).Element) });
                            AddToSelectedParameters(parameterName);
                        }

                        var selectedRows = showData.dataGrid.SelectedRows;
                        foreach (DataGridViewRow selectedRow in selectedRows)
                        {
                            string paramToCopyName = selectedRow.Cells["Parameter Name"].Value.ToString();
                            // This is the Parameter found on the reference element; only its
                            // definition name is used below, to find the same parameter on each
                            // row's element.
                            var paramToCopyVal = selectedRow.Cells["Parameter"].Value as Parameter;
                            foreach (DataGridViewRow selectedFamily1 in selectedFamilies)
                            {
                                var selectedFamily2 = (GetBoundRow(selectedFamily1)["AGAElementHid"] as ElementInfoCS).Element;
                                try
                                {
                                    // Null and linked elements are skipped, since only elements of
                                    // the active document are written.
                                    if (selectedFamily2 is object && !DocumentUtils.IsElementLinked(selectedFamily2, uiApp.ActiveUIDocument.Document)) // ищем параметры с таким же именем
                                    {
                                        // The variable is reused: it now holds the current
                                        // element's parameter of the same name, so after the loop
                                        // it refers to the last row's element.
                                        selectedFamilyParameter = ParameterUtilsAc.GetParameter(selectedFamily2, selectedFamilyParameter.Definition.Name);
                                        if (selectedFamilyParameter.StorageType == StorageType.String) // String присуждается ручным полям типа number
                                        {
                                            // The text comes from this row's grid cell for the
                                            // source column rather than from the element; a DBNull
                                            // cell writes an empty string.
                                            selectedFamilyParameter.Set(selectedFamily1.Cells[paramToCopyName].Value is DBNull ? string.Empty : Convert.ToString(selectedFamily1.Cells[paramToCopyName].Value));
                                        }
                                        else
                                        {
                                            // For non-string targets the typed value is read from
                                            // the current element's own source parameter. If that
                                            // parameter is missing, the call on the next line
                                            // throws and the enclosing catch skips just this row.
                                            var cutParameter = ParameterUtilsAc.GetParameter(selectedFamily2, paramToCopyVal.Definition.Name);
                                            // The cases mirror the Revit storage types;
                                            // StorageType.None has no case, so nothing is written
                                            // for it.
                                            switch (cutParameter.StorageType)
                                            {
                                                case StorageType.Double:
                                                    {
                                                        selectedFamilyParameter.Set(cutParameter.AsDouble());
                                                        break;
                                                    }

                                                case StorageType.ElementId:
                                                    {
                                                        selectedFamilyParameter.Set(cutParameter.AsElementId());
                                                        break;
                                                    }

                                                case StorageType.Integer:
                                                    {
                                                        selectedFamilyParameter.Set(cutParameter.AsInteger());
                                                        break;
                                                    }

                                                case StorageType.String:
                                                    {
                                                        selectedFamilyParameter.Set(cutParameter.AsString());
                                                        break;
                                                    }
                                            }
                                        }

                                        try
                                        {
                                            // Copies the source cell into the target column so the
                                            // grid shows the new value before the refresh. Even
                                            // for typed values it copies the grid cell rather than
                                            // the element value, and a missing target column is
                                            // ignored.
                                            selectedFamily1.Cells[selectedFamilyParameter.Definition.Name].Value = selectedFamily1.Cells[paramToCopyName].Value;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }

                        // The refresh runs inside the open transaction, before the commit in
                        // finally, and keeps the target parameter selected.
                        RefreshDataLIGHT(parameterName, null, true, letUpdateCategoryComboBoxWithList: true, restoreCategory: false);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Because the commit sits in finally, any writes made before an exception are
                // still kept.
                if (mdless)
                {
                    try
                    {
                        t.Commit();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs the cut-opening variant through TaskExecutor.ExecuteTaskModalOrModless instead of
        /// calling it directly.
        /// </summary>
        public void menuItemCopyValue_ClickCutOpening(object sender, EventArgs e)
        {
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCopyValue_ClickCutOpeningTask(sender, e), "");
        }

        /// <summary>
        /// Same flow as menuItemCopyValue_ClickTask. It differs in null checks on the target
        /// parameter, source lookup by column name, no linked-element check, and the sample element
        /// taken from whereFamilies.
        /// </summary>
        public void menuItemCopyValue_ClickCutOpeningTask(object sender, EventArgs e)
        {
            var mdless = !FindForm().Modal;
            Transaction t = null;
            try
            {
                if (mdless)
                {
                    try
                    {
                        t = new Transaction(uiApp.ActiveUIDocument.Document);
                        t.Start(GetString("menuItemCopyValue"));
                    }
                    catch
                    {
                    }
                }

                string parameterName = null;
                List<Element> whereFamilies = null;
                var dataGridView = bidBrowser.DataGridView;
                bool elementsSelected = false;
                Category category = null;
                if (CopyHostElementMarkCommand.CopyHostElementMarkGetDataFromDataGridREFACTORED(out elementsSelected, ref category, ref parameterName, ref whereFamilies, ref dataGridView, uiApp.ActiveUIDocument.Document, showMessageIfParameterIsNull: true))
                {
                    if (elementsSelected)
                    {
                        parameterName = SortMarkClasses.InstaceTextParametersGetter.GetAllVisibleNotReadOnlyParameters(uiApp.ActiveUIDocument.Document, category, "", SpecTypeId.String.Text, GetString("globalCaptionSelectWhereToCopy"));
                    }

                    // Returns without rolling back; the finally block then commits the still-empty
                    // transaction.
                    if (string.IsNullOrWhiteSpace(parameterName))
                    {
                        return;
                    }

                    var selectedFamilies = GetSelectedRows().Where(r => !r.ReadOnly).ToList();
                    var selectedFamily = selectedFamilies.FirstOrDefault();
                    if (whereFamilies.Count() == 1)
                    {
                        whereFamilies = GetAllElementsAsElementsForCategory(category.Id.IntegerValue);
                        selectedFamilies = GetAllRows().Where(r => !r.ReadOnly).ToList();
                    }

                    var selectedFamilyE = GetBoundRow(selectedFamily)["AGAElementHid"] as ElementInfoCS;
                    var selectedFamilyParameter = ParameterUtilsAc.GetParameter(selectedFamilyE.Element, parameterName);
                    var parametersToCopy = new List<KeyValuePair<string, object>>(from col in bidBrowser.dataGridView.Columns.Cast<DataGridViewColumn>().Where(col => col.Visible)
                    let param = ParameterUtilsAc.GetParameter(selectedFamilyE.Element, col.Name)
                    where selectedFamilyParameter.StorageType == StorageType.String || param is object && param.StorageType == selectedFamilyParameter.StorageType
                    select new KeyValuePair<string, object>(col.Name, param));

                    var selectToCopy = PrepareDataTable(parametersToCopy);
                    string paramNameDesc = GetString("globalCaptionParameterName") + " [" + LabelUtils.GetLabelForSpec(SpecTypeId.String.Text) + "]";
                    string paramValueDesc = GetString("globalCaptionParameter");
                    var area = GetString("globalCaptionSelectToWhatToCopy");
                    var showData = new FormShowData(selectToCopy.DefaultView, area, DataGridViewSelectionMode.FullRowSelect, new[] { true, false }, new[] { 300 }, new string[] { paramNameDesc, paramValueDesc }, 0d);
                    showData.ShowDataCellDoubleClick += SortMarkClasses.InstaceTextParametersGetter.FormShowData_CellDoubleClick;
                    showData.dataGrid.MultiSelect = false;

                    if (showData.ShowDialog() == DialogResult.OK)
                    {
                        if (selectedFamilies.Count != 0)
                        {
                            // The sample element is the first of whereFamilies, which after the
                            // widening above is the first element of the whole category.
                            AddToAllParametersIfNeeded(parameterName, new List<Element>() { whereFamilies[0] });
                            AddToSelectedParameters(parameterName);
                        }

                        var selectedRows = showData.dataGrid.SelectedRows;
                        foreach (DataGridViewRow selectedRow in selectedRows)
                        {
                            string paramToCopyName = selectedRow.Cells["Parameter Name"].Value.ToString();
                            foreach (DataGridViewRow selectedFamily1 in selectedFamilies)
                            {
                                var selectedFamily2 = (GetBoundRow(selectedFamily1)["AGAElementHid"] as ElementInfoCS).Element;
                                // Writing needs the reference element's target parameter. When it
                                // is missing, nothing is written, but the grid mirror below still
                                // runs and its failure is ignored.
                                if (selectedFamilyParameter is object)
                                {
                                    try
                                    {
                                        // A separate local is used, so selectedFamilyParameter
                                        // keeps pointing at the reference element's parameter for
                                        // every row. Elements without a parameter of that name are
                                        // passed over.
                                        var familyParameter = ParameterUtilsAc.GetParameter(selectedFamily2, selectedFamilyParameter.Definition.Name);
                                        if (familyParameter is object) // ищем параметры с таким же именем
                                        {
                                            if (familyParameter.StorageType == StorageType.String)
                                            { // String присуждается ручным полям типа number
                                                familyParameter.Set(selectedFamily1.Cells[paramToCopyName].Value is DBNull ? string.Empty : Convert.ToString(selectedFamily1.Cells[paramToCopyName].Value));
                                            }
                                            else
                                            {
                                                // The source parameter is found by the column name
                                                // picked in the dialog, not by a parameter
                                                // definition name.
                                                var cutParameter = ParameterUtilsAc.GetParameter(selectedFamily2, paramToCopyName);
                                                switch (cutParameter.StorageType)
                                                {
                                                    case StorageType.Double:
                                                        {
                                                            familyParameter.Set(cutParameter.AsDouble());
                                                            break;
                                                        }

                                                    case StorageType.ElementId:
                                                        {
                                                            familyParameter.Set(cutParameter.AsElementId());
                                                            break;
                                                        }

                                                    case StorageType.Integer:
                                                        {
                                                            familyParameter.Set(cutParameter.AsInteger());
                                                            break;
                                                        }

                                                    case StorageType.String:
                                                        {
                                                            familyParameter.Set(cutParameter.AsString());
                                                            break;
                                                        }
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                try
                                {
                                    // Runs for every row, including rows where no value was
                                    // written, so the grid can show the source value even when the
                                    // element was not changed.
                                    selectedFamily1.Cells[selectedFamilyParameter.Definition.Name].Value = selectedFamily1.Cells[paramToCopyName].Value;
                                }
                                catch
                                {
                                }
                            }
                        }

                        RefreshDataLIGHT(parameterName, null, true, letUpdateCategoryComboBoxWithList: true, restoreCategory: false);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // The modeless check sits inside the try, so a null or unstarted transaction
                    // cannot raise out of the finally block.
                    if (mdless)
                    {
                        t.Commit();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
