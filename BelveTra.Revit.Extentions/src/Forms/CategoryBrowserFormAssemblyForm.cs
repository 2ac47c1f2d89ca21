/*
 * Shows a Revit dialog for browsing family types and assemblies by category. Users pick one in an
 * embedded browser control and can then edit its family, set up type naming, or confirm. The
 * constructor builds and localizes the controls and connects the search control, which returns its
 * results to FoundFamiliesCallBack. That callback refills the browser and saves the request as
 * XML, and the controller-based Initialize loads it again. One Initialize overload must run before
 * the dialog is used, because every document lookup goes through the stored UIApplication. Static
 * fields carry the window's position, size and splitter between instances of the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Repository;
using BelveTra.ElementExtentions;
using BelveTra.Utilities;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls;
using Form = System.Windows.Forms.Form;
using Point = System.Drawing.Point;
using Panel = System.Windows.Forms.Panel;
using ApplicationData = BelveTra.Utilities.AppDomainUtils.ApplicationData;


namespace BelveTra.Revit.Extentions.Forms
{
    public partial class CategoryBrowserFormAssemblyForm : Form
    {
        private int okButtonEnableMode = 0;
        /// <summary>
        /// Signature the search control calls back with once a search finishes;
        /// FoundFamiliesCallBack matches it and is the only target registered in this class.
        /// </summary>
        delegate void FoundFamilies(HashSet<ElementId> filteredFamilies, SearchRequestManager searchRequest);

        /// <summary>
        /// These geometry fields are static, so every instance shares the values written by the
        /// last dialog that closed; a locationX of 0 is read by SetPosition as "nothing saved yet".
        /// </summary>
        private static int locationX;
        private static int locationY;
        private static int formHeight;
        private static int formWidth;
        private static int splitterDistance;
        /// <summary>
        /// Set by each Initialize overload; selection handlers and buttons resolve ids against its
        /// active document, so they depend on Initialize having run first.
        /// </summary>
        private UIApplication _uiApp;
        /// <summary>
        /// Written by both the list handler (itemSelected) and the tree handler (treeAfterSelect),
        /// whichever fired last, and read by Edit Family and Type Name Configuration.
        /// </summary>
        private ElementId selectedElementId;
        private System.ComponentModel.IContainer components = null;

        public CategoryBrowserFormAssemblyForm()
        {
            InitializeComponent();
            

            // Controls are localized, and the search control gets its defaults and result
            // callback, only when DesignMode is false.
            if(!this.DesignMode)
            {
                Localization.SetControlsText(this);
                InitializeSearchComponent();
            }
            

        }

        /// <summary>
        /// Sets up the browser from a set of category ids, such as the one FillCategories builds,
        /// and registers the list and tree selection handlers; the search control gets no category
        /// here.
        /// </summary>
        public void Initialize(UIApplication uiApp, HashSet<ElementId> familyHash)
        {
            SetPosition();

            _uiApp = uiApp;

            catBrowser.Init(uiApp, familyHash);

            catBrowser.selectedItemChangedCallBack(new EventHandler(itemSelected));
            catBrowser.treeAfterSelectCallBack(new EventHandler(treeAfterSelect));
            catBrowser.selectedItemChangedCallBack(new EventHandler(itemSelected));
        }

        ElementId selectedAssemblyId;
        Form _BIDForm;
        List<int> _selectedElementsIds;

        /// <summary>
        /// Stores the application, selected ids and parent form and registers only the
        /// list-selection handler; the browser itself is not initialized by this overload.
        /// </summary>
        public void Initialize
            (UIApplication uiApp, 
            ElementId categoryId, 
            List<int> selectedElementsIds, 
            Form parentForm, 
            bool onlySkyligths)
        {
            SetPosition();

            _uiApp = uiApp;
            _selectedElementsIds = selectedElementsIds;
            _BIDForm = parentForm;
            catBrowser.selectedItemChangedCallBack(new EventHandler(itemSelected));
        }

        CategoryBrowserController _cbc;
        /// <summary>
        /// Full set-up used with a controller. The browser is initialized for the category first,
        /// then the search control is limited to assemblies of that category. The checkbox is
        /// shown, and handlers are registered for both this form and the controller. The saved
        /// search is restored last, after the browser and search control are ready.
        /// </summary>
        public void Initialize
            (UIApplication uiApp, 
            ElementId categoryId, 
            List<int> selectedElementsIds, 
            Form parentForm, 
            CategoryBrowserController cbc)
        {
            SetPosition();

            _uiApp = uiApp;
            _selectedElementsIds = selectedElementsIds;
            _BIDForm = parentForm;
            catBrowser.Init(
                uiApp,
                categoryId,
                selectedElementsIds,
                true);


            familySearchControl.SetuiApp(uiApp);
            familySearchControl.FilterAssemblys = true;
            familySearchControl.SetAssemblyCategoryId(categoryId);  

            checkBoxKeepOldDimensions.Enabled = true;
            checkBoxKeepOldDimensions.Visible = true;
            _cbc = cbc;
            catBrowser.selectedItemChangedCallBack(new EventHandler(itemSelected));
            catBrowser.treeAfterSelectCallBack(new EventHandler(treeAfterSelect));
            // Several handlers share one event here: the form's own itemSelected and the
            // controller's run in registration order on every list selection change.
            catBrowser.selectedItemChangedCallBack(new EventHandler(cbc.itemSelected));
            catBrowser.AssemblySelectionChangedCallback(new EventHandler(cbc.SelectedAssemblyChanged));
            catBrowser.AssemblySelectionChangedCallback(new EventHandler(SelectedAssemblyChanged));
            // Adds the controller's handler next to the designer-wired
            // cbKeepOldDimensions_CheckedChanged, so both react to each toggle.
            cbKeepOldDimensionsCallBack(new EventHandler(cbc.cbKeepOldDimensionsCheckedChanged));
            Refresh();
            DeserializeAndSetSearchRequest();


        }

        /// <summary>
        /// Runs from the constructor: loads default conditions and search types, then registers
        /// FoundFamiliesCallBack as the delegate the control invokes with results.
        /// </summary>
        public void InitializeSearchComponent()
        {
            familySearchControl.InitializeDefaultSearchCondition();
            familySearchControl.InitializeDefaultSearchTypes();
            FoundFamilies foundFamilies = new FoundFamilies(FoundFamiliesCallBack);
            familySearchControl.SetSearchCallback(foundFamilies);
        }

        public void FoundFamiliesCallBack(HashSet<ElementId> filteredFamilies, SearchRequestManager searchRequest)
        {
            // Replaces the assembly list with only the ids the search returned.
            catBrowser.FillDataTableAssembliesForReplaceFiltered(filteredFamilies);//this is just the filtered Tree view which will contain filtered items

            // Persisting the request lets DeserializeAndSetSearchRequest replay the same search
            // next time the dialog is initialized with a controller.
            ApplicationData.SerializeXml(searchRequest, XMLFamilyAssemblySearchContolFileName.XmlFileName);
        }

        /// <summary>
        /// For each category id, collects every element type of that category in the active
        /// document and keeps the families of the FamilySymbols among them; the hash removes
        /// repeats, so a category with three types from two families yields two ids. Requires
        /// _uiApp to be set.
        /// </summary>
        private HashSet<ElementId> FormatFamilyHashFromCategoryHash(HashSet<ElementId> familyHash)
        {
            HashSet<ElementId> retHash = new HashSet<ElementId>();
            foreach (ElementId id in familyHash)
            {
                FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                var listOfFamilySyms = collector.OfCategoryId(id).WhereElementIsElementType().ToElements();
                foreach (var symbol in listOfFamilySyms)
                {
                    if (!(symbol is FamilySymbol))
                        continue;
                    FamilySymbol fs = (FamilySymbol)symbol;
                    retHash.Add(fs.Family.Id);
                }
            }
            return retHash;
        }

        /// <summary>
        /// Replays the last saved search; if nothing can be deserialized it runs a default
        /// "contains" search on family name with empty text.
        /// </summary>
        private void DeserializeAndSetSearchRequest()
        {
            SearchRequestManager srManager = (SearchRequestManager)ApplicationData.DeserializeXml(
                typeof(SearchRequestManager), XMLFamilyAssemblySearchContolFileName.XmlFileName);
            if(srManager != null)
            {
                familySearchControl.SearchBySearchRequest(srManager);
            }
            else
            {
                SearchRequestManager srManager1 = new SearchRequestManager();
                srManager1.SearchCondition = Localization.GetString("comboBoxItemSearchContains");
                srManager1.SearchText = "";
                srManager1.SearchType = Localization.GetString("comboBoxItemSearchControlSearchFamilyName");
                familySearchControl.SearchBySearchRequest(srManager1);
            }
        }

        public void SetModifyDoorsCaption()
        {
            Text = Localization.GetString("globalCaptionDoorModify");
        }

        public void SetFormCaption(string caption)
        {
            Text = caption;
        }

        public void buttonCloseVisible(bool visible)
        {
            buttonCancel.Visible = visible;
        }

        public void buttonOkVisible(bool visible)
        {
            buttonOK.Visible = visible;
        }

        public void AssemblyWindowVisible()
        {
            catBrowser.AssemblyWindowVisible();
        }

        public void ShowKeepOldDimensionsCheckBox(bool visible)
        {
            checkBoxKeepOldDimensions.Visible = visible;
        }

        public void SetBIDForm(Form bid)
        {
            _BIDForm = bid;
        }

        /// <summary>
        /// Edit Family starts disabled whenever its visibility is set; only treeAfterSelect enables
        /// it, after a family type is selected.
        /// </summary>
        public void buttonEditFamilySetVisible(bool visible)
        {
            buttonEditFamily.Visible = visible;
            buttonEditFamily.Enabled = false;
        }

        /// <summary>
        /// Handlers are added, not replaced, so buttonEditFamily_Click still runs alongside the
        /// given handler.
        /// </summary>
        public void buttonEditFamilyCallBack(EventHandler handler)
        {
            buttonEditFamily.Click += handler;
        }

        public void ExcludeCategoryFamilyHavingBuiltinParameter(ElementId catId, 
            BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            catBrowser.ExcludeCategoryFamilyHavingBuiltinParameter(catId, parameter,st,parameterValue);
        }

        public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(ElementId catId,
            BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            catBrowser.IncludeOnlyCategoryFamilyHavingBuiltinParameter(catId, parameter, st, parameterValue);
        }

        /// <summary>
        /// Adds to the designer-wired okButton_Click, which closes this form and the parent; the
        /// given handler runs after it in registration order.
        /// </summary>
        public void buttonOkCallBack(EventHandler handler)
        {
            buttonOK.Click += handler;
        }

        public void cbKeepOldDimensionsCallBack(EventHandler handler)
        {
            checkBoxKeepOldDimensions.CheckedChanged += handler;
        }

        /// <summary>
        /// Only a single selection updates selectedElementId; with zero or several items selected
        /// the previous id stays. The item Tag must be an ElementId or the cast throws.
        /// </summary>
        private void itemSelected(object sender, EventArgs e)
        {
            ListView lv = (ListView)sender;

            if (lv.SelectedItems.Count == 1)
            {
                selectedElementId = (ElementId)lv.SelectedItems[0].Tag;
            }
        }

        public void itemSelectedAssemblyCallback(EventHandler handler)
        {
            catBrowser.selectedItemAssemblyChangedCallBack(handler);
        }

        /// <summary>
        /// OK is enabled on any assembly selection change, even one that leaves nothing selected,
        /// while selectedAssemblyId changes only for a single selected item whose element is a
        /// FamilySymbol.
        /// </summary>
        private void SelectedAssemblyChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = true;
            ListView lv = (ListView)sender;

            if (lv.SelectedItems.Count == 1)
            {
                ElementId id = (ElementId)lv.SelectedItems[0].Tag;
                if (id != null)
                {
                    Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, id);
                    if (ele is FamilySymbol)
                    {
                        selectedAssemblyId = id;
                    }
                }
            }
        }

        public void FamilyInstanceTag()
        {

        }

        /// <summary>
        /// Edit Family is disabled first so it ends up enabled only when the node's TypeId resolves
        /// to a FamilySymbol; category nodes without a type id leave it off. Every node Tag must be
        /// a TreeNodeTagInfo.
        /// </summary>
        private void treeAfterSelect(object sender, EventArgs e)
        {
            buttonEditFamily.Enabled = false;
            TreeView tv = (TreeView)sender;

            TreeNode selectedNode = tv.SelectedNode;

            TreeNodeTagInfo tag = (TreeNodeTagInfo)selectedNode.Tag;
            ElementId id = tag.TypeId;

            if (id != null)
            {
                Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, id);
                if (ele is FamilySymbol)
                {
                    selectedElementId = id;
                    buttonEditFamily.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Closing also closes the parent form, if one was given, so confirming ends the whole
        /// workflow.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            this.Close();
            if(_BIDForm != null)
            {
                _BIDForm.Close();
            }
        }

        /// <summary>
        /// Called from each Initialize and again on Load. It restores the saved bounds and splitter
        /// position, or places the window at (100, 100) when locationX is 0. A window last closed
        /// at X 0 therefore also reopens at (100, 100).
        /// </summary>
        private void SetPosition()
        {

            if (locationX != 0)
            {
                Location = new Point(locationX, locationY);
                Size = new Size(formWidth, formHeight);
                catBrowser.setSplitterDistance(splitterDistance);
            }
            else
            {
                this.Location = new Point(100, 100);
            }
        }

        /// <summary>
        /// Saves geometry into the static fields so the next instance's SetPosition can restore it.
        /// </summary>
        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = Location.X;
            locationY = Location.Y;
            formHeight = this.Height;
            formWidth = this.Width;
            splitterDistance = catBrowser.getSplitterDistance();
        }

        /// <summary>
        /// Keeping old dimensions hides the full symbol list (ShowAllFamilySymbols false) and
        /// disables type name configuration. Because the designer starts the box checked, the
        /// dialog opens in that state.
        /// </summary>
        private void cbKeepOldDimensions_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;
            catBrowser.ShowAllFamilySymbols = !checkbox.Checked;

            if (checkbox.Checked)
            {
                buttonTypeNameConfiguration.Enabled = false;
            }
            else
            {
                buttonTypeNameConfiguration.Enabled = true;
            }
        }

        /// <summary>
        /// Replaces the caller's set through ref with a new one holding the ids of a fixed list of
        /// built-in model categories taken from the document's settings; any earlier contents are
        /// discarded.
        /// </summary>
        public static void FillCategories(
            Autodesk.Revit.DB.Document oDocument,
            ref HashSet<ElementId> familyHash)
        {
            Categories categories = oDocument.Settings.Categories;
            Category cat = null;

            familyHash = new HashSet<ElementId>();

            // Air Terminals
            cat = categories.get_Item(BuiltInCategory.OST_DuctTerminal);
            familyHash.Add(cat.Id);

            // Assemblies
            cat = categories.get_Item(BuiltInCategory.OST_Assemblies);
            familyHash.Add(cat.Id);

            // Cable Tray Fittings
            cat = categories.get_Item(BuiltInCategory.OST_CableTrayFitting);
            familyHash.Add(cat.Id);

            // Casework
            cat = categories.get_Item(BuiltInCategory.OST_Casework);
            familyHash.Add(cat.Id);

            // Columns
            cat = categories.get_Item(BuiltInCategory.OST_Columns);
            familyHash.Add(cat.Id);

            // Communication Devices
            cat = categories.get_Item(BuiltInCategory.OST_CommunicationDevices);
            familyHash.Add(cat.Id);

            // Conduit Fittings
            cat = categories.get_Item(BuiltInCategory.OST_ConduitFitting);
            familyHash.Add(cat.Id);

            // Data Devices
            cat = categories.get_Item(BuiltInCategory.OST_DataDevices);
            familyHash.Add(cat.Id);

            // Doors
            cat = categories.get_Item(BuiltInCategory.OST_Doors);
            familyHash.Add(cat.Id);

            // Duct Accessories
            cat = categories.get_Item(BuiltInCategory.OST_DuctAccessory);
            familyHash.Add(cat.Id);

            // Duct Fittings
            cat = categories.get_Item(BuiltInCategory.OST_DuctFitting);
            familyHash.Add(cat.Id);

            // Electrical Equipment
            cat = categories.get_Item(BuiltInCategory.OST_ElectricalEquipment);
            familyHash.Add(cat.Id);

            // Electrical Fixtures
            cat = categories.get_Item(BuiltInCategory.OST_ElectricalFixtures);
            familyHash.Add(cat.Id);

            // Entourage
            cat = categories.get_Item(BuiltInCategory.OST_Entourage);
            familyHash.Add(cat.Id);

            // Fire Alarm Devices
            cat = categories.get_Item(BuiltInCategory.OST_FireAlarmDevices);
            familyHash.Add(cat.Id);

            // Furniture
            cat = categories.get_Item(BuiltInCategory.OST_Furniture);
            familyHash.Add(cat.Id);

            // Furniture Systems
            cat = categories.get_Item(BuiltInCategory.OST_FurnitureSystems);
            familyHash.Add(cat.Id);

            // Generic Models
            cat = categories.get_Item(BuiltInCategory.OST_GenericModel);
            familyHash.Add(cat.Id);

            // Lighting Devices
            cat = categories.get_Item(BuiltInCategory.OST_LightingDevices);
            familyHash.Add(cat.Id);

            // Lighting Fixtures
            cat = categories.get_Item(BuiltInCategory.OST_LightingFixtures);
            familyHash.Add(cat.Id);

            // Mass
            cat = categories.get_Item(BuiltInCategory.OST_Mass);
            familyHash.Add(cat.Id);

            // Mechanical Equipment
            cat = categories.get_Item(BuiltInCategory.OST_MechanicalEquipment);
            familyHash.Add(cat.Id);

            // Nurse Call Devices
            cat = categories.get_Item(BuiltInCategory.OST_NurseCallDevices);
            familyHash.Add(cat.Id);

            // Parking
            cat = categories.get_Item(BuiltInCategory.OST_Parking);
            familyHash.Add(cat.Id);

            // Pipe Accessories
            cat = categories.get_Item(BuiltInCategory.OST_PipeAccessory);
            familyHash.Add(cat.Id);

            // Pipe Fittings
            cat = categories.get_Item(BuiltInCategory.OST_PipeFitting);
            familyHash.Add(cat.Id);

            // Planting
            cat = categories.get_Item(BuiltInCategory.OST_Planting);
            familyHash.Add(cat.Id);

            // Plumbing Fixtures
            cat = categories.get_Item(BuiltInCategory.OST_PlumbingFixtures);
            familyHash.Add(cat.Id);

            // Security Devices
            cat = categories.get_Item(BuiltInCategory.OST_SecurityDevices);
            familyHash.Add(cat.Id);

            // Site
            cat = categories.get_Item(BuiltInCategory.OST_Site);
            familyHash.Add(cat.Id);

            // Specialty Equipment
            cat = categories.get_Item(BuiltInCategory.OST_SpecialityEquipment);
            familyHash.Add(cat.Id);

            // Sprinklers
            cat = categories.get_Item(BuiltInCategory.OST_Sprinklers);
            familyHash.Add(cat.Id);

            // Structural Columns
            cat = categories.get_Item(BuiltInCategory.OST_StructuralColumns);
            familyHash.Add(cat.Id);

            // Structural Connections
            cat = categories.get_Item(BuiltInCategory.OST_StructConnections);
            familyHash.Add(cat.Id);

            // Structural Foundations
            cat = categories.get_Item(BuiltInCategory.OST_StructuralFoundation);
            familyHash.Add(cat.Id);

            // Structural Framing
            cat = categories.get_Item(BuiltInCategory.OST_StructuralFraming);
            familyHash.Add(cat.Id);

            // Structural Stiffeners
            cat = categories.get_Item(BuiltInCategory.OST_StructuralStiffener);
            familyHash.Add(cat.Id);

            // Telephone Devices
            cat = categories.get_Item(BuiltInCategory.OST_TelephoneDevices);
            familyHash.Add(cat.Id);

            // Windows
            cat = categories.get_Item(BuiltInCategory.OST_Windows);
            familyHash.Add(cat.Id);
        }



        /// <summary>
        /// Opens the family of the selected type for editing, saves it as "&lt;family name&gt;.rfa"
        /// at the path ApplicationData.GetFileName returns, and closes that family document without
        /// saving again. It then closes this dialog and opens and activates the saved file.
        /// selectedElementId must refer to a FamilySymbol, or the cast throws before the try block.
        /// </summary>
        private void buttonEditFamily_Click(object sender, EventArgs e)
        {
            Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, selectedElementId);
            FamilySymbol fs = (FamilySymbol)ele;
            Autodesk.Revit.DB.Family f = fs.Family;

            try
            {
                Document fameDoc = _uiApp.ActiveUIDocument.Document.EditFamily(f);
                string fileName = f.Name + ".rfa";

                fileName = ApplicationData.GetFileName(fileName, true);

                fameDoc.SaveAs(fileName);
                fameDoc.Close(false);

                Close();
                _uiApp.OpenAndActivateDocument(fileName);
            }
            catch (Exception)
            {
                string messageCaption = Localization.GetString("messageBoxCaptionMessage");

                if(!f.IsEditable)
                {
                    string familyNotEditable = Localization.GetString("messageFamilyIsNotEditable");
                    DialogResult dialogResult = MessageBox.Show(familyNotEditable, messageCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }

                if(f.IsInPlace)
                {
                    string familyIsInPlace = Localization.GetString("messageFamilyEditIsInPlace");
                    DialogResult dialogResult = MessageBox.Show(familyIsInPlace, messageCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }


                string cantEditfamilyString = Localization.GetString("messageCantEditFamily");
                DialogResult dr = MessageBox.Show(cantEditfamilyString, messageCaption, 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                
            }
        }

        /// <summary>
        /// Takes an object state so it fits a thread-pool style callback; the state must be a file
        /// path, which Process.Start opens through the shell.
        /// </summary>
        private static void OpenFamily(object stateInfo)
        {
            string theFile = (string)stateInfo;
            System.Diagnostics.Process.Start(theFile);
        }

        /// <summary>
        /// Cancel, like OK, also closes the parent form when one was set.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();

            if (_BIDForm != null)
            {
                _BIDForm.Close();
            }
        }

        private void CategoryBrowserFormAssembly_Load(object sender, EventArgs e)
        {
            SetPosition();
        }

        /// <summary>
        /// Accepts either a placed instance, using its symbol, or a type, and returns silently if
        /// neither. The type name is split into prefix, unit and suffix, and the unit part seeds a
        /// modal naming dialog. Its result is stored on the controller, so this needs the
        /// controller-based Initialize, which sets _cbc.
        /// </summary>
        private void buttonTypeNameConfiguration_Click(object sender, EventArgs e)
        {
            Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, selectedElementId);
            FamilySymbol fs = null;

            if (ele is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)ele;
                fs = fi.Symbol;
            }
            else if (ele is FamilySymbol)
            {
                fs = (FamilySymbol)ele;
            }

            if (fs == null)
            {
                return;
            }

            NamingConfigurationForm namingForm = new NamingConfigurationForm();
            string namePrefix = "";
            string unitName = "";
            string nameSuffix = "";
            CategoryBrowserController.FindUnitNameAddin(fs.Name, ref namePrefix, ref unitName, ref nameSuffix);
            namingForm.Initialize(unitName, fs, fs.Category.Id.IntegerValue);
            namingForm.ShowDialog();
            _cbc.ntn = namingForm.ntnReturn;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Main layout rows: checkbox, browser taking all remaining height, then search control and
        /// buttons. The button panel uses RightToLeft, so column 0 (Cancel) appears at the far
        /// right and Type Name Configuration at the left.
        /// </summary>
        private void InitializeComponent()
        {
            catBrowser = new CategoryBrowserControl1();
            tableLayoutPanel4 = new TableLayoutPanel();
            buttonTypeNameConfiguration = new Button();
            buttonEditFamily = new Button();
            buttonOK = new Button();
            buttonCancel = new Button();
            checkBoxKeepOldDimensions = new CheckBox();
            familySearchControl = new FamilySearchControl1();
            tableLayoutPanelMain = new TableLayoutPanel();
            tableLayoutPanelSuper = new TableLayoutPanel();
            tableLayoutPanel3 = new TableLayoutPanel();
            tableLayoutPanel4.SuspendLayout();
            tableLayoutPanelMain.SuspendLayout();
            tableLayoutPanelSuper.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            SuspendLayout();
            // 
            // catBrowser
            // 
            tableLayoutPanelMain.SetColumnSpan(catBrowser, 2);
            catBrowser.DataTable = null;
            catBrowser.Dock = DockStyle.Fill;
            catBrowser.Location = new Point(3, 26);
            catBrowser.Name = "catBrowser";
            catBrowser.ShowAllFamilySymbols = false;
            catBrowser.Size = new Size(669, 421);
            catBrowser.TabIndex = 0;
            // 
            // tableLayoutPanel4
            // 
            tableLayoutPanel4.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            tableLayoutPanel4.AutoSize = true;
            tableLayoutPanel4.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel4.ColumnCount = 4;
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.Controls.Add(buttonTypeNameConfiguration, 3, 0);
            tableLayoutPanel4.Controls.Add(buttonEditFamily, 2, 0);
            tableLayoutPanel4.Controls.Add(buttonOK, 1, 0);
            tableLayoutPanel4.Controls.Add(buttonCancel, 0, 0);
            tableLayoutPanel4.Location = new Point(286, 552);
            tableLayoutPanel4.Margin = new Padding(3, 3, 3, 9);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RightToLeft = RightToLeft.Yes;
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel4.Size = new Size(386, 29);
            tableLayoutPanel4.TabIndex = 1;
            // 
            // buttonTypeNameConfiguration
            // 
            buttonTypeNameConfiguration.AutoSize = true;
            buttonTypeNameConfiguration.Enabled = false;
            buttonTypeNameConfiguration.Location = new Point(3, 3);
            buttonTypeNameConfiguration.Name = "buttonTypeNameConfiguration";
            buttonTypeNameConfiguration.Size = new Size(137, 23);
            buttonTypeNameConfiguration.TabIndex = 42;
            buttonTypeNameConfiguration.Text = "Type Name Configuration";
            buttonTypeNameConfiguration.UseVisualStyleBackColor = true;
            buttonTypeNameConfiguration.Click += buttonTypeNameConfiguration_Click;
            // 
            // buttonEditFamily
            // 
            buttonEditFamily.Enabled = false;
            buttonEditFamily.Location = new Point(146, 3);
            buttonEditFamily.Name = "buttonEditFamily";
            buttonEditFamily.Size = new Size(75, 23);
            buttonEditFamily.TabIndex = 1;
            buttonEditFamily.Text = "Edit Family";
            buttonEditFamily.UseVisualStyleBackColor = true;
            buttonEditFamily.Visible = false;
            buttonEditFamily.Click += buttonEditFamily_Click;
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(227, 3);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "Ok";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += okButton_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.Location = new Point(308, 3);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonClose_Click;
            // 
            // checkBoxKeepOldDimensions
            // 
            checkBoxKeepOldDimensions.Anchor = AnchorStyles.Left;
            checkBoxKeepOldDimensions.AutoSize = true;
            checkBoxKeepOldDimensions.Checked = true;
            checkBoxKeepOldDimensions.CheckState = CheckState.Checked;
            tableLayoutPanelMain.SetColumnSpan(checkBoxKeepOldDimensions, 2);
            checkBoxKeepOldDimensions.Location = new Point(6, 3);
            checkBoxKeepOldDimensions.Margin = new Padding(6, 3, 3, 3);
            checkBoxKeepOldDimensions.Name = "checkBoxKeepOldDimensions";
            checkBoxKeepOldDimensions.Size = new Size(123, 17);
            checkBoxKeepOldDimensions.TabIndex = 0;
            checkBoxKeepOldDimensions.Text = "Keep old dimensions";
            checkBoxKeepOldDimensions.UseVisualStyleBackColor = true;
            checkBoxKeepOldDimensions.CheckedChanged += cbKeepOldDimensions_CheckedChanged;
            // 
            // familySearchControl
            // 
            familySearchControl.AutoSize = true;
            familySearchControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            familySearchControl.Dock = DockStyle.Fill;
            familySearchControl.FilterAssemblys = false;
            familySearchControl.Location = new Point(3, 3);
            familySearchControl.Name = "familySearchControl";
            familySearchControl.SearchCondition = null;
            familySearchControl.SearchTypes = null;
            familySearchControl.Size = new Size(212, 128);
            familySearchControl.TabIndex = 42;
            // 
            // tableLayoutPanelMain
            // 
            tableLayoutPanelMain.ColumnCount = 2;
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanelMain.Controls.Add(tableLayoutPanel3, 0, 2);
            tableLayoutPanelMain.Controls.Add(checkBoxKeepOldDimensions, 0, 0);
            tableLayoutPanelMain.Controls.Add(catBrowser, 0, 1);
            tableLayoutPanelMain.Controls.Add(tableLayoutPanel4, 1, 2);
            tableLayoutPanelMain.Dock = DockStyle.Fill;
            tableLayoutPanelMain.Location = new Point(11, 11);
            tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            tableLayoutPanelMain.RowCount = 3;
            tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle());
            tableLayoutPanelMain.Size = new Size(675, 590);
            tableLayoutPanelMain.TabIndex = 43;
            // 
            // tableLayoutPanelSuper
            // 
            tableLayoutPanelSuper.ColumnCount = 1;
            tableLayoutPanelSuper.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanelSuper.Controls.Add(tableLayoutPanelMain, 0, 0);
            tableLayoutPanelSuper.Dock = DockStyle.Fill;
            tableLayoutPanelSuper.Location = new Point(0, 0);
            tableLayoutPanelSuper.Name = "tableLayoutPanelSuper";
            tableLayoutPanelSuper.Padding = new Padding(8, 8, 8, 4);
            tableLayoutPanelSuper.RowCount = 1;
            tableLayoutPanelSuper.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanelSuper.Size = new Size(697, 608);
            tableLayoutPanelSuper.TabIndex = 44;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.AutoSize = true;
            tableLayoutPanel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel3.ColumnCount = 1;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel3.Controls.Add(familySearchControl, 0, 0);
            tableLayoutPanel3.Dock = DockStyle.Fill;
            tableLayoutPanel3.Location = new Point(3, 453);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.Size = new Size(218, 134);
            tableLayoutPanel3.TabIndex = 45;
            // 
            // CategoryBrowserFormAssemblyForm
            // 
            ClientSize = new Size(697, 608);
            Controls.Add(tableLayoutPanelSuper);
            Name = "CategoryBrowserFormAssemblyForm";
            ShowIcon = false;
            SizeGripStyle = SizeGripStyle.Show;
            Text = "Modify Window";
            FormClosing += Form2_FormClosing;
            Load += CategoryBrowserFormAssembly_Load;
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            tableLayoutPanelMain.ResumeLayout(false);
            tableLayoutPanelMain.PerformLayout();
            tableLayoutPanelSuper.ResumeLayout(false);
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            ResumeLayout(false);

        }

        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Button button1;
        internal Panel topPanel;
        /// <summary>
        /// The controls below are created and placed in InitializeComponent.
        /// </summary>
        private CategoryBrowserControl1 catBrowser;
        private TableLayoutPanel tableLayoutPanel4;
        private CheckBox checkBoxKeepOldDimensions;
        private Button buttonOK;
        private Button buttonEditFamily;
        private Button buttonCancel;
        private Button buttonTypeNameConfiguration;
        private FamilySearchControl1 familySearchControl;
        private TableLayoutPanel tableLayoutPanelMain;
        private TableLayoutPanel tableLayoutPanelSuper;
        private TableLayoutPanel tableLayoutPanel3;
    }
}
