/*
 * Lets the user copy a parameter value onto the elements listed in the grid, taking it from each
 * element's host, room or space. It also exposes the buttons, events, state properties and
 * controller setup the main bid data control relies on. Each copy task first reads the grid's
 * current parameter and elements, then gathers the source elements' visible parameters of the same
 * storage type and lets the user pick one in a dialog. It then writes inside a single transaction
 * and refreshes only the elements that changed, with ExecuteUpdater switched off for the whole
 * run. The room and space tasks are started through the task executor using ModelessDomainName.
 * InitializeContentControllers reads BidDataHolder's categories, default grouping and default
 * parameters, and writes the loaded parameter selection back into it, so the holder should be
 * filled before that call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;


using System.Printing;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BelveTra.Common.Excecutors;
using BelveTra.Revit.Extentions.BIDGUI.CommandsController;
using BelveTra.Revit.Extentions.BIDGUI.Utils;

using BelveTra.Utilities.DataGridViewUtils;
using BelveTra.Utilities.Comparers;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.BIDGUI.ElementViewController;
using BelveTra.Global;

using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Controls;


using Ac.Products;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls {
    /// <summary>
    /// Class represents tableview and pane global GuI - main dialog
    /// </summary>
    public partial class UcBidData : UserControl {

        /// <summary>
        /// Copies into the grid's current parameter, on each listed element, the value of a
        /// parameter the user picks from that element's HostElement; the structure is shared with
        /// the room and space tasks below.
        /// </summary>
        public void menuItemCopyValueFromHost_ClickTask(object sender, EventArgs e) {
            // ExecuteUpdater stays off while the model is written and is switched back on only
            // after the finally block.
            ExecuteUpdater = false;
            try {
                string parameterName = null;
                Autodesk.Revit.DB.Parameter firstParameter = null;
                List<ElementInfoCS> elementInfos = null;
                Autodesk.Revit.DB.Category category = null;

                // GetParameterNameFrom fills the four ref variables from the grid and the current
                // project document; when it fills nothing, elementInfos stays null and control
                // falls through to the no-selection message below.
                if (ParameterSelectionUtils.GetParameterNameFrom(dataGridView, DocumentHolder.CurrentProjectDocument, ref parameterName, ref firstParameter, ref elementInfos, ref category)) {
                    if (elementInfos != null && elementInfos.Count > 0 && !string.IsNullOrWhiteSpace(parameterName) && firstParameter != null) {
                        // A single selected element widens the copy to every row in the grid. For
                        // example, one selected cell copies to all listed elements, while three
                        // selected cells copy only to those three.
                        if (elementInfos.Count == 1) {
                            elementInfos = BidDataUtils.GetGridViewRowsElementInfos(dataGridView);
                        }
                        // Elements without a host are dropped; hosts is a lazy query, so Count()
                        // and ToList() below each enumerate elementInfos again.
                        IEnumerable<Autodesk.Revit.DB.Element> hosts = elementInfos.Where(h => h.HostElement != null).Select(h => h.HostElement);
                        if (hosts != null && hosts.Count() > 0) {
                            // Only host parameters whose storage type equals the target
                            // parameter's are offered; the keyed result is then flattened into
                            // name and Parameter pairs that become the dialog's table rows.
                            Dictionary<string, BelveTra.ElementExtentions.ParameterInfo> parametersInfoForCalculateValue = InstaceTextParametersGetter.GetAllVisibleParametersInfoForCalculateValue(hosts.ToList(),
                                                                                                                                                                firstParameter.StorageType, true);
                            if (!CollectionUtils.IsEmpty(parametersInfoForCalculateValue))
                            {
                                List<KeyValuePair<string, Autodesk.Revit.DB.Parameter>> parametersInfo = parametersInfoForCalculateValue
                                                                                                                .Select(p => new KeyValuePair<string, Autodesk.Revit.DB.Parameter>(p.Value.Name, p.Value.P)).ToList();
                                DataTable dt = BidDataUtils.PrepareDataTable(parametersInfo);                         
                                string valueText = Ac.Mui.Localization.GetString("globalCaptionParameter");
                                string formMessage = Ac.Mui.Localization.GetString("globalCaptionSelectToWhatToCopy");
                                string paramTypeInfo = "";
                                // The spec label only decorates the first column header as the
                                // caption plus the label in brackets; if looking it up throws, the
                                // header shows the caption alone.
                                try
                                {
                                    paramTypeInfo = " [" + LabelUtils.GetLabelForSpec(firstParameter.Definition.GetDataType()) + "]";
                                }
                                catch
                                {
                                    paramTypeInfo = "";
                                }
                                // Full-row selection lets the chosen row be read back as one
                                // source Parameter from its "Parameter" cell.
                                FormShowData formShowData = new FormShowData(dt.DefaultView,
                                                                             formMessage,
                                                                             DataGridViewSelectionMode.FullRowSelect,
                                                                             new bool[] { true, false },
                                                                             new int[] { 300 },
                                                                             new string[] { Ac.Mui.Localization.GetString("globalCaptionParameterName") + paramTypeInfo, valueText },
                                                                             0.0);
                                formShowData.ShowDataCellDoubleClick += InstaceTextParametersGetter.FormShowData_CellDoubleClick;
                                // With MultiSelect off, at most one source row can come back from
                                // the dialog.
                                formShowData.dataGrid.MultiSelect = false;
                                // Preselects the row whose "Parameter Name" equals the target
                                // parameter name, so a same-named host parameter is offered first.
                                formShowData.SetSelectedRow("Parameter Name", parameterName);

                                // show block
                                if (formShowData.ShowDialog() == DialogResult.OK && formShowData.dataGrid.SelectedRows != null && formShowData.dataGrid.SelectedRows.Count > 0)
                                {
                                    DataGridViewSelectedRowCollection rows = formShowData.dataGrid.SelectedRows;
                                    List<Autodesk.Revit.DB.Element> successList = new List<Autodesk.Revit.DB.Element>();
                                    List<string> parameterList = new List<string>() { parameterName };

                                    // copy and save block
                                    this.StartTransaction(Ac.Mui.Localization.GetString("menuItemCopyValue"));
                                    // Only the first selected row is ever processed, because the
                                    // break after the inner loop ends the outer loop after one
                                    // pass.
                                    foreach (DataGridViewRow row in rows)
                                    {
                                        // If the cell holds no Parameter, the cast gives null, and
                                        // reading its Definition inside the per-element try is
                                        // caught there, so nothing is copied for that element.
                                        Autodesk.Revit.DB.Parameter hostElementParameter = row.Cells["Parameter"].Value as Autodesk.Revit.DB.Parameter;

                                        foreach (ElementInfoCS targetElement in elementInfos)
                                        {
                                            // Each element is tried on its own, so an exception on
                                            // one element does not stop the copy to the rest.
                                            try
                                            {
                                                // Elements without a host are skipped even when they
                                                // came from the widened grid row list, since the
                                                // source value is read from HostElement.
                                                if (targetElement != null && targetElement.Element != null && targetElement.HostElement != null)
                                                {
                                                    // Elements that belong to a linked document, judged
                                                    // against the current project document, are left
                                                    // untouched.
                                                    if (!DocumentUtils.IsElementLinked(targetElement.Element, this.DocumentHolder.CurrentProjectDocument))
                                                    {
                                                        // Writes the host's chosen parameter, found by its
                                                        // definition name, into the element's parameterName
                                                        // and reports whether that worked; only successful
                                                        // elements are collected.
                                                        if(ParameterUtilsAc.CopyParameterInstanceOrType(targetElement.Element,
                                                                                                     parameterName, targetElement.HostElement,
                                                                                                     hostElementParameter.Definition.Name))
                                                        {
                                                            successList.Add(targetElement.Element);
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        break;
                                    }


                                    // The transaction is ended with (false, false) and the grid
                                    // refreshed only when at least one element changed; with zero
                                    // successes, only the finally call ends it.
                                    if (successList.Count > 0)
                                    {
                                        this.EndTransaction(false, false);
                                        // The refresh receives just the changed elements and the
                                        // single copied parameter; for example, three successes on
                                        // one column refresh three elements for that one column.
                                        RefreshDataLIGHT(successList, parameterList, false);
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached whenever no elements were available, including when GetParameterNameFrom
                // left elementInfos null or when the widened grid row list came back empty.
                if (elementInfos == null || (elementInfos != null && elementInfos.Count == 0)) {
                    MessageBox.Show(Ac.Mui.Localization.GetString("messageNoSelectedElementsInTable"), sender.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            } catch {

            }
            finally {
                // Runs on every path: after the EndTransaction call above, after a cancelled
                // dialog, and when no transaction was ever started.
                EndTransaction(true, false);
            }
            // Reached on every path, because the catch above absorbs exceptions from the whole
            // task.
            ExecuteUpdater = true;
        }


        /// <summary>
        /// Same flow as the host copy, but each element's Room is the source: rooms are cast to
        /// Element to list their parameters and passed as the copy source.
        /// </summary>
        public void menuItemCopyValueFromRoom_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;
            try
            {
                string parameterName = null;
                Autodesk.Revit.DB.Parameter firstParameter = null;
                List<ElementInfoCS> elementInfos = null;
                Autodesk.Revit.DB.Category category = null;

                if (ParameterSelectionUtils.GetParameterNameFrom(dataGridView, DocumentHolder.CurrentProjectDocument, ref parameterName, ref firstParameter, ref elementInfos, ref category))
                {
                    if (elementInfos != null && elementInfos.Count > 0 && !string.IsNullOrWhiteSpace(parameterName) && firstParameter != null)
                    {
                        if (elementInfos.Count == 1)
                        {
                            elementInfos = BidDataUtils.GetGridViewRowsElementInfos(dataGridView);
                        }
                        // Only elements with a Room supply source parameters; the dialog lists
                        // parameters found on these rooms.
                        IEnumerable<Autodesk.Revit.DB.Element> hosts = elementInfos.Where(h => h.Room != null).Select(h => h.Room as Autodesk.Revit.DB.Element);
                        if (hosts != null && hosts.Count() > 0)
                        {
                            Dictionary<string, BelveTra.ElementExtentions.ParameterInfo> parametersInfoForCalculateValue = InstaceTextParametersGetter.GetAllVisibleParametersInfoForCalculateValue(hosts.ToList(),
                                                                                                                                                                firstParameter.StorageType, true);
                            if (!CollectionUtils.IsEmpty(parametersInfoForCalculateValue))
                            {
                                List<KeyValuePair<string, Autodesk.Revit.DB.Parameter>> parametersInfo = parametersInfoForCalculateValue
                                                                                                                .Select(p => new KeyValuePair<string, Autodesk.Revit.DB.Parameter>(p.Value.Name, p.Value.P)).ToList();
                                DataTable dt = BidDataUtils.PrepareDataTable(parametersInfo);
                                string valueText = Ac.Mui.Localization.GetString("globalCaptionParameter");
                                string formMessage = Ac.Mui.Localization.GetString("globalCaptionSelectToWhatToCopy");
                                string paramTypeInfo = "";
                                try
                                {
                                    paramTypeInfo = " [" + LabelUtils.GetLabelForSpec(firstParameter.Definition.GetDataType()) + "]";
                                }
                                catch
                                {
                                    paramTypeInfo = "";
                                }
                                FormShowData formShowData = new FormShowData(dt.DefaultView,
                                                                             formMessage,
                                                                             DataGridViewSelectionMode.FullRowSelect,
                                                                             new bool[] { true, false },
                                                                             new int[] { 300 },
                                                                             new string[] { Ac.Mui.Localization.GetString("globalCaptionParameterName") + paramTypeInfo, valueText },
                                                                             0.0);
                                formShowData.ShowDataCellDoubleClick += InstaceTextParametersGetter.FormShowData_CellDoubleClick;
                                formShowData.dataGrid.MultiSelect = false;
                                formShowData.SetSelectedRow("Parameter Name", parameterName);

                                // show block
                                if (formShowData.ShowDialog() == DialogResult.OK && formShowData.dataGrid.SelectedRows != null && formShowData.dataGrid.SelectedRows.Count > 0)
                                {
                                    DataGridViewSelectedRowCollection rows = formShowData.dataGrid.SelectedRows;
                                    List<Autodesk.Revit.DB.Element> successList = new List<Autodesk.Revit.DB.Element>();
                                    List<string> parameterList = new List<string>() { parameterName };

                                    // copy and save block
                                    this.StartTransaction(Ac.Mui.Localization.GetString("menuItemCopyValue"));
                                    // As in the host copy, the break below limits processing to
                                    // the first selected row.
                                    foreach (DataGridViewRow row in rows)
                                    {
                                        Autodesk.Revit.DB.Parameter hostElementParameter = row.Cells["Parameter"].Value as Autodesk.Revit.DB.Parameter;

                                        foreach (ElementInfoCS targetElement in elementInfos)
                                        {
                                            try
                                            {
                                                // Targets are limited to elements that have a Room,
                                                // matching the source list built above; elements
                                                // without one are skipped silently.
                                                if (targetElement != null && targetElement.Element != null && targetElement.Room != null)
                                                {
                                                    if (!DocumentUtils.IsElementLinked(targetElement.Element, this.DocumentHolder.CurrentProjectDocument))
                                                    {
                                                        // Reads the chosen parameter from the element's own
                                                        // Room by definition name and writes it into
                                                        // parameterName, recording the element only on
                                                        // success.
                                                        if (ParameterUtilsAc.CopyParameterInstanceOrType(targetElement.Element,
                                                                                                     parameterName, targetElement.Room,
                                                                                                     hostElementParameter.Definition.Name))
                                                        {
                                                            successList.Add(targetElement.Element);
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        break;
                                    }


                                    if (successList.Count > 0)
                                    {
                                        this.EndTransaction(false, false);
                                        // Only elements whose room value was copied are refreshed,
                                        // and only for the one target parameter.
                                        RefreshDataLIGHT(successList, parameterList, false);
                                    }
                                }
                            }
                        }
                    }
                }
                // Same no-selection message as the host copy, shown when elementInfos is null or
                // empty.
                if (elementInfos == null || (elementInfos != null && elementInfos.Count == 0))
                {
                    MessageBox.Show(Ac.Mui.Localization.GetString("messageNoSelectedElementsInTable"), sender.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {

            }
            finally
            {
                EndTransaction(true, false);
            }
            ExecuteUpdater = true;
        }

        /// <summary>
        /// Copy custom parameter value from Room to selected parameters in table.
        /// </summary>
        public void menuItemCopyValueFromRoom_Click(object sender, EventArgs e)
        {
            // Starts the room copy through the task executor with ModelessDomainName instead of
            // running it directly inside the click handler.
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(new Action(() => menuItemCopyValueFromRoom_ClickTask(sender, e)), ModelessDomainName);
        }

        /// <summary>
        /// Same flow as the room copy, with each element's Space as both the source of the offered
        /// parameters and the element the value is read from.
        /// </summary>
        public void menuItemCopyValueFromSpace_ClickTask(object sender, EventArgs e)
        {
            ExecuteUpdater = false;
            try
            {
                string parameterName = null;
                Autodesk.Revit.DB.Parameter firstParameter = null;
                List<ElementInfoCS> elementInfos = null;
                Autodesk.Revit.DB.Category category = null;

                if (ParameterSelectionUtils.GetParameterNameFrom(dataGridView, DocumentHolder.CurrentProjectDocument, ref parameterName, ref firstParameter, ref elementInfos, ref category))
                {
                    if (elementInfos != null && elementInfos.Count > 0 && !string.IsNullOrWhiteSpace(parameterName) && firstParameter != null)
                    {
                        if (elementInfos.Count == 1)
                        {
                            elementInfos = BidDataUtils.GetGridViewRowsElementInfos(dataGridView);
                        }
                        // Only elements with a Space supply source parameters; the Space is cast
                        // to Element for the parameter lookup.
                        IEnumerable<Autodesk.Revit.DB.Element> hosts = elementInfos.Where(h => h.Space != null).Select(h => h.Space as Autodesk.Revit.DB.Element);
                        if (hosts != null && hosts.Count() > 0)
                        {
                            Dictionary<string, BelveTra.ElementExtentions.ParameterInfo> parametersInfoForCalculateValue = InstaceTextParametersGetter.GetAllVisibleParametersInfoForCalculateValue(hosts.ToList(),
                                                                                                                                                                firstParameter.StorageType, true);
                            if (!CollectionUtils.IsEmpty(parametersInfoForCalculateValue))
                            {
                                List<KeyValuePair<string, Autodesk.Revit.DB.Parameter>> parametersInfo = parametersInfoForCalculateValue
                                                                                                                .Select(p => new KeyValuePair<string, Autodesk.Revit.DB.Parameter>(p.Value.Name, p.Value.P)).ToList();
                                DataTable dt = BidDataUtils.PrepareDataTable(parametersInfo);
                                string valueText = Ac.Mui.Localization.GetString("globalCaptionParameter");
                                string formMessage = Ac.Mui.Localization.GetString("globalCaptionSelectToWhatToCopy");
                                string paramTypeInfo = "";
                                try
                                {
                                    paramTypeInfo = " [" + LabelUtils.GetLabelForSpec(firstParameter.Definition.GetDataType()) + "]";
                                }
                                catch
                                {
                                    paramTypeInfo = "";
                                }
                                FormShowData formShowData = new FormShowData(dt.DefaultView,
                                                                             formMessage,
                                                                             DataGridViewSelectionMode.FullRowSelect,
                                                                             new bool[] { true, false },
                                                                             new int[] { 300 },
                                                                             new string[] { Ac.Mui.Localization.GetString("globalCaptionParameterName") + paramTypeInfo, valueText },
                                                                             0.0);
                                formShowData.ShowDataCellDoubleClick += InstaceTextParametersGetter.FormShowData_CellDoubleClick;
                                formShowData.dataGrid.MultiSelect = false;
                                formShowData.SetSelectedRow("Parameter Name", parameterName);

                                // show block
                                if (formShowData.ShowDialog() == DialogResult.OK && formShowData.dataGrid.SelectedRows != null && formShowData.dataGrid.SelectedRows.Count > 0)
                                {
                                    DataGridViewSelectedRowCollection rows = formShowData.dataGrid.SelectedRows;
                                    List<Autodesk.Revit.DB.Element> successList = new List<Autodesk.Revit.DB.Element>();
                                    List<string> parameterList = new List<string>() { parameterName };

                                    // copy and save block
                                    this.StartTransaction(Ac.Mui.Localization.GetString("menuItemCopyValue"));
                                    // Only the first selected row is processed, as in the other
                                    // copy tasks.
                                    foreach (DataGridViewRow row in rows)
                                    {
                                        Autodesk.Revit.DB.Parameter hostElementParameter = row.Cells["Parameter"].Value as Autodesk.Revit.DB.Parameter;

                                        foreach (ElementInfoCS targetElement in elementInfos)
                                        {
                                            try
                                            {
                                                // Targets are limited to elements that have a Space;
                                                // others stay unchanged and are not refreshed.
                                                if (targetElement != null && targetElement.Element != null && targetElement.Space != null)
                                                {
                                                    if (!DocumentUtils.IsElementLinked(targetElement.Element, this.DocumentHolder.CurrentProjectDocument))
                                                    {
                                                        // Reads the chosen parameter from the element's
                                                        // Space by definition name and writes it into
                                                        // parameterName, recording the element only on
                                                        // success.
                                                        if (ParameterUtilsAc.CopyParameterInstanceOrType(targetElement.Element,
                                                                                                     parameterName, targetElement.Space,
                                                                                                     hostElementParameter.Definition.Name))
                                                        {
                                                            successList.Add(targetElement.Element);
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        break;
                                    }


                                    if (successList.Count > 0)
                                    {
                                        this.EndTransaction(false, false);
                                        // Refreshes only the elements whose space value was
                                        // copied, for the single target parameter.
                                        RefreshDataLIGHT(successList, parameterList, false);
                                    }
                                }
                            }
                        }
                    }
                }
                if (elementInfos == null || (elementInfos != null && elementInfos.Count == 0))
                {
                    MessageBox.Show(Ac.Mui.Localization.GetString("messageNoSelectedElementsInTable"), sender.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {

            }
            finally
            {
                EndTransaction(true, false);
            }
            ExecuteUpdater = true;
        }

        /// <summary>
        /// Copy custom parameter value from Space to selected parameters in table.
        /// </summary>
        public void menuItemCopyValueFromSpace_Click(object sender, EventArgs e)
        {
            // Starts the space copy through the task executor with ModelessDomainName, the same
            // way as the room copy.
            BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.ExecuteTaskModalOrModless(new Action(() => menuItemCopyValueFromSpace_ClickTask(sender, e)), ModelessDomainName);
        }

        #region custom event declarations
        /// <summary>
        /// Raised after OK button in modal form was pressed. 
        /// Raise everytime when we change parameters and want to update data in table.
        /// </summary>
        public event EventHandler OKClick;

        /// <summary>
        /// Raised after refresh button in modeless form was pressed. 
        /// Raise everytime when we need to update data in table.
        /// </summary>
        public event EventHandler RefreshClick;

        /// <summary>
        /// Raised After Cancel button in modal form was pressed.
        /// </summary>
        public event EventHandler CancelClick;

        /// <summary>
        /// Raised after Select Categories button was pressed. Shows categories select form.
        /// </summary>
        public event EventHandler SelectCategoriesClick;
        /// <summary>
        /// Raised after Select Parameters button was pressed.
        /// </summary>
        public event EventHandler SelectParametersClick;

        /// <summary>
        /// Raised after Draw Table button was pressed.
        /// </summary>
        public event EventHandler DrawTableClick;

        /// <summary>
        /// Raised after Export to Excel Button was pressed. Creates a file with selected elements parameters.
        /// </summary>
        public event EventHandler Export2ExcelClick;

        public event EventHandler ImportFromExcelClick;

        /// <summary>
        /// Raised after Custom Grouping Button was pressed. Shows a Custom Grouping Form.
        /// </summary>
        public event EventHandler ConfigureGroupingClick;
        #endregion

        #region properties
        /// <summary>
        /// Table with selected parameters
        /// </summary>
        public DataGridView DGV {
            get {
                return dataGridView;
            }
            // Replacing the grid changes what the copy tasks read, but the sort handler attached
            // in the constructor stays on the previous grid instance.
            set {
                dataGridView = value;
            }
        }

        /// <summary>
        /// Ok Button
        /// </summary>
        public Button ButtonOK {
            get {
                return buttonOK;
            }
        }

        /// <summary>
        /// Cancel Button
        /// </summary>
        public Button ButtonCancel {
            get {
                return buttonCancel;
            }
        }

        /// <summary>
        /// Custom Grouping Button
        /// </summary>
        public Button ButtonConfigureGrouping {
            get {
                return buttonConfigureGrouping;
            }
        }

        /// <summary>
        /// Draw Table Button
        /// </summary>
        public Button ButtonDrawTable {
            get {
                return buttonDrawTable;
            }
        }

        /// <summary>
        /// Export To Excel Button
        /// </summary>
        public Button ButtonExport2Excel {
            get {
                return buttonExporttoExcel;
            }
        }

        /// <summary>
        /// Opens select element parameters form.
        /// </summary>
        public Button ButtonSelectParameters {
            get {
                return buttonSelectElementParameters;
            }
        }

        /// <summary>
        /// Opens select categories form.
        /// </summary>
        public Button ButtonSelectCategories {
            get {
                return buttonSelectCategories;
            }
        }

        /// <summary>
        /// Displays the number selected of elements.
        /// </summary>
        public Label LabelSelectedItems {
            get {
                return labelSelectedItems;
            }
        }

        #endregion


        #region Events - cellgetter

        /// <summary>
        /// Raised after Select Parameters Form was shown and Ok buttons clicked. Contains info about selected parameters.
        /// </summary>
        public event EventHandler AfterSelectParameters;
        #endregion

        public event EventHandler RowCountChanged;

        public event EventHandler DataSourceChanged;

        public event EventHandler TreeAfterSelect;


        #region public vars

        public string TreeViewRootName { get; set; }

        /// <summary>
        /// Maps each tree node to its data rows; the setter stores the given dictionary itself, so
        /// later changes made by the caller are seen here.
        /// </summary>
        public Dictionary<TreeNode, List<DataRow>> TreeRows {
            set {
                _treeRows = value;
            }
            get {
                return _treeRows;
            }
        }

        public List<string> GroupFields {
            get {
                return _groupFields;
            }
            set {
                _groupFields = value;
            }
        }

        /// <summary>
        /// Left null until InitializeContentControllers creates a BidDataTreeViewController; an
        /// instance assigned before that call is kept.
        /// </summary>
        public ITreeViewController ITreeViewController {
            get;
            set;
        }

        /// <summary>
        /// The copy tasks read CurrentProjectDocument from this holder, so it must be assigned
        /// before any of them runs.
        /// </summary>
        public DocumentContainer DocumentHolder {
            get {
                return _docHolder;
            }
            set {
                _docHolder = value;
            }
        }

        public BidDataHolder BidDataHolder {
            get {
                // Created on first read, so assigning null through the setter yields a fresh empty
                // holder on the next get.
                if(_bidDataHolder == null) {
                    _bidDataHolder = new BidDataHolder();
                }
                return _bidDataHolder;
            }
            set {
                _bidDataHolder = value;
            }
        }

        public bool AllowMultiCategory {
            get {
                return _allowMultiCategory;
            }
            set {
                _allowMultiCategory = value;
                // Setting false hides the categories button; setting true does not show it again,
                // so once hidden it stays hidden.
                if(!_allowMultiCategory) {
                    buttonSelectCategories.Visible = _allowMultiCategory;
                }
            }
        }

        public bool WorkOnlyWithSelectedElements {
            get {
                return _workOnlyWithSelectedElements;
            }
            set {
                _workOnlyWithSelectedElements = value;
                // Setting true also hides the categories button, and setting false does not
                // restore it; either this property or AllowMultiCategory can hide it.
                if(_workOnlyWithSelectedElements) {
                    buttonSelectCategories.Visible = false;
                }
            }
        }

        public bool IsModeless {
            get {
                // Requires the control to sit on a form, since FindForm's result is used without a
                // null check; any form not shown modally counts as modeless.
                System.Windows.Forms.Form f = this.FindForm();
                if(!f.Modal) {
                    return true;
                }
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Starts with no handlers attached.
        /// </summary>
        public event DataGridViewCellCancelEventHandler CellBeginEdit = null;

        public UcBidData() {
            InitializeComponent();

            // The sort helper raises DataSortChanged into dataGridView_Sorted, and column header
            // clicks are routed to it so the sort glyph follows each click.
            DataGridSort dgvs = new DataGridSort();
            dgvs.DataSortChanged += dataGridView_Sorted;
            dataGridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(dgvs.SortHandlerFormsWithSortGlyphDirection);

			// The Draw Table button starts hidden whether or not the designer is active.
			buttonDrawTable.Visible = false;
            // Filter and sort setup, localized texts and tree node ordering run only when
            // DesignMode reports false; the node sorter wraps the typed comparer because
            // TreeViewNodeSorter takes a non-generic IComparer.
            if (!DesignMode) {
                InitializeFilterAndSortControl();
                Ac.Mui.Localization.SetControlsText(this);
                this.treeView.TreeViewNodeSorter = new NonGenericComparer<TreeNode>(new AlphanumComparatorIvariantCultureInfo<TreeNode>());
            }
        }

        #region functions

        /// <summary>
        /// Virtual so a derived control can replace extraction; by default it goes through
        /// BidDataHolder, which is created empty if none was set.
        /// </summary>
        public virtual ElementsExtractResult ExtractDataFromModel(bool addUserGroups = false) {
            return this.BidDataHolder.ExtractDataFromModel(addUserGroups);
        }

        public void InitializeFilterAndSortControl() {
            // Each call replaces FilterAndSortControl with a new instance bound to this control.
            FilterAndSortControl = new InternalFilterAndSortControl(this);
        }

        /// <summary>
        /// Order matters here. Missing controllers are created first, then given BidDataHolder's
        /// defaults, and the parameter and grouping files are resolved. Init and InitializeFilters
        /// run next, then the loaded selection is stored in BidDataHolder.SelectedParameters, all
        /// before the multi-configuration controller starts.
        /// </summary>
        public void InitializeContentControllers(bool initCheckForScheduleColumns,
                                                 bool initFormulaRecalculateCheckBox,
                                                 bool initFormMultiConfigurationControllerFull = true, 
                                                 string selectedParametersFileName = "",
                                                 string selectedGroupingFileName = "",
                                                 string defaultConfigName = "") {
            if (ITreeViewController == null) {
                ITreeViewController = new BidDataTreeViewController(this);
            }
            if (FormContentController == null) {
                FormContentController = new ElementInfoBidDataController();
            }

            FormContentController.FormDefaultGrouping = this.BidDataHolder.FormDefaultGrouping;
            FormContentController.FormDefaultParameters = this.BidDataHolder.FormDefaultParameters;

            // Files are looked up by category only when both names are blank; if only the
            // parameters file is given, the blank grouping name goes to Init unchanged.
            if(string.IsNullOrWhiteSpace(selectedParametersFileName) && string.IsNullOrWhiteSpace(selectedGroupingFileName)) {
                this.FormContentController.GetCategorySelectedParameterXmlFile(this.BidDataHolder.Categories, ref selectedParametersFileName, ref selectedGroupingFileName);
            }
            // Init runs after the lookup so it receives the resolved names, and loading the
            // selected parameters follows both Init and InitializeFilters.
            FormContentController.Init(selectedParametersFileName, selectedGroupingFileName);
            FormContentController.InitializeFilters();
            this.BidDataHolder.SelectedParameters = FormContentController.LoadSelectedParameters();
            
            // Without a multi-configuration controller, neither schedule colors nor formulas are
            // set up.
            if (FormMultiConfigurationController != null) {
                if (initCheckForScheduleColumns) {
                    // The schedule color controller is built before InitController, so its
                    // RefreshControlsBidData is already stored in _addSheduleControls when the
                    // controller initializes.
                    this.BidDataHolder.ScheduleColorController = new SchedulableFieldColorController(OnSchedulableFieldColorCheckBoxChanged);
                    FormMultiConfigurationController._addSheduleControls = BidDataHolder.ScheduleColorController.RefreshControlsBidData;
                }
                FormMultiConfigurationController.InitController(this, initFormMultiConfigurationControllerFull, initFormulaRecalculateCheckBox, defaultConfigName);
                // A failure while opening the formulas for the current parameters file is
                // absorbed, so initialization finishes without formulas.
                try {
                    if (initFormulaRecalculateCheckBox) {
                        FormMultiConfigurationController.OpenFormulasByCurrentSelectedParametersFile();
                    }
                } catch {

                }
            }
        }

        public bool RecalculateAvailable() {
            // True only when every link from the multi-configuration controller down to the
            // formula list exists, at least one formula is present and automaticRecalculateOnLoad
            // is set. For example, two formulas with the flag off give false, and so does the flag
            // on with an empty list.
            if (FormMultiConfigurationController != null &&
                FormMultiConfigurationController._formulasController != null &&
                FormMultiConfigurationController._formulasController.AvailableFormulasForParameters != null &&
                FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas != null &&
                FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.Formulas.Count > 0 &&
                FormMultiConfigurationController._formulasController.AvailableFormulasForParameters.automaticRecalculateOnLoad) {
                return true;
            }
            return false;
        }

        #endregion
    }
}
