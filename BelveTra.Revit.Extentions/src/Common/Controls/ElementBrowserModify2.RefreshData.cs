/*
 * Keeps a cached list of the active document's zones and moves the spaces in the selected grid
 * rows into a new or existing zone. When spaces are moved, it deletes any old zone left empty and
 * writes the new zone name into the bound DataTable. It also records parameters added to the
 * selected-parameter list, so ButtonCancelClicked can take them out again and save the list. The
 * refresh methods keep the grid's sort, filters, layout and visible rows while the data is
 * reloaded. RefreshDataLIGHT refills only some columns, RefreshDataHEAVY rebuilds everything, and
 * StoreFormState and RestoreFormState save and reapply the view later. The shared state is the
 * bidBrowser grid, _allElements, _allDocuments, _zones, the selected-parameter lists and
 * _formState.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.ElementExtentions.StorageClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BelveTra.Revit;
using System.Xml.XPath;
using System.Resources;
using BelveTra.Revit.Extentions;
using System.Security.Policy;
using BelveTra.Revit.NetworkLicense;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Mechanical;
using Zone = Autodesk.Revit.DB.Mechanical.Zone;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class ElementBrowserModify2 : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Returns the shared _zones list, which callers change directly: both ChangeSpaceZone
        /// overloads add zones to it and remove zones from it.
        /// </summary>
        public System.Collections.Generic.List<Zone> Zones
        {
            get
            {
                // The cache fills itself only while it is empty. If the document has no
                // non-default zones, every read of this property runs the collector query again.
                if (_zones.Count == 0)
                {
                    // All Zone elements of the active document are collected by class, and the
                    // default zone is left out, so only zones a user can pick or delete end up in
                    // the cache.
                    var col = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);
                    var fil = new ElementClassFilter(typeof(Zone));
                    _zones.Clear();
                    var els = col.WherePasses(fil).ToElements();

                    foreach (var el in els)
                    {
                        if (el is Zone)
                        {
                            var z = el as Zone;
                            if (!z.IsDefaultZone)
                            {
                                _zones.Add(z);
                            }
                        }
                    }
                }
                return _zones;
            }
        }

        /// <summary>
        /// Moves every space in the selected rows into the given zone, then deletes each old zone
        /// that is left empty and updates the zone text in the bound DataTable. Returns false only
        /// when Zone.AddSpaces throws InvalidOperationException. Rows whose hidden "AGAElementHid"
        /// cell is DBNull, or that do not hold a Space, are skipped. If the grid has no such
        /// column, no space is found and nothing moves.
        /// </summary>
        private bool ChangeSpaceZone(Zone zone)
        {
            // Selected cells are mapped to their owning rows, and Distinct keeps each row once.
            // For example, three selected cells spread over two rows give two rows.
            var selectedRows = bidBrowser.dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct().ToList();
            var zones = new List<Zone>();
            // spSet gathers every space for a single AddSpaces call on the target zone, while
            // zones records the zones the spaces came from.
            var spSet = new SpaceSet();
            foreach (var row in selectedRows)
            {
                ElementId elemId = null;
                Space sp = null;
                if (bidBrowser.dataGridView.Columns.Contains("AGAElementHid"))
                {
                    if (!(row.Cells["AGAElementHid"].Value is System.DBNull))
                    {
                        var elemInfo = (ElementInfoCS)row.Cells["AGAElementHid"].Value;
                        if (elemInfo.Element != null)
                        {
                            sp = elemInfo.Element as Space;
                            elemId = elemInfo.Element.Id;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                if (sp != null)
                {
                    spSet.Insert(sp);
                    // A one-element set is built for each space so that it can be removed from its
                    // own current zone. The selected spaces may come from different zones.
                    Autodesk.Revit.DB.Mechanical.SpaceSet spSet2 = new Autodesk.Revit.DB.Mechanical.SpaceSet();
                    spSet2.Insert(sp);

                    try
                    {
                        // ElementComparer removes duplicate old zones. For example, if two spaces
                        // come from zone A, A is recorded once and is checked only once for
                        // emptiness afterwards. Any exception here is ignored, and the space stays
                        // in spSet so it is still added to the target.
                        if (!zones.Contains(sp.Zone, ElementComparer<Zone>.Instance))
                        {
                            zones.Add(sp.Zone);
                        }
                        sp.Zone.RemoveSpaces(spSet2);
                    }
                    catch
                    {

                    }
                }
            }
            try
            {
                // All gathered spaces join the target zone in one call. The caller in
                // ChangeSpaceZone(string) shows an error message when this returns false.
                zone.AddSpaces(spSet);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
            {
                return false;
            }

            //دلیت زون های خالی
            foreach (var z in zones.Select(zn => zn))
            {
                if (z != null)
                {
                    // Only old zones that now hold no spaces are deleted, and the default zone is
                    // never deleted.
                    if (z.Spaces.Size == 0)
                    {
                        if (!z.IsDefaultZone)
                        {
                            var localZ = z;
                            // The zone is matched by integer id because the cached instance and
                            // the one read from the space may be different objects. A zone missing
                            // from the cache gives null, and removing null changes nothing. Because the
                            // cache refills itself when empty, this lookup can trigger a new
                            // query.
                            Zone cachedZone = Zones.Where(zn => zn.Id.IntegerValue == localZ.Id.IntegerValue).FirstOrDefault();
                            Zones.Remove(cachedZone);
                            // After the zone has been dropped from the cache, it is deleted from
                            // the active document through DocumentUtils.
                            DocumentUtils.DeleteElement(uiApp.ActiveUIDocument.Document, z);
                        }
                    }
                }
            }

            // The grid's DataSource is read as a DataTable so that the moved rows can show their
            // new zone name without reloading element data.
            var dTable = (bidBrowser.dataGridView.DataSource as DataTable);
            if (dTable.Columns.Contains("Zone Name") || dTable.Columns.Contains("Zone"))
            {
                System.Collections.Generic.List<DataRow> rows = new System.Collections.Generic.List<DataRow>();
                foreach (var row in selectedRows)
                {
                    DataRow dataRow = null;
                    // A grid bound through a DataView gives DataRowView items rather than DataRow
                    // items, so both kinds are turned into the underlying DataRow.
                    if (row.DataBoundItem is DataRow)
                    {
                        dataRow = row.DataBoundItem as DataRow;
                    }
                    else
                    {
                        dataRow = (row.DataBoundItem as DataRowView).Row;
                    }
                    rows.Add(dataRow);
                }

                // These flags record which zone columns were unlocked here, so that those columns
                // can be set back afterwards.
                var changedZonName = false;
                var changedZon = false;
                if (dTable.Columns.Contains("Zone Name"))
                {
                    // SetField throws on a read-only column, so the zone columns are made writable
                    // before any rows are written.
                    dTable.Columns["Zone Name"].ReadOnly = false;
                    changedZonName = true;
                }
                if (dTable.Columns.Contains("Zone"))
                {
                    dTable.Columns["Zone"].ReadOnly = false;
                    changedZon = true;
                }
                // An exception while writing stops the loop and is ignored. Rows after the failing
                // one keep their old zone text.
                try
                {
                    foreach (var row in rows)
                    {
                        if (dTable.Columns.Contains("Zone Name"))
                        {
                            row.SetField("Zone Name", zone.Name);
                        }

                        if (dTable.Columns.Contains("Zone"))
                        {
                            row.SetField("Zone", zone.Name);
                        }
                    }
                }
                catch
                {

                }
                if (dTable.Columns.Contains("Zone Name"))
                {
                    if (changedZonName)
                    {
                        dTable.Columns["Zone Name"].ReadOnly = true;
                    }
                }
                if (dTable.Columns.Contains("Zone"))
                {
                    if (changedZon)
                    {
                        dTable.Columns["Zone"].ReadOnly = false;
                    }
                }


            }
            // AcceptChanges marks the edited rows as unchanged. Assigning the table again makes
            // the grid bind to it once more and show the new values.
            dTable.AcceptChanges();
            bidBrowser.dataGridView.DataSource = dTable;
            return true;
        }

        /// <summary>
        /// Creates a zone with the given name and moves all selected spaces into it. The first
        /// selected row decides the level and phase of the new zone. NewZone changes the model, so
        /// Revit requires an open transaction around this call.
        /// </summary>
        private void ChangeSpaceZone(string newZoneName)
        {
            var selectedRows = bidBrowser.dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct().ToList();
            if (selectedRows.Count > 0)
            {
                // Only the first selected row is read to place the zone. The other selected spaces
                // are still moved by ChangeSpaceZone(Zone), whatever their level.
                var aRow = selectedRows.First();
                ElementId elemId = null;
                Space sp = null;
                if (bidBrowser.dataGridView.Columns.Contains("AGAElementHid"))
                {
                    if (!(aRow.Cells["AGAElementHid"].Value is System.DBNull))
                    {
                        var elemInfo = (ElementInfoCS)aRow.Cells["AGAElementHid"].Value;
                        if (elemInfo.Element != null)
                        {
                            sp = elemInfo.Element as Space;
                            elemId = elemInfo.Element.Id;
                        }
                    }
                    else
                    {
                        // If the first row's hidden cell is DBNull, nothing is created, even when
                        // other selected rows hold spaces.
                        return;
                    }
                }

                if (sp != null)
                {
                    // The space's ROOM_PHASE parameter gives the phase id, so the new zone is
                    // created in the same phase as that space.
                    elemId = sp.GetParameter(BuiltInParameter.ROOM_PHASE).AsElementId();
                    var phase = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, elemId) as Phase;

                    var zone = uiApp.ActiveUIDocument.Document.Create.NewZone(LevelUtils.Level(sp), phase);
                    zone.Name = newZoneName;
                    // The zone is cached only when no cached zone already has this name. For
                    // example, with "Z1" already cached, a second zone named "Z1" is still created
                    // and used but does not go into the cache.
                    if (!Zones.Any(x => x.Name == newZoneName))
                    {
                        Zones.Add(zone);
                    }

                    // If the move fails, the new zone stays in the document and the user is shown
                    // a message.
                    var res = ChangeSpaceZone(zone);
                    if (!res)
                    {
                        MessageBox.Show("Unexpected Error Ocuured. Pleas try again.");
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when at least one handler is attached to the AfterSelectParameters event.
        /// </summary>
        public bool IsAfterSelectParametersDefined()
        {
            if (this.AfterSelectParameters == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Goes through _allElements and returns the elements whose category's integer id equals
        /// catId. Null entries and elements without a category are left out.
        /// </summary>
        public List<Autodesk.Revit.DB.Element> GetAllElementsAsElementsForCategory(int catId)
        {
            List<Autodesk.Revit.DB.Element> selList = new List<Autodesk.Revit.DB.Element>();
            foreach (var l in _allElements)
            {
                if (l != null)
                {
                    if (l.Element != null)
                    {
                        // Any exception while reading an element's Id or Category is swallowed,
                        // and that element is simply left out of the result.
                        try
                        {
                            var swElemId = l.Element.Id;

                            if (l.Element.Category != null)
                            {
                                if (l.Element.Category.Id.IntegerValue == catId)
                                {
                                    selList.Add(l.Element);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            return selList;
        }

        /// <summary>
        /// Filters the result of GetSelectedElements by category id. Elements with no category are
        /// never included.
        /// </summary>
        public List<Autodesk.Revit.DB.Element> GetSelectedElementsCategory(int catId)
        {
            var selEls = GetSelectedElements();
            var selList = new List<Autodesk.Revit.DB.Element>();
            foreach (var el in selEls)
            {
                if (el.Category != null)
                {
                    if (el.Category.Id.IntegerValue == catId)
                    {
                        selList.Add(el);
                    }
                }
            }

            return selList;
        }

        /// <summary>
        /// Turns the ElementInfoCS wrappers into their Revit elements, skipping null wrappers and
        /// wrappers that hold no element.
        /// </summary>
        public List<Autodesk.Revit.DB.Element> GetAllElementsAsElements()
        {
            List<Autodesk.Revit.DB.Element> selList = new List<Autodesk.Revit.DB.Element>();
            foreach (var l in _allElements)
            {
                if (l != null)
                {
                    if (l.Element != null)
                    {
                        selList.Add(l.Element);
                    }
                }
            }
            return selList;
        }

        /// <summary>
        /// Adds the parameter only when selectedParameters exists and has no entry with this name.
        /// The parameter is appended to the list from LoadSelectedParameters and saved again. Its
        /// name is recorded in _addedSelectedParametersByCommans so ButtonCancelClicked can remove
        /// it. If LoadSelectedParameters returns null, the name goes into selectedParameters but is
        /// neither saved nor recorded.
        /// </summary>
        public void AddToSelectedParameters(ParameterInfo p)
        {
            if (selectedParameters != null)
            {
                if (!selectedParameters.Any(x => x == p.Name))
                {
                    selectedParameters.Add(p.Name);

                    var currParams = LoadSelectedParameters();
                    if (currParams != null)
                    {
                        currParams.Add(p);

                        AddToSelectedParametersInfoList(p);

                        this.SaveSelectedParameters(currParams);

                        if (_addedSelectedParametersByCommans == null)
                        {
                            _addedSelectedParametersByCommans = new List<string>();
                        }

                        if (!_addedSelectedParametersByCommans.Any(x => x == p.Name))
                        {
                            _addedSelectedParametersByCommans.Add(p.Name);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Works like the ParameterInfo overload, but the name must first be found in
        /// allParameters. For a missing key, FirstOrDefault returns the default pair with a null
        /// Value, and nothing changes.
        /// </summary>
        public void AddToSelectedParameters(string parameterName)
        {
            if (selectedParameters != null)
            {
                if (!selectedParameters.Any(x => x == parameterName))
                {
                    var existed = allParameters.FirstOrDefault(x => x.Key == parameterName);
                    if (existed.Value != null)
                    {
                        selectedParameters.Add(parameterName);

                        var currParams = LoadSelectedParameters();
                        if (currParams != null)
                        {
                            currParams.Add(existed.Value);

                            AddToSelectedParametersInfoList(existed.Value);

                            this.SaveSelectedParameters(currParams);

                            if (_addedSelectedParametersByCommans == null)
                            {
                                _addedSelectedParametersByCommans = new List<string>();
                            }

                            if (!_addedSelectedParametersByCommans.Any(x => x == parameterName))
                            {
                                _addedSelectedParametersByCommans.Add(parameterName);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Undoes the additions recorded in _addedSelectedParametersByCommans. Each recorded name
        /// that is still selected and known in allParameters is removed from selectedParameters and
        /// from the saved list. The list is then saved once. Names that are not in allParameters
        /// are skipped.
        /// </summary>
        internal void ButtonCancelClicked()
        {
            if (_addedSelectedParametersByCommans != null)
            {
                if (_addedSelectedParametersByCommans.Count > 0)
                {
                    var currParams = LoadSelectedParameters();

                    foreach (var parameterName in _addedSelectedParametersByCommans)
                    {
                        if (selectedParameters != null)
                        {
                            if (selectedParameters.Any(x => x == parameterName))
                            {
                                var existed = allParameters.FirstOrDefault(x => x.Key == parameterName);
                                if (existed.Value != null)
                                {
                                    selectedParameters.Remove(parameterName);

                                    if (currParams != null)
                                    {
                                        // The index of the first ParameterInfo with this name is
                                        // found and removed. For example, in [A, B, C], removing B
                                        // stops with ind at 1. When nothing matches, found stays
                                        // false and nothing is removed.
                                        var ind = -1;
                                        var found = false;
                                        foreach (var t in currParams)
                                        {
                                            ind++;
                                            if (t.Name == parameterName)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (found)
                                        {
                                            currParams.RemoveAt(ind);
                                        }
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }

                        }
                    }
                    this.SaveSelectedParameters(currParams);
                }
            }
        }

        /// <summary>
        /// Returns the distinct names of the columns that own the selected cells, in the order they
        /// first appear in SelectedCells.
        /// </summary>
        internal List<string> GetSelectedColumnsNames()
        {
            var selectedNames = new List<string>();
            var _selectedColumns = bidBrowser.dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningColumn).Distinct();
            foreach (var c in _selectedColumns)
            {
                selectedNames.Add(c.Name);
            }
            return selectedNames;
        }
        /// <summary>
        /// Adds the parameter only when no entry with the same Name is present. Any exception,
        /// including one from an unset list, is ignored.
        /// </summary>
        public void AddToSelectedParametersInfoList(ParameterInfo p)
        {
            try
            {
                if (!_selectedParametersInfoList.Any(x => x.Name == p.Name))
                {
                    _selectedParametersInfoList.Add(p);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refills only the named columns of the existing DataTable, without rebuilding the rows.
        /// When resetFilter is false, the method returns right after the refill and skips
        /// reinitialising the grid, raising AfterSelectParameters and the final Refresh. Otherwise
        /// it reinitialises the grid with the table and puts back the visible rows, sort, filters
        /// and saved grid layout.
        /// </summary>
        public void RefreshDataLIGHT(string parameterName, List<string> parameterNames = null, bool regenerate = true, bool resetFilter = true, bool getParameterFromType = false, bool letUpdateCategoryComboBoxWithList = false, bool restoreCategory = true)
        {
            try
            {
                if (regenerate)
                {
                    DocumentRefreshUtils.RegenerateDocument(uiApp.ActiveUIDocument.Document);
                }

                // The grid's layout is captured before anything changes, so that RestoreState can
                // apply it again at the end.
                var dgState = new DataGridViewState(bidBrowser.dataGridView);

                var dataTable = bidBrowser._dataTable;

                // A null or empty parameterNames refills only parameterName. A non-empty list
                // makes the method ignore parameterName. Each name in the list is refilled on its
                // own, and a name that fails is skipped.
                if (parameterNames == null || (parameterNames != null && parameterNames.Count == 0))
                {
                    ElementsToDataTable.RefillColumn(ref dataTable, parameterName, getParameterFromType);
                }
                else
                {
                    foreach (var p in parameterNames)
                    {
                        try
                        {
                            ElementsToDataTable.RefillColumn(ref dataTable, p, getParameterFromType);
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
                if (!resetFilter)
                {
                    return;
                }
                // The sort and filter lists are copied before Init and assigned back after it, so
                // the grid ends up sorted and filtered as it was before the refresh.
                var rowFilter = new List<KeyValue>();
                if (bidBrowser.RowFilter != null)
                {
                    rowFilter.AddRange(bidBrowser.RowFilter);
                }

                var sort = new List<string>();
                if (bidBrowser.Sort != null)
                {
                    sort.AddRange(bidBrowser.Sort);
                }

                var rowFilterGrid = new List<KeyValue>();
                if (bidBrowser.RowFilterGrid != null)
                {
                    rowFilterGrid.AddRange(bidBrowser.RowFilterGrid);
                }

                // The elements currently visible in the grid are recorded, so that filtering after
                // Init shows the same rows.
                var selectedElementsFromCurrentGridView = GetCurrentGridViewRows();

                this.bidBrowser.Init(uiApp, dataTable, this.selectedParameters, this.controler, _allElements, _allDocuments);
                this.bidBrowser.RowCountChanged += SetRowsCountCallBack;

                this.bidBrowser.AfterConfigure += bidBrowser.FillMoreElementInfoIfNeeded;

                // The element manager is created once and reused by later refreshes. The restore
                // step below uses it, so it must exist before that step.
                if (_bem == null)
                {
                    this._bem = new BidBrowserElementManagerModify2(this.bidBrowser, "AGAElementHid", this.uiApp, this.pnDynamicSection);
                    this._bem.GenerateElementSelectionFunction();
                }

                if (selectedElementsFromCurrentGridView != null && selectedElementsFromCurrentGridView.Count > 0)
                {
                    // Only rows whose hidden ElementInfoCS appears in the earlier visible list are
                    // kept. Contains relies on ElementInfoCS equality.
                    this.bidBrowser.FilterRows(a => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"]));
                }

                SetRowsCountCallBack(bidBrowser.dataGridView.Rows.Count, null);

                bidBrowser.Sort = sort;
                bidBrowser.RowFilter = rowFilter;
                bidBrowser.RowFilterGrid = rowFilterGrid;

                bidBrowser.CollectUiData();
                bidBrowser.SetUiData();

                try
                {
                    // _deleteCompleted is false while the saved grid layout is restored and true
                    // again before the manager's column handler is run by hand. Any failure in
                    // this block is ignored.
                    _bem._deleteCompleted = false;
                    dgState.RestoreState(bidBrowser.dataGridView);
                    _bem._deleteCompleted = true;
                    _bem._bidBrowser_AfterSelectColumns(null, null);
                }
                catch
                {

                }
            }
            catch
            {

            }

            // Subscribers of AfterSelectParameters are notified even when the refresh above
            // failed, and their exceptions are ignored.
            try
            {
                if (this.AfterSelectParameters != null)
                {
                    this.AfterSelectParameters(null, null);
                }
            }
            catch
            {

            }
            bidBrowser.dataGridView.Refresh();
        }

        /// <summary>
        /// Rebuilds all grid data through RefreshAllData while a progress bar is shown, and keeps
        /// the user's sort, filters and layout. The rows visible before are shown again unless
        /// newElementsCreated is true. The progress bar is hidden at the end only if it is still
        /// showing.
        /// </summary>
        public void RefreshDataHEAVY(bool newElementsCreated = false, bool refreshElementInfo = false)
        {
            Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("globalCaptionProceedingData"), true);
            try
            {
                var selectedElementsFromCurrentGridView = GetCurrentGridViewRows();

                var dgState = new DataGridViewState(bidBrowser.dataGridView);

                var rowFilter = new List<KeyValue>();
                if (bidBrowser.RowFilter != null)
                {
                    rowFilter.AddRange(bidBrowser.RowFilter);
                }

                var sort = new List<string>();
                if (bidBrowser.Sort != null)
                {
                    sort.AddRange(bidBrowser.Sort);
                }

                var rowFilterGrid = new List<KeyValue>();
                if (bidBrowser.RowFilterGrid != null)
                {
                    rowFilterGrid.AddRange(bidBrowser.RowFilterGrid);
                }

                // The loop runs at most twice. If filtering to the earlier rows leaves the grid
                // empty, for example because all five rows shown before were deleted, the earlier
                // list is cleared and the data is rebuilt without a row filter.
                bool stepForward = false;
                while (true)
                {
                    RefreshAllData(refreshElementInfo);
                    // این شرط تعیین کننده این هست که آیا بعد از ایجاد ایتم جدید آیا میبایست در قسمت گرید ویوز نمایش داده شود یا خیر
                    if (!newElementsCreated)
                    {
                        if (selectedElementsFromCurrentGridView != null && selectedElementsFromCurrentGridView.Count > 0)
                        {
                            this.bidBrowser.FilterRows(a => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"]));
                        }
                    }
                    // The loop ends after the first pass when rows remain. It always ends after
                    // the second pass, because stepForward is set by then.
                    if (stepForward || bidBrowser.dataGridView.RowCount != 0)
                    {
                        break;
                    }
                    stepForward = true;
                    selectedElementsFromCurrentGridView.Clear();
                }

                SetRowsCountCallBack(bidBrowser.dataGridView.Rows.Count, null);

                bidBrowser.Sort = sort;
                bidBrowser.RowFilter = rowFilter;
                bidBrowser.RowFilterGrid = rowFilterGrid;

                bidBrowser.CollectUiData();
                bidBrowser.SetUiData();

                try
                {
                    _bem._deleteCompleted = false;
                    dgState.RestoreState(bidBrowser.dataGridView);
                    _bem._deleteCompleted = true;
                    _bem._bidBrowser_AfterSelectColumns(null, null);
                }
                catch
                {

                }


                bidBrowser.dataGridView.Refresh();
            }
            catch
            {

            }

            try
            {
                if (this.AfterSelectParameters != null)
                {
                    this.AfterSelectParameters(null, null);
                }
            }
            catch
            {

            }
            if (Ac.ProgressBar.Progress.IsShown) { Ac.ProgressBar.Progress.Hide(); }

        }



        /// <summary>
        /// Takes a snapshot into a new Modify2State: the visible elements, the grid layout, and
        /// copies of the sort and filter lists. RestoreFormState applies this snapshot again
        /// without reloading data.
        /// </summary>
        public void StoreFormState()
        {
            this._formState = new Modify2State();

            var selectedElementsFromCurrentGridView = GetCurrentGridViewRows();

            var dgState = new DataGridViewState(bidBrowser.dataGridView);

            var rowFilter = new List<KeyValue>();
            if (bidBrowser.RowFilter != null)
            {
                rowFilter.AddRange(bidBrowser.RowFilter);
            }

            var sort = new List<string>();
            if (bidBrowser.Sort != null)
            {
                sort.AddRange(bidBrowser.Sort);
            }

            var rowFilterGrid = new List<KeyValue>();
            if (bidBrowser.RowFilterGrid != null)
            {
                rowFilterGrid.AddRange(bidBrowser.RowFilterGrid);
            }

            _formState.dgState = dgState;
            _formState.RowFilter = rowFilter;
            _formState.RowFilterGrid = rowFilterGrid;
            _formState.selectedElementsFromCurrentGridView = selectedElementsFromCurrentGridView;
            _formState.Sort = sort;
        }

        /// <summary>
        /// Expects StoreFormState to have run before. If _formState is null, the exception is
        /// thrown inside the try, swallowed by the catch, and nothing is restored. The same order
        /// as in the refresh methods is used: row filter, sort and filters, UI data, then grid
        /// layout.
        /// </summary>
        public void RestoreFormState()
        {

            try
            {
                if (_formState.selectedElementsFromCurrentGridView != null && _formState.selectedElementsFromCurrentGridView.Count > 0)
                {
                    this.bidBrowser.FilterRows(a => _formState.selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"]));
                }

                SetRowsCountCallBack(bidBrowser.dataGridView.Rows.Count, null);

                bidBrowser.Sort = _formState.Sort;
                bidBrowser.RowFilter = _formState.RowFilter;
                bidBrowser.RowFilterGrid = _formState.RowFilterGrid;

                bidBrowser.CollectUiData();
                bidBrowser.SetUiData();

                _formState.dgState.RestoreState(bidBrowser.dataGridView);

                bidBrowser.dataGridView.Refresh();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the distinct Category values of _allElements. Distinct runs lazily inside the
        /// try, so an exception part-way through returns the names gathered up to that point.
        /// </summary>
        public List<string> GetAllElementsCategoriesNames()
        {
            List<string> names = new List<string>();
            IEnumerable<string> uniqueCat;
            try
            {
                uniqueCat = this._allElements.Select(item => item.Category).Distinct();
                foreach (var cat in uniqueCat)
                {
                    names.Add(cat);
                }
            }
            catch (Exception e)
            {
            }
            return names;
        }

        /// <summary>
        /// Returns the _selectedCategories list itself, so callers and this control share the same
        /// instance.
        /// </summary>
        public List<Category> GetSelectedCategories()
        {
            return this._selectedCategories;
        }

        /// <summary>
        /// Replaces _allElements with the given list itself. A later RefreshData(Category) clears
        /// and refills that same list.
        /// </summary>
        public void SetAllElememts(List<ElementInfoCS> newWallElements)
        {
            this._allElements = newWallElements;
        }

        /// <summary>
        /// Fills _allElements again with every non-type element of the category from each document
        /// in _allDocuments. Elements from a document whose PathName differs from the active
        /// document's are marked ReadOnly.
        /// </summary>
        public void RefreshData(Category category)
        {
            var selectedElementsFromCurrentGridView = GetCurrentGridViewRows();
            _allElements.Clear();

            foreach (var doc in _allDocuments)
            {
                FilteredElementCollector l = new FilteredElementCollector(doc);

                foreach (var e in l.OfCategoryId(category.Id).WhereElementIsNotElementType())
                {
                    ElementInfoCS newElem = new ElementInfoCS(e, true);
                    if (uiApp.ActiveUIDocument.Document.PathName != doc.PathName)
                    {
                        newElem.ReadOnly = true;
                    }
                    _allElements.Add(newElem);
                }
            }

            // newElementsCreated is true, so RefreshDataHEAVY does not narrow the grid to the rows
            // shown before, and all newly collected elements are listed.
            RefreshDataHEAVY(true, false);
        }

    }
}
