/*
 * Hosts the element browser grid for the Modify2 form: it builds and tidies the grid's context
 * menu, lets the user create a shared parameter bound to the categories of the selected elements,
 * writes edited grid cells back to Revit parameters, and shades cells that are read-only or not
 * schedulable. Menu items are created once in InitalizeMenuItems and re-evaluated on every Opening
 * event, after which three passes hide separators that would look redundant. Work that touches the
 * document is dispatched through TaskExecutor, and a transaction of its own is opened only when
 * the host form is modeless or a flag asks for one. The shared allParameters dictionary is filled
 * by the AddToAllParametersIfNeeded overloads, each of which then refreshes the cached schedulable
 * fields.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.UnitUtilities.HelperUtilities;
using BelveTra.ElementExtentions;
using BelveTra.Revit.WPFStyles;
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Panel = System.Windows.Forms.Panel;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Ac.Mui;
using System.Diagnostics;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using System.IO;
using System.Dynamic;
using BelveTra.Revit.Extentions.Common.Controls.Modify2;
using BelveTra.Revit.WPFStyles.WPFSyleSelectorPopup;
using System.ComponentModel;
using BelveTra.GeometryAnalyzer;
using BelveTra.Geometry;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class ElementBrowserModify2 : UserControl
    {
        #region Fields

        /// <summary>
        /// Created in InitalizeMenuItems whether or not IncludeCopy is set, but added to the grid
        /// menu and wired to a handler only when it is.
        /// </summary>
        protected ToolStripMenuItem miCopy;
        /// <summary>
        /// Always created, even when IncludePaste keeps it out of the menu, so
        /// GridContextMenu_Opening can set Enabled on it without a null check.
        /// </summary>
        protected ToolStripMenuItem miPaste;
        /// <summary>
        /// May stay null; GridContextMenu_Opening checks for null and prepares the selection for
        /// defining connections only when this item exists.
        /// </summary>
        protected ToolStripMenuItem miDefineConnections;
        /// <summary>
        /// Always created; its Click handler is chosen once, at initialization, from
        /// MultiConfigurationController2.includeFormulasForCalculatingValue, so changing that flag
        /// later does not switch handlers.
        /// </summary>
        public ToolStripMenuItem miCalculateValue;
        public ToolStripMenuItem menuItemCopyValue;
        /// <summary>
        /// Built and placed by InitializeCreateSharedParametersMenuItem; its click runs
        /// menuItemCreateSharedParameters_Click_Task.
        /// </summary>
        public ToolStripMenuItem menuItemCreateSharedParameters;


        public Modify2State _formState;

        private List<ElementInfoCS> allElements; //all elements that are avaible for the current configuraton
        public HashSet<ElementInfoCS> selectedElements;

        /// <summary>
        /// Keyed by parameter name; the AddToAllParametersIfNeeded overloads never replace an
        /// existing key, so the first ParameterInfo stored under a name is kept.
        /// </summary>
        public Dictionary<string, ParameterInfo> allParameters;
        /// <summary>
        /// During cell formatting an entry is matched to a grid column by ParameterInfo.Name; the
        /// dictionary key is not used there.
        /// </summary>
        public Dictionary<string, ParameterInfo> groupingParameters; //all grouping parameters avaible for the current configuraton
        public HashSet<string> hiddenColumns;
        public List<string> hiddenColumns4BimTree;
        public HashSet<string> HiddenParameters;
        public Dictionary<string, ParameterInfo> commonParameters;
        public DataTable _dataTable;

        public List<string> selectedParameters;

        /// <summary>
        /// Categories selected outside the Modify2 form (currently used by Room treelist selection)
        /// </summary>
        public List<Autodesk.Revit.DB.Category> assCategories;

        public List<string> _addedSelectedParametersByCommans;

        /// <summary>
        /// Used for Sales to specify Std. Bid Library location
        /// </summary>
        public string BidLibraryLocation;

        /// <summary>
        /// Stays null unless the host form is a MODIFY2_TEST with
        /// _createAdditionalMenuForDataReader set when InitalizeMenuItems runs.
        /// </summary>
        private ToolStripMenuItem menuItemShowGeneralParameterCreationForm;

        /// <summary>
        /// Its ActiveUIDocument.Document is the target of every parameter write, transaction and
        /// schedulable-field lookup in these methods.
        /// </summary>
        public UIApplication uiApp;
        public ElementInfoControler controler;

        /// <summary>
        /// All Doucments loaded in Revit
        /// </summary>
        public List<Document> _allDocuments;

        /// <summary>
        /// All elements avaible for the current configuraton
        /// </summary>
        public List<ElementInfoCS> _allElements;

        /// <summary>
        /// Categories selected for the current configuraton
        /// </summary>
        protected List<Category> _selectedCategories;

        /// <summary>
        /// Filename with parameter sets to be avaible in the configuration -> Parameters
        /// </summary>
        public string _specifiedParametersFileName;

        #region menu of DataGridView

        private ToolStripMenuItem miCreateBluePrint;
        /// <summary>
        /// Row index of top left coler of selected cell
        /// </summary>
        private int minRowIndex;
        /// <summary>
        /// Column index of top left coler of selected cell
        /// </summary>
        private int minColumnIndex;

        /// <summary>
        /// Paste is enabled only while this list is non-null and exactly one grid cell is selected.
        /// </summary>
        private List<DataGridViewCell> cells;

        /// <summary>
        /// Only used for BlueInvoice Form. When the command Copy Parameters to Elements executed, the selection of the Blueinvoice table need to reselected because it disappears after excecusion of copy selected parameters values to elements
        /// </summary>
        protected HashSet<ElementInfoCS> selectedElementsFromCurrentGridView;

        #endregion

        /// <summary>
        /// Owns the DataGridView and GridContextMenu that every method here reads and changes.
        /// </summary>
        public BidBrowserModify2 bidBrowser;
        public Panel pnDynamicSection123;
        public TableLayoutPanel tableLayoutPanel1;
        public Label labelNumberOfRows;
        public Label labelNumberOfRowsValue;
        public TableLayoutPanel tlpTop;
        public Label labelElementGrouping;
        public Panel pnDynamicSection;

        #endregion

        #region Context Menu

        /// <summary>
        ///Initialize the menu
        /// </summary>
        protected virtual void GridContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Define Connection is optional; when its item exists the current selection is checked
            // and stored each time the menu opens.
            if (miDefineConnections != null)
            {
                PrepareElementsForDefineConnection();
            }
            // Re-evaluated on every opening because the grid selection can change between
            // openings.
            miPaste.Enabled = SetMenuItemPaste();

            // The same flag drives both Calculate Value and Copy Value; SetMenuItemCalculateValue
            // returns true unconditionally, so both are always enabled here.
            bool enabled = SetMenuItemCalculateValue();
            miCalculateValue.Enabled = enabled;

            if (menuItemCopyValue != null)
            {
                menuItemCopyValue.Enabled = enabled;
            }

            // The separator is inserted at most once, because aded stays set afterwards; while no
            // item named miCalculateValue exists (IncludeCalculateValue false), the lookup is
            // simply repeated on each opening.
            if (!aded)
            {
                if (bidBrowser.GridContextMenu.Items.ContainsKey("miCalculateValue"))
                {
                    int i = bidBrowser.GridContextMenu.Items.IndexOfKey("miCalculateValue");
                    bidBrowser.GridContextMenu.Items.Insert(i, new ToolStripSeparator());
                    aded = true;
                }
            }

            // The passes only set Visible to false and remove nothing, so indexes stay stable
            // between them; nothing here sets Visible back to true, so a separator hidden once
            // stays hidden on later openings.
            RemoveFirstRedundantSeparator();
            RemoveDoubleSeparators();
            RemoveLastRedundantSeparator();
        }


        /// <summary>
        /// Hides a leading separator: either the first item itself, or the first separator when no
        /// item before it is Available. Available is false for hidden items, so for [Copy(hidden),
        /// separator, Paste] the backward scan finds nothing visible and the separator at index 1
        /// is hidden. Any exception, such as indexing an empty menu, is swallowed and leaves the
        /// menu as it was.
        /// </summary>
        private void RemoveFirstRedundantSeparator()
        {
            try
            {
                if (bidBrowser.GridContextMenu.Items[0] is ToolStripSeparator)
                {
                    bidBrowser.GridContextMenu.Items[0].Visible = false;
                }
                else
                {
                    bool further = true;
                    int index = GuiControlUtils.GetFirstMenuSeparatorIndex(bidBrowser.GridContextMenu.Items);
                    // Walks backwards from just above the first separator; one Available item is
                    // enough to keep the separator.
                    for (int i = index - 1; i >= 0; i--)
                    {
                        if (bidBrowser.GridContextMenu.Items[i].Available)
                        {
                            further = false;
                            break;
                        }
                    }
                    if (further)
                    {
                        bidBrowser.GridContextMenu.Items[index].Visible = false;
                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Mirror of RemoveFirstRedundantSeparator for the end of the menu: hides the last item if
        /// it is a separator, or the last separator when no item after it is Available. For [Copy,
        /// separator, Paste(hidden)] the forward scan finds nothing visible, so the separator is
        /// hidden. Exceptions are swallowed.
        /// </summary>
        public void RemoveLastRedundantSeparator()
        {
            try
            {
                if (bidBrowser.GridContextMenu.Items[bidBrowser.GridContextMenu.Items.Count - 1] is ToolStripSeparator)
                {
                    bidBrowser.GridContextMenu.Items[bidBrowser.GridContextMenu.Items.Count - 1].Visible = false;
                }
                else
                {
                    bool further = true;
                    int index = GuiControlUtils.GetLastMenuSeparatorIndex(bidBrowser.GridContextMenu.Items);
                    // Scans forward from the item after the last separator to the end of the menu.
                    for (int i = index + 1; i < bidBrowser.GridContextMenu.Items.Count; i++)
                    {
                        if (bidBrowser.GridContextMenu.Items[i].Available)
                        {
                            further = false;
                            break;
                        }
                    }
                    if (further)
                    {
                        bidBrowser.GridContextMenu.Items[index].Visible = false;
                    }

                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Hides a separator when the next separator follows it with no Available ordinary item in
        /// between, so for [separator A, Copy(hidden), separator B, Paste] separator A is hidden
        /// and B is kept. Hidden non-separator items are skipped during the scan, which stops at
        /// the first visible ordinary item. The outer loop stops one short of the end because the
        /// last item has nothing after it.
        /// </summary>
        public void RemoveDoubleSeparators()
        {
            try
            {
                for (int i = 0; i < bidBrowser.GridContextMenu.Items.Count - 1; i++)
                {
                    if (bidBrowser.GridContextMenu.Items[i] is ToolStripSeparator)
                    {
                        for (int j = i + 1; j < bidBrowser.GridContextMenu.Items.Count; j++)
                        {
                            if (!(bidBrowser.GridContextMenu.Items[j] is ToolStripSeparator))
                            {
                                if (bidBrowser.GridContextMenu.Items[j].Available)
                                {
                                    break;
                                }
                            }
                            else if (bidBrowser.GridContextMenu.Items[j] is ToolStripSeparator)
                            {
                                // Only the earlier separator of a pair is hidden; the later one is
                                // kept so that one divider remains between groups.
                                bidBrowser.GridContextMenu.Items[i].Visible = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Checks, if the Item Menu Item "Calculate Value" is available
        /// </summary>
        /// <returns>always true</returns>
        private bool SetMenuItemCalculateValue()
        {
            return true;
        }

        #region Revit Parameter Creation

        /// <summary>
        /// Places the Create Shared Parameter item, preceded by a new separator, just above the
        /// item before menuItemSelectColumn; both inserts use index i - 1, so the separator,
        /// inserted second, lands above the new item. With menuItemSelectColumn at 5 the menu ends
        /// up as items 0-3, separator (4), new item (5), the former item 4 (6),
        /// menuItemSelectColumn (7). Without that key the new item is appended with no separator.
        /// </summary>
        private void InitializeCreateSharedParametersMenuItem()
        {
            menuItemCreateSharedParameters = new ToolStripMenuItem();
            menuItemCreateSharedParameters.Name = "menuItemCreateSharedParameters";
            menuItemCreateSharedParameters.Size = new System.Drawing.Size(203, 22);
            menuItemCreateSharedParameters.Text = Localization.GetString("globalCaptionCreateNewSharedParameter");

            if (bidBrowser.GridContextMenu.Items.ContainsKey("menuItemSelectColumn"))
            {
                int i = bidBrowser.GridContextMenu.Items.IndexOfKey("menuItemSelectColumn");

                bidBrowser.GridContextMenu.Items.Insert(i - 1, menuItemCreateSharedParameters);
                bidBrowser.GridContextMenu.Items.Insert(i - 1, new ToolStripSeparator());
            }
            else
            {
                bidBrowser.GridContextMenu.Items.Add(menuItemCreateSharedParameters);
            }

            menuItemCreateSharedParameters.Click += menuItemCreateSharedParameters_Click;
        }

        private void menuItemCreateSharedParameters_Click(object sender, EventArgs e)
        {
            // Runs the creation through TaskExecutor rather than inline in the click handler.
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCreateSharedParameters_Click_Task(sender, e), "");
        }

        /// <summary>
        /// Creates one shared parameter bound to every category of the selected elements and shows
        /// it in the grid; nothing happens when no categories are found or the dialog is not
        /// confirmed with a parameter. Failures are swallowed, and the finally block rolls back any
        /// transaction still open.
        /// </summary>
        public void menuItemCreateSharedParameters_Click_Task(object sender, EventArgs e)
        {
            List<Autodesk.Revit.DB.Category> categories = GetSelectedElementsCategories();

            if (categories != null)
            {
                if (categories.Count > 0)
                {
                    Transaction transaction = null;
                    try
                    {
                        try
                        {
                            // The grouped spec types and the already existing shared parameters
                            // are what the dialog offers and checks the new parameter against.
                            Dictionary<ForgeTypeId, Dictionary<string, ForgeTypeId>> specTypeIds = UnitTypeEnumerator.GetGroupedParameterTypesByUnitGroup(uiApp.ActiveUIDocument.Document);
                            Dictionary<string, SharedParameterInfo> existingSharedParameterInfos = SharedParameterInfo.GetExistingSharedParameters(uiApp.ActiveUIDocument.Document, false);

                            FormAddSharedParameter formAddSharedParameter = new FormAddSharedParameter(uiApp.ActiveUIDocument.Document, existingSharedParameterInfos, specTypeIds);

                            if (formAddSharedParameter.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                if (formAddSharedParameter.ParameterForCreation != null)
                                {
                                    // A transaction is started here only for a modeless host form;
                                    // for a modal form the creation runs without a transaction of
                                    // its own.
                                    Form frm = FindForm();
                                    if (!frm.Modal)
                                    {
                                        transaction = new Transaction(uiApp.ActiveUIDocument.Document);
                                        transaction.Start(Localization.GetString("globalCaptionCreateNewSharedParameter"));
                                    }

                                    // Defaults: the shared file in
                                    // SharedParameters.tools4RevitSharedFile and a group named
                                    // after the component display name, marked as the general
                                    // group.
                                    string file = SharedParameters.tools4RevitSharedFile;
                                    string group = AppDomainUtils.ConfigAppDomain.GetComponentDisplayName();
                                    bool generalGroup = true;

                                    bool useStorageSettings = false;
                                    try
                                    {
                                        if (formAddSharedParameter.Settings != null)
                                        {
                                            // Storage settings replace the defaults only when
                                            // UseGeneral is off, file and group are both non-blank
                                            // and the file exists on disk; any exception while
                                            // reading them leaves the defaults in place.
                                            if (!formAddSharedParameter.Settings.UseGeneral &&
                                                !string.IsNullOrWhiteSpace(formAddSharedParameter.Settings.File) &&
                                                !string.IsNullOrWhiteSpace(formAddSharedParameter.Settings.Group) &&
                                                System.IO.File.Exists(formAddSharedParameter.Settings.File))
                                            {
                                                file = formAddSharedParameter.Settings.File;
                                                group = formAddSharedParameter.Settings.Group;
                                                generalGroup = false;

                                                useStorageSettings = true;
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }


                                    Dictionary<string, SharedParameters.Definition> newParameterDefinitions = new Dictionary<string, SharedParameters.Definition>();


                                    //using ParameterInfo businessclass
                                    CategorySet cs = new CategorySet();
                                    // The set receives every category of the selection, so the new
                                    // parameter is bound to all of them at once.
                                    foreach (var categ in categories)
                                    {
                                        cs.Insert(categ);
                                    }
                                    // One definition keyed by the new name; the last argument is
                                    // the negation of the dialog's Instance flag.
                                    newParameterDefinitions[formAddSharedParameter.ParameterForCreation.Name] = new SharedParameters.Definition(formAddSharedParameter.ParameterForCreation.Name, formAddSharedParameter.ParameterForCreation.ParameterType, cs, formAddSharedParameter.ParameterForCreation.ParameterGroup, true, !formAddSharedParameter.ParameterForCreation.Instance);

                                    SharedParameters.CreateSharedParametersNew(uiApp.ActiveUIDocument.Document, file, group, newParameterDefinitions, false, generalGroup, useStorageSettings, true, false, false);

                                    // The storage type is derived from the loaded elements after
                                    // creation, so the grid can type the new column.
                                    formAddSharedParameter.ParameterForCreation.StorageType = ParameterInfo.GetStorageType(_allElements, formAddSharedParameter.ParameterForCreation);

                                    // Both lists are read from static members on SharedParameters
                                    // after the call; when both are blank nothing is committed, so
                                    // the finally block rolls back and no message or refresh
                                    // follows.
                                    string createdParameters = SharedParameters.CreatedParameters;
                                    string existingParameters = SharedParameters.ExistingParameters;

                                    if (!string.IsNullOrWhiteSpace(createdParameters) ||
                                        !string.IsNullOrWhiteSpace(existingParameters))
                                    {
                                        // Commits only a transaction that is still running, which
                                        // leaves nothing for the finally block to roll back.
                                        if (transaction != null)
                                        {
                                            if (transaction.GetStatus() == TransactionStatus.Started)
                                            {
                                                transaction.Commit();
                                            }
                                        }

                                        string message = string.Empty;

                                        // An empty list is shown as " - " followed by a newline so
                                        // each part of the message still has a line of its own,
                                        // e.g. "exist: -" when the parameter was new.
                                        if (string.IsNullOrEmpty(existingParameters))
                                        {
                                            existingParameters += " - \n";
                                        }
                                        message += string.Format(Localization.GetString("messageSharedParametersExist"), existingParameters);
                                        message += "\n";

                                        if (string.IsNullOrEmpty(createdParameters))
                                        {
                                            createdParameters += " - \n";
                                        }
                                        message += string.Format(Localization.GetString("messageSharedParametersCreatedNew"), createdParameters);

                                        if (!string.IsNullOrEmpty(message))
                                        {
                                            MessageBox.Show(message, AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                                        }

                                        //Make parameter visible
                                        AddToSelectedParameters(formAddSharedParameter.ParameterForCreation);

                                        //Set the parameter as selected to the browser
                                        AddToSelectedParametersInfoList(formAddSharedParameter.ParameterForCreation);

                                        // Runs only after the parameter has been added to both the
                                        // visible and the selected parameter lists.
                                        RefreshDataHEAVY(false, false);
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    finally
                    {
                        // Reached on success, on a swallowed failure and when no parameter was
                        // reported; a transaction still in the Started state here is rolled back,
                        // so partial work is never committed.
                        if (transaction != null)
                        {
                            if (transaction.GetStatus() == TransactionStatus.Started)
                            {
                                transaction.RollBack();
                            }
                        }
                    }
                }
            }
        }




        /// <summary>
        /// This Method checks add and inserts a new "ParameterInfo" of parameterName or pi into the "allParameters" Dictionary
        /// </summary>
        public void AddToAllParametersIfNeeded(string parameterName, ParameterInfo pi)
        {
            // Adds pi only when the name is absent and pi is non-null; the schedulable-field
            // refresh below runs in every case.
            var t = allParameters.Any(x => x.Key == parameterName);
            if (!t)
            {
                if (pi != null)
                {
                    allParameters.Add(parameterName, pi);
                }
            }

            RefreshSchedulableFieldsIfNeeded();
        }

        #endregion

        /// <summary>
        /// Wires the Opening handler and builds the Copy, Paste, Copy Value and Calculate Value
        /// items, each added to the menu only when its Include flag is set. The menu must already
        /// contain an item named menuItemChangeValue, because the indexer returns null for an
        /// unknown key and setting Text on it would throw.
        /// </summary>
        private void InitalizeMenuItems()
        {
            bidBrowser.GridContextMenu.Opening += GridContextMenu_Opening;
            bidBrowser.GridContextMenu.Items["menuItemChangeValue"].Text = Localization.GetString("menuItemChangeSelectedParameters");

            // Items are created even when they stay out of the menu, so later code can set Enabled
            // and ShortcutKeys without null checks.
            miCopy = new ToolStripMenuItem();
            miCopy.Name = "miCopy";
            miCopy.Size = new System.Drawing.Size(203, 22);
            miCopy.Text = Localization.GetString("menuItemCopy");
            if (IncludeCopy)
            {
                miCopy.Click += miCopy_Click;
                miCopy.ShortcutKeys = Keys.C | Keys.Control;
                bidBrowser.GridContextMenu.Items.Add(miCopy);
            }
            miPaste = new ToolStripMenuItem();
            miPaste.Name = "miPaste";
            miPaste.Size = new System.Drawing.Size(203, 22);
            miPaste.Text = Localization.GetString("menuItemPaste");
            if (IncludePaste)
            {
                miPaste.Click += miPaste_Click;
                miPaste.ShortcutKeys = Keys.V | Keys.Control;
                bidBrowser.GridContextMenu.Items.Add(miPaste);
            }

            menuItemCopyValue = new ToolStripMenuItem();
            menuItemCopyValue.Name = "menuItemCopyValue";
            menuItemCopyValue.Size = new System.Drawing.Size(203, 22);
            menuItemCopyValue.Text = Localization.GetString("menuItemCopyValue");
            if (IncludeCopyValue)
            {
                menuItemCopyValue.Click += menuItemCopyValue_Click;

                bidBrowser.GridContextMenu.Items.Add(menuItemCopyValue);
            }

            miCalculateValue = new ToolStripMenuItem();
            miCalculateValue.Name = "miCalculateValue";
            miCalculateValue.Tag = "miCalculateValue";

            miCalculateValue.Size = new System.Drawing.Size(203, 22);
            miCalculateValue.Text = Localization.GetString("menuItemCalculateValue");
            if (IncludeCalculateValue)
            {
                // The handler is bound once here; reading the flag later has no effect on an item
                // already wired.
                if (!MultiConfigurationController2.includeFormulasForCalculatingValue)
                {
                    miCalculateValue.Click += miCalculateValue_Click_NEW;
                }
                else
                {
                    miCalculateValue.Click += miCalculateValue_Click_WithFormulasPersistance;
                }

                bidBrowser.GridContextMenu.Items.Add(miCalculateValue);
            }

            // Computed before the optional insert below, which places the extra item directly
            // after the first separator.
            int index = GuiControlUtils.GetFirstMenuSeparatorIndex(this.BidBrowser.GridContextMenu.Items);

            // FindForm returns null while the control has no parent form, in which case the cast
            // gives null and the extra menu item is not created.
            MODIFY2_TEST familyReader = this.FindForm() as MODIFY2_TEST;
            if (familyReader != null)
            {
                if (familyReader._createAdditionalMenuForDataReader)
                {
                    menuItemShowGeneralParameterCreationForm = new ToolStripMenuItem();

                    menuItemShowGeneralParameterCreationForm.Name = "menuItemShowGeneralParameterCreationForm";
                    menuItemShowGeneralParameterCreationForm.Size = new System.Drawing.Size(203, 22);
                    menuItemShowGeneralParameterCreationForm.Text = Localization.GetString("menuItemShowGeneralParameterCreationForm");
                    menuItemShowGeneralParameterCreationForm.Click += menuItemShowGeneralParameterCreationForm_Click;

                    this.BidBrowser.GridContextMenu.Items.Insert(index + 1, menuItemShowGeneralParameterCreationForm);
                }
            }
        }

        /// <summary>
        /// Stores the current grid selection for Define Connection only when
        /// ManageDefineConnectionActivation accepts it; otherwise the previously stored selection
        /// stays. The local variable shadows the field of the same name.
        /// </summary>
        private void PrepareElementsForDefineConnection()
        {
            HashSet<ElementInfoCS> selectedElements = GetSelectedElementInfoCSs();//<-- all selected elements
            if (ManageDefineConnectionActivation(selectedElements))
            {
                this.selectedElementsForDefineConnection = selectedElements;
            }
        }


        private bool SetMenuItemPaste()
        {
            // Example: with three cells selected, or before any cells list exists, Paste is
            // disabled.
            if (bidBrowser.DataGridView.SelectedCells.Count != 1 || cells == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #region DataGridValueChanged

        /// <summary>
        /// Shades a cell grey and makes it read-only when its column is not in the row's
        /// AGAElementHIDParameters set or the row's element is read-only, unless the column itself
        /// is already read-only. A grid column that is a grouping or selected parameter with no
        /// matching schedulable field then gets notSchedulableFieldColor, which can overwrite the
        /// grey. The first matching rule returns; any exception, such as a row without the hidden
        /// columns, leaves formatting as far as it got.
        /// </summary>
        public void DataGridView_CellFormattingSchedule(object sender, DataGridViewCellFormattingEventArgs e)
        {
            try
            {
                DataGridView dataGridView = ((DataGridView)sender);
                HashSet<string> hiddenParameters = ((HashSet<string>)dataGridView.Rows[e.RowIndex].Cells["AGAElementHIDParameters"].Value);
                ElementInfoCS elementInfoCS = ((ElementInfoCS)dataGridView.Rows[e.RowIndex].Cells["AGAElementHid"].Value);
                if ((!hiddenParameters.Contains(dataGridView.Columns[e.ColumnIndex].Name)
                    || elementInfoCS.ReadOnly)
                    && !dataGridView.Columns[e.ColumnIndex].ReadOnly)
                {
                    e.CellStyle.BackColor = System.Drawing.Color.LightGray;
                    dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
                }

                try
                {
                    if (bidBrowser.GroupFields.Contains(dataGridView.Columns[e.ColumnIndex].Name))
                    {
                        try
                        {
                            foreach (var kvp in groupingParameters)
                            {
                                if (kvp.Value.Name == dataGridView.Columns[e.ColumnIndex].Name)
                                {
                                    // A parameter counts as schedulable only if some cached field
                                    // has a valid ParameterId whose IntegerValue equals the
                                    // parameter's id.
                                    if (!_schedulableFields.Any(x => x.ParameterId != ElementId.InvalidElementId && x.ParameterId.IntegerValue == kvp.Value.ParameterId))
                                    {
                                        e.CellStyle.BackColor = notSchedulableFieldColor;
                                        return;
                                    }
                                    else
                                    {
                                        // Schedulable parameters that cannot be filtered in a
                                        // schedule get their own colour.
                                        if (GlobalConstantsBid.ScheduleNoFiltersparameters.Contains(kvp.Value.ParameterId))
                                        {
                                            e.CellStyle.BackColor = GlobalColorValues.NotFilterableSchedulaleFieldColor;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Selected parameters are checked only for schedulability; the no-filter
                    // colour applies to grouping columns alone.
                    foreach (ParameterInfo parInfo in SelectedParametersInfoList)
                    {
                        if (parInfo.Name == dataGridView.Columns[e.ColumnIndex].Name)
                        {
                            if (
                                !_schedulableFields.Any(
                                    x =>
                                        x.ParameterId != ElementId.InvalidElementId &&
                                        x.ParameterId.IntegerValue == parInfo.ParameterId))
                            {
                                e.CellStyle.BackColor = notSchedulableFieldColor;
                                return;
                            }
                        }
                    }
                }
                catch
                {
                }

            }
            catch
            {
            }

        }

        /// <summary>
        /// Builds the ParameterInfo from the first element only; with an empty list or when that
        /// element lacks the parameter, nothing is added, yet the refresh still runs.
        /// </summary>
        public void AddToAllParametersIfNeeded(string parameterName, List<Element> elements)
        {
            var t = allParameters.Any(x => x.Key == parameterName);
            if (!t)
            {
                if (elements.Count != 0)
                {
                    Parameter param = ParameterUtilsAc.GetParameter(elements[0], parameterName);
                    if (param != null)
                    {
                        ParameterInfo pi = new ParameterInfo(param, true);
                        allParameters.Add(parameterName, pi);
                    }
                }
            }

            RefreshSchedulableFieldsIfNeeded();
        }

        /// <summary>
        /// Keys by parameterInfo.Name and keeps any existing entry under that name; a null argument
        /// throws on the name lookup.
        /// </summary>
        public void AddToAllParametersIfNeeded(ParameterInfo parameterInfo)
        {
            var t = allParameters.Any(x => x.Key == parameterInfo.Name);
            if (!t)
            {
                allParameters.Add(parameterInfo.Name, parameterInfo);
            }

            RefreshSchedulableFieldsIfNeeded();
        }

        /// <summary>
        /// Reloads the cached schedulable fields, but only once a cache exists. The lookup runs
        /// inside a transaction that is started, committed empty, restarted and finally rolled
        /// back, so anything written to the document during the lookup is discarded. If the
        /// document already has an open transaction, Start throws, the failure is swallowed and the
        /// lookup still runs; a failed rollback is swallowed as well.
        /// </summary>
        private void RefreshSchedulableFieldsIfNeeded()
        {
            try
            {
                if (_schedulableFields != null)
                {
                    Transaction t = null;

                    try
                    {
                        t = new Transaction(uiApp.ActiveUIDocument.Document, "rollback");
                        t.Start();
                        t.Commit();
                        t.Start();
                    }
                    catch
                    {
                    }

                    try
                    {
                        // More than one selected category asks for fields with InvalidElementId,
                        // exactly one uses that category's id; with none, First throws, the
                        // exception is swallowed and the old cache stays.
                        if (SelectedCategories.Count > 1)
                        {
                            _schedulableFields = Migrate2013.Schedules.ScheduleManager.GetCategorySchedulableFields(uiApp.ActiveUIDocument.Document, ElementId.InvalidElementId);
                        }
                        else
                        {
                            _schedulableFields = Migrate2013.Schedules.ScheduleManager.GetCategorySchedulableFields(uiApp.ActiveUIDocument.Document, SelectedCategories.First().Id);
                        }
                    }
                    catch
                    {
                    }


                    try
                    {
                        t.RollBack();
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

        /// <summary>
        /// A modeless host form routes the write through TaskExecutor, while a modal one runs it
        /// directly. If the lookup or dispatch throws, for example because FindForm returned null,
        /// the write is run directly from the catch.
        /// </summary>
        public void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                Form frm = FindForm();
                if (!frm.Modal)
                {
                    TaskExecutor.ExecuteTaskModalOrModless(() => DataGridView_CellValueChangedTask(sender, e), "");
                }
                else
                {
                    DataGridView_CellValueChangedTask(sender, e);
                }
            }
            catch
            {
                DataGridView_CellValueChangedTask(sender, e);
            }
        }

        /// <summary>
        /// Writes the edited cell back to the Revit parameter named by the column, on the element
        /// held in the row. Header edits, rows that no longer exist, read-only elements, rows
        /// without an element and unknown parameters are ignored.
        /// </summary>
        public void DataGridView_CellValueChangedTask(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
            {
                //tried to change header contents
                return;
            }

            DataGridViewRow row = null;
            try
            {
                row = bidBrowser.DataGridView.Rows[e.RowIndex];
            }
            catch
            {
            }
            if (row == null)
            {
                return;
            }


            // The hidden AGAElementHid column carries the ElementInfoCS behind each row.
            ElementInfoCS elementInfoCS = (ElementInfoCS)row.Cells["AGAElementHid"].Value;
            if (elementInfoCS.ReadOnly)
            {
                return;
            }
            Element element = elementInfoCS.Element;

            // The column name doubles as the parameter name used for the lookup.
            string fieldName = bidBrowser.DataGridView.Columns[e.ColumnIndex].Name;

            if (element != null)
            {
                Parameter par = ParameterUtilsAc.GetParameter(element, fieldName);

                if (par != null)
                {
                    Transaction transaction = null;
                    Form frm = FindForm();
                    // A transaction is opened only for a modeless form or when
                    // TryToUseTransactionForChangeValue is set, and then only if the document is
                    // not already modifiable; otherwise the write relies on whatever transaction
                    // is already open.
                    if (!frm.Modal || TryToUseTransactionForChangeValue)
                    {
                        if (!uiApp.ActiveUIDocument.Document.IsModifiable)
                        {
                            transaction = TransactionUtilities.Start(uiApp.ActiveUIDocument.Document, frm.Text);
                        }
                    }

                    try
                    {
                        // A DBNull cell means the value was cleared: doubles are set to zero
                        // passed through the same unit conversion, integers to 0 except Yes/No,
                        // which is left unchanged, and strings to empty. Storage types not listed
                        // fall through both switches without a write.
                        if (!(row.Cells[e.ColumnIndex].Value is System.DBNull))
                        {
                            switch (par.StorageType)
                            {
                                case StorageType.Double:
                                    // The cell holds the value in display units;
                                    // Parameter_DUT_ToApi converts it to the API value for this
                                    // parameter. A cell whose value is not a boxed double makes
                                    // the cast throw, which rolls back below.
                                    double value = UnitsToApiConversionExtensionMethods.Parameter_DUT_ToApi((double)row.Cells[e.ColumnIndex].Value, par);
                                    par.Set(value);
                                    break;
                                case StorageType.Integer:
                                    // Yes/No parameters appear as checkbox cells, so true is
                                    // stored as 1 and false as 0.
                                    if (par.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                    {
                                        par.Set((bool)row.Cells[e.ColumnIndex].Value ? 1 : 0);
                                    }
                                    else
                                    {
                                        par.Set((int)row.Cells[e.ColumnIndex].Value);
                                    }
                                    break;
                                case StorageType.String:
                                    par.Set((string)row.Cells[e.ColumnIndex].Value);
                                    break;
                            }
                        }
                        else
                        {
                            switch (par.StorageType)
                            {
                                case StorageType.Double:
                                    double value = UnitsToApiConversionExtensionMethods.Parameter_DUT_ToApi(0d, par);
                                    par.Set(value);
                                    break;
                                case StorageType.Integer:
                                    if (par.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                    {
                                        break;
                                    }
                                    par.Set(0);
                                    break;
                                case StorageType.String:
                                    par.Set(string.Empty);
                                    break;
                            }
                        }

                        // Regenerates and refreshes the active view before committing, so the view
                        // shows the new value once the commit completes.
                        DocumentRefreshUtils.RegenerateWithRefreshActiveView(uiApp.ActiveUIDocument);

                        if (transaction != null)
                        {
                            TransactionUtilities.Commit(transaction);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure rolls back the transaction opened here; the exception is
                        // only written to debug output and the user sees no message.
                        if (transaction != null)
                        {
                            TransactionUtilities.RollBack(transaction);
                        }
                        System.Diagnostics.Debug.WriteLine("Exception in: " + ex.TargetSite.Name + ". Message: " + ex.Message);
                        return;
                    }
                }
            }
        }


        #endregion

        #region DataGridViewMenu

        #region Changed methods to SyngleItemClasses
        /// <summary>
        /// Copies a the content of the selected cellsif only one cell is selected
        /// </summary>
        public void menuItemCopyValue_Click(object sender, EventArgs e)
        {
            // Runs the copy through TaskExecutor; the work itself is in
            // menuItemCopyValue_ClickTask.
            TaskExecutor.ExecuteTaskModalOrModless(() => menuItemCopyValue_ClickTask(sender, e), "");
        }
        #endregion
        #endregion
        #endregion
    }
}
