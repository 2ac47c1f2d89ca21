/*
 * A Revit dialog for browsing family types (FamilySymbols) by category, picking one or several,
 * and optionally loading them from another open document into the active one, placing them, or
 * opening their family for editing. One of the Initialize methods has to run first. Each sets the
 * UI application and the browsed document, turns category or symbol ids into family ids for the
 * embedded search control, and hands ids to the catBrowser control. The catBrowser list and tree
 * callbacks then fill selectedElementId or selectedElementIds and switch the buttons on or off.
 * When the document combo box has been swapped in, a DataTable keyed by document title plus hash
 * code lists the open documents, and picking one re-points _document and rebuilds the browser.
 * Window position, size and splitter distance are kept in static fields, so the next instance
 * opens where the last one closed.
 */
namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.UI;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Common.Controls;
    using Ac.Mui;
    using Ac.ProgressBar;
    using ElementExtentions.FamilyLoaderOptions;
    using ElementUtils;
    using Utilities;
    using BelveTra.Utilities;
    using BelveTra.Utilities.AppDomainUtils;

    /// <summary>
    /// Dialog around the catBrowser type browser and the family search control. It implements
    /// IF1Help, and the help request itself goes to OpenHelp, which the constructor hooks up.
    /// </summary>
    public class MUniversalTypeBrowserForm : Form, IF1Help
    {

        # region Fields
        /// <summary>
        /// Set by every Initialize overload. The handlers compare _document against its
        /// ActiveUIDocument to decide whether a selected type must first be loaded into the active
        /// document.
        /// </summary>
        private UIApplication _uiApp;
        /// <summary>
        /// Document being browsed. It starts as the active document and changes when another entry
        /// is chosen in the document combo box. When its title differs from the active document's
        /// title, the selected types live in another file.
        /// </summary>
        private Document _document;
        /// <summary>
        /// Id of the single chosen FamilySymbol in _document, or null. It is cleared on every list
        /// selection change. AutomaticallyLoadAnfFixSelectedId may replace it with the id of the
        /// copy loaded into the active document.
        /// </summary>
        private ElementId selectedElementId;
        /// <summary>
        /// Filled only when more than one list item is selected, and in that case selectedElementId
        /// stays null. The multi-type branch of LoadOrPromptToPlaceFamilySymbol walks this list.
        /// </summary>
        private List<ElementId> selectedElementIds;
        /// <summary>
        /// Optional parent form. OK and Cancel close it together with this dialog.
        /// </summary>
        private System.Windows.Forms.Form _BIDForm;        //this is form browser is part of in BIDForm
        private List<int> _selectedElementsIds;            //if user selects something from RCBView all selected elements will pass to form so we will be able to select all verticals subelements... 
        /// <summary>
        /// Read by buttonTypeNameConfiguration_Click, which writes the naming result into its ntn
        /// field. It is set by the controller-taking Initialize overload or by SetCBC, and that
        /// click needs it to be non-null.
        /// </summary>
        private CategoryBrowserController _cbc;            //only in case we have cbc then we need to call NTN, because only in such case... type Name configuration has impact in CategoryBrowser
        public List<Element> intialSelectedElementsForTypeChange;
        /// <summary>
        /// Backing table for the document combo box. It holds one row per open document, with a
        /// string title column and an int hash-code column, and the title/hash pair is how a row is
        /// matched back to a Document. InitializeDTApplicationDocumentsTable creates it, and
        /// CheckIfDataTableContainsEntry also creates it when it is missing.
        /// </summary>
        public DataTable DTApplicationDocuments;
        #endregion

        #region Properties
        /// <summary>
        /// Null unless the last list selection had more than one item.
        /// </summary>
        public List<ElementId> SelectedElementIds => selectedElementIds;

        /// <summary>
        /// Null after a multi-selection or when nothing is selected. After OK it may point to the
        /// type loaded into the active document rather than the browsed one.
        /// </summary>
        public ElementId SelectedElementId => selectedElementId;
        #endregion

        /// <summary>
        /// if element from family is selected we will initialize NTN for selected element type
        /// </summary>

        public ITypeNamingController TypeNamingController = new TypeNamingDefaultController(true);
        /// <summary>
        /// this is Call back function that returns SelectedElementId value on OK_Button click
        /// </summary>
        public Func<ElementId, Boolean> OK_CALLBACK;
        /// <summary>
        /// These five values are static, so they are shared by all instances. Form2_FormClosing
        /// writes them and SetPosition reads them. A locationX of 0 counts as nothing saved yet, so
        /// a form last closed at X = 0 reopens at the defaults.
        /// </summary>
        private static int locationX;
        private static int locationY;
        private static int formHeight;
        private static int formWidth;
        private static int splitterDistance;

        /// <summary>
        /// When true, CategoryBrowserForm_Load subscribes to catBrowser.DragDropEvent, so dropping
        /// a type loads it and starts placement. It has to be set before the form's Load event
        /// fires to take effect.
        /// </summary>
        public bool EnableDragDropWithSymbolPlace = false;

        /// <summary>
        /// Builds the controls and then, unless DesignMode reports true, applies localized control
        /// texts, prepares the search control and routes HelpRequested to OpenHelp.
        /// </summary>
        public MUniversalTypeBrowserForm()
        {
            InitializeComponent();
            if (!this.DesignMode)
            {
                // Localization runs after InitializeComponent because it rewrites the texts of
                // controls that must already exist.
                Ac.Mui.Localization.SetControlsText(this);
                // Must run before any Initialize overload, because those overloads start a search
                // that reports back through the callback registered here.
                InitializeSearchComponent();

                HelpRequested += OpenHelp;
            }

        }

        /// <summary>
        /// Initialize FamilySearchControl with default values
        /// </summary>
        public void InitializeSearchComponent()
        {
            // The default condition and search types are set before the callback is registered and
            // before any search request is run against them.
            familySearchControl.InitializeDefaultSearchCondition();
            familySearchControl.InitializeDefaultSearchTypes();
            // Wraps FoundFamiliesCallBack in the private FoundFamilies delegate so the search
            // control can pass filtered family ids back to this form.
            FoundFamilies foundFamilies = new FoundFamilies(FoundFamiliesCallBack);
            familySearchControl.SetSearchCallback(foundFamilies);
        }
        /// <summary>
        /// set form caption from other place
        /// </summary>
        /// <param name="caption"></param>
        public void SetFormCaption(string caption)
        {
            Text = caption;
        }
        /// <summary>
        /// Here the ids in familyHash are treated as category ids. They are converted to family ids
        /// for the search control, while catBrowser.Init receives them unchanged.
        /// </summary>
        public void Initialize(UIApplication uiApp, HashSet<ElementId> familyHash)
        {
            // Placement is restored first so the browser starts with the remembered splitter
            // distance.
            SetPosition();
            _uiApp = uiApp;
            _document = _uiApp.ActiveUIDocument.Document;


            // comboBoxDocuments exists only after ReplaceKeepOdlDimensionsWithDocumentCombobox has
            // run. Until then the whole document-list setup is skipped.
            if (comboBoxDocuments != null)
            {
                InitializeDTApplicationDocumentsTable();
                DataRow r = DTApplicationDocuments.NewRow();
                // The active document goes in as row 0, so the SelectedIndex = 0 below shows it.
                r[MCategoryBrowserConstants.ColumnName_Title] = _document.Title;
                r[MCategoryBrowserConstants.ColumnName_HashCode] = _document.GetHashCode();
                DTApplicationDocuments.Rows.Add(r);
                try
                {
                    // Adds every other open document. The active one is skipped by the title/hash
                    // check. Enumeration errors are swallowed, so the list still holds at least
                    // the active document.
                    foreach (Document doc in _uiApp.Application.Documents)
                    {
                        if (doc != null)
                        {
                            if (!CheckIfDataTableContainsEntry(doc.Title, doc.GetHashCode()))
                            {
                                DataRow row = DTApplicationDocuments.NewRow();
                                row[MCategoryBrowserConstants.ColumnName_Title] = doc.Title;
                                row[MCategoryBrowserConstants.ColumnName_HashCode] = doc.GetHashCode();
                                DTApplicationDocuments.Rows.Add(row);
                            }
                        }
                    }
                }
                catch { }
                comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
                comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
                comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
                comboBoxDocuments.SelectedIndex = 0;
                // With a single document there is nothing to switch to, so the combo box is
                // disabled.
                if (comboBoxDocuments.Items.Count == 1) comboBoxDocuments.Enabled = false;
                else comboBoxDocuments.Enabled = true;
                // Subscribed only after SelectedIndex is set to 0, so the initial selection does
                // not trigger a browser reload.
                comboBoxDocuments.SelectedIndexChanged += new System.EventHandler(this.comboBoxDocuments_SelectedIndexChanged);
            }

            // The search control gets the application and document before its family id set, which
            // is then used to restrict searches.
            familySearchControl.SetuiApp(uiApp);
            familySearchControl.SetDocument(_document);

            var oldFamilyHash = FormatFamilyHashFromCategoryHash(familyHash);

            familySearchControl.SetFamilyIdHash(oldFamilyHash);
            // Registers the tree and list callbacks after Init, so selections made in the filled
            // browser reach TreeAfterSelectEventHandler and ItemSelectedEventHandler.
            catBrowser.Init(uiApp, familyHash);
            catBrowser.treeAfterSelectCallBack(new EventHandler(TreeAfterSelectEventHandler));
            catBrowser.selectedItemChangedCallBack(new EventHandler(ItemSelectedEventHandler));
            // Runs the default search once, so the browser starts filtered through
            // FoundFamiliesCallBack.
            DeserializeAndSetSearchRequest();
        }

        /// <summary>
        /// Replaces any existing table with an empty one that has the two key columns, typed so
        /// that the (int) casts elsewhere succeed.
        /// </summary>
        private void InitializeDTApplicationDocumentsTable()
        {
            DTApplicationDocuments = new System.Data.DataTable();
            DTApplicationDocuments.Columns.Add(MCategoryBrowserConstants.ColumnName_Title, typeof(string));
            DTApplicationDocuments.Columns.Add(MCategoryBrowserConstants.ColumnName_HashCode, typeof(int));
        }

        /// <summary>
        /// Reloads both controls for _document after the combo box has changed it, and treats the
        /// given ids as FamilySymbol ids. Existing list items are cleared first. The grouping
        /// functions already held by catBrowser are passed back in, so grouping survives the
        /// document switch.
        /// </summary>
        public void RefreshBrowserWithNewDocument(HashSet<ElementId> familyHash)
        {
            catBrowser.ListViewImages.Items.Clear();
            familySearchControl.SetFamilyIdHash(FormatFamilyHashFromFamilySymbolHash(_document, familyHash));
            familySearchControl.SetDocument(_document);
            catBrowser.Init(_uiApp, familyHash, true, catBrowser._getCustomGroupingFieldFromTypeName, _document, catBrowser._getCustomGroupingField2FromTypeName);

            DeserializeAndSetSearchRequest();

        }
        /// <summary>
        /// This is callback method that applies found families to browser and serializes search request
        /// </summary>
        /// <param name="filteredFamilies"></param>
        /// <param name="searchRequest"></param>
        /// <param name="showMessage"></param>
        public void FoundFamiliesCallBack(HashSet<ElementId> filteredFamilies, MSearchRequestManager searchRequest, bool showMessage)
        {

            try
            {
                if (filteredFamilies != null && filteredFamilies.Count > 0)
                {
                    catBrowser.SetFilteredFamilies(filteredFamilies);
                    ApplicationData.SerializeXml(searchRequest, XMLFamilySearchContolFileName.XmlFileName);
                }
                else
                {
                    if (showMessage)
                    {
                        MessageBoxUtilities.ShowMessage("messageSearchYieldedNoResults", MessageBoxIcon.Information);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a default request in code: a localized "contains" condition, empty text and
        /// search by family name. It passes false, so an empty first result stays silent.
        /// </summary>
        private void DeserializeAndSetSearchRequest()
        {
            MSearchRequestManager searchRequest = new MSearchRequestManager();
            searchRequest.SearchCondition = Ac.Mui.Localization.GetString("comboBoxItemSearchContains");
            searchRequest.SearchText = "";
            searchRequest.SearchType = Ac.Mui.Localization.GetString("comboBoxItemSearchControlSearchFamilyName");
            familySearchControl.SearchBySearchRequest(searchRequest, false);

        }
        /// <summary>
        /// Maps category ids to the ids of the families that own element types in those categories.
        /// For example, a category holding types T1 and T2 of family F and T3 of family G yields
        /// {F, G}. An empty input gives an empty set.
        /// </summary>
        private HashSet<ElementId> FormatFamilyHashFromCategoryHash(HashSet<ElementId> familyHash)
        {
            HashSet<ElementId> fHash = new HashSet<ElementId>();
            foreach (ElementId catId in familyHash)
            {
                FilteredElementCollector col = new FilteredElementCollector(_document);
                // Only element types are collected, so instances are left out. Types that are not
                // FamilySymbols, such as system types, fail the check below.
                IList<Element> familySymbols = col.OfCategoryId(catId).WhereElementIsElementType().ToElements();
                foreach (Element symbol in familySymbols)
                {
                    if (symbol is FamilySymbol)
                    {
                        FamilySymbol fSymbol = (FamilySymbol)symbol;
                        // Several types of one family add the same family id only once, because
                        // fHash is a set.
                        fHash.Add(fSymbol.Family.Id);
                    }
                }
            }
            return fHash;
        }

        /// <summary>
        /// Maps FamilySymbol ids to their family ids. Ids that do not resolve to a FamilySymbol in
        /// doc are dropped.
        /// </summary>
        private HashSet<ElementId> FormatFamilyHashFromFamilySymbolHash(Document doc, HashSet<ElementId> familyHash)
        {
            HashSet<ElementId> fHash = new HashSet<ElementId>();
            foreach (ElementId symbolId in familyHash)
            {
                FamilySymbol symbol = CollectorUtils.GetElement(doc, symbolId) as FamilySymbol;
                if (symbol != null)
                {
                    fHash.Add(symbol.Family.Id);
                }
            }
            return fHash;
        }

        /// <summary>
        /// initialize window with all Symbols for one category
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="categoryId"></param>
        /// <param name="selectedElementsIds"></param>
        public void Initialize(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, System.Windows.Forms.Form parentForm, bool onlySkyligths)
        {
            // This overload prepares the search control, stores the selection ids and parent form,
            // and registers only the list callback. It does not call catBrowser.Init or register
            // the tree callback.
            SetPosition();
            _uiApp = uiApp;
            _document = _uiApp.ActiveUIDocument.Document;
            familySearchControl.SetuiApp(uiApp);
            HashSet<ElementId> categoryHash = new HashSet<ElementId>();
            categoryHash.Add(categoryId);
            var oldFamilyHash = FormatFamilyHashFromCategoryHash(categoryHash);

            familySearchControl.SetFamilyIdHash(oldFamilyHash);
            _selectedElementsIds = selectedElementsIds;
            _BIDForm = parentForm;

            catBrowser.selectedItemChangedCallBack(new EventHandler(ItemSelectedEventHandler));
            DeserializeAndSetSearchRequest();

        }
        /// <summary>
        /// initialize window with all Symbols for one category
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="categoryId"></param>
        /// <param name="selectedElementsIds"></param>
        public void Initialize(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, System.Windows.Forms.Form parentForm, CategoryBrowserController cbc)
        {
            // Same setup as the overload above, but it also fills catBrowser with the one
            // category. It then wires the tree callback and the controller's list handler.
            SetPosition();
            _uiApp = uiApp;
            _document = _uiApp.ActiveUIDocument.Document;
            familySearchControl.SetuiApp(uiApp);
            HashSet<ElementId> categoryHash = new HashSet<ElementId>();
            categoryHash.Add(categoryId);
            var oldFamilyHash = FormatFamilyHashFromCategoryHash(categoryHash);

            familySearchControl.SetFamilyIdHash(oldFamilyHash);
            _selectedElementsIds = selectedElementsIds;
            _BIDForm = parentForm;

            catBrowser.Init(uiApp, categoryId, null);
            catBrowser.selectedItemChangedCallBack(new EventHandler(ItemSelectedEventHandler));
            catBrowser.treeAfterSelectCallBack(new EventHandler(TreeAfterSelectEventHandler));
            // A second list callback, so the controller sees the same selection changes that
            // ItemSelectedEventHandler handles.
            catBrowser.selectedItemChangedCallBack(new EventHandler(cbc.itemSelected));
            _cbc = cbc;
            DeserializeAndSetSearchRequest();
        }
        /// <summary>
        /// Adds a caller-supplied handler to the tree selection event, alongside
        /// TreeAfterSelectEventHandler if that is already registered.
        /// </summary>
        public void SetTreeAfterSelectCallback(EventHandler callback)
        {
            catBrowser.treeAfterSelectCallBack(callback);
        }
        /// <summary>
        /// initialize window with all Symbols for one category and select default symbol based on types used in the model and not on default FamilySymbol
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="categoryId"></param>
        public void InitializeForTypeChange(UIApplication uiApp, ElementId categoryId, List<Element> initialElements = null)
        {

            // Prepares the browser for changing the type of existing elements in one category.
            // When no initial elements are given, they are taken from the current selection.
            SetPosition();
            _uiApp = uiApp;
            try
            {
                List<Element> selectionElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                // Falls back to the current selection only when the caller passed no initial
                // elements. Only FamilyInstances are kept, so other selected elements are ignored.
                // Failures while reading the selection are swallowed.
                if (initialElements == null && uiApp != null && uiApp?.ActiveUIDocument != null && !BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList(selectionElements))
                {
                    initialElements = new List<Element>();
                    foreach (Element el in selectionElements)
                    {
                        if (el != null && el is FamilyInstance) initialElements.Add(el);
                    }
                }
            }
            catch { }
            // Read after the try block, so a failed selection lookup still leaves the document
            // set.
            _document = _uiApp.ActiveUIDocument.Document;
            familySearchControl.SetuiApp(uiApp);
            HashSet<ElementId> categoryHash = new HashSet<ElementId>();
            categoryHash.Add(categoryId);
            var oldFamilyHash = FormatFamilyHashFromCategoryHash(categoryHash);
            familySearchControl.SetFamilyIdHash(oldFamilyHash);
            catBrowser.changeTypeImagesWithAssemblies(false);

            catBrowser.Init(uiApp, categoryId, initialElements);
            catBrowser.selectedItemChangedCallBack(new EventHandler(ItemSelectedEventHandler));
            catBrowser.treeAfterSelectCallBack(new EventHandler(TreeAfterSelectEventHandler));


        }
        /// <summary>
        /// initialize form with specified family set and select default symbol based on types used in the model and not on default FamilySymbol
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="familiesIds"></param>
        public void InitializeForSpecifiedFamilies(UIApplication uiApp, HashSet<ElementId> familiesIds, Func<string, string> getCustomGroupingFieldFromTypeName, List<Element> initialElements = null, Func<FamilySymbol, string> getCustomGroupingField2FromTypeName = null)
        {
            // Fills the browser with a given set of FamilySymbol ids, optionally grouped by the
            // two caller functions. The document combo box is filled the same way as in
            // Initialize.
            SetPosition();
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;

            _uiApp = uiApp;
            _document = _uiApp.ActiveUIDocument.Document;


            if (comboBoxDocuments != null)
            {
                InitializeDTApplicationDocumentsTable();
                DataRow r = DTApplicationDocuments.NewRow();
                r[MCategoryBrowserConstants.ColumnName_Title] = _document.Title;
                r[MCategoryBrowserConstants.ColumnName_HashCode] = _document.GetHashCode();
                DTApplicationDocuments.Rows.Add(r);
                try
                {
                    foreach (Document doc in _uiApp.Application.Documents)
                    {
                        if (doc != null)
                        {
                            if (!CheckIfDataTableContainsEntry(doc.Title, doc.GetHashCode()))
                            {
                                DataRow row = DTApplicationDocuments.NewRow();
                                row[MCategoryBrowserConstants.ColumnName_Title] = doc.Title;
                                row[MCategoryBrowserConstants.ColumnName_HashCode] = doc.GetHashCode();
                                DTApplicationDocuments.Rows.Add(row);
                            }
                        }
                    }
                }
                catch { }
                comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
                comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
                comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
                comboBoxDocuments.SelectedIndex = 0;
                if (comboBoxDocuments.Items.Count == 1) comboBoxDocuments.Enabled = false;
                else comboBoxDocuments.Enabled = true;
                comboBoxDocuments.SelectedIndexChanged += new System.EventHandler(this.comboBoxDocuments_SelectedIndexChanged);
            }



            familySearchControl.SetuiApp(uiApp);
            familySearchControl.SetDocument(_document);
            // familiesIds are FamilySymbol ids. The search control receives their families, while
            // catBrowser.Init receives the symbol ids themselves along with the grouping
            // functions.
            familySearchControl.SetFamilyIdHash(FormatFamilyHashFromFamilySymbolHash(_document, familiesIds));
            catBrowser.changeTypeImagesWithAssemblies(false);
            // Passes null as the document, whereas RefreshBrowserWithNewDocument passes _document
            // in this position.
            catBrowser.Init(uiApp, familiesIds, true, getCustomGroupingFieldFromTypeName, null, getCustomGroupingField2FromTypeName);
            catBrowser.selectedItemChangedCallBack(new EventHandler(ItemSelectedEventHandler));
            catBrowser.treeAfterSelectCallBack(new EventHandler(TreeAfterSelectEventHandler));
            DeserializeAndSetSearchRequest();

        }

        #region Controls functionality control....
        /// <summary>
        /// These visibility helpers change only whether a control is shown. Enabled state is still
        /// driven by the selection handlers.
        /// </summary>
        public void buttonCloseVisible(bool visible)
        {
            buttonCancel.Visible = visible;
        }
        public void buttonTypeNameConfigurationVisible(bool visible)
        {
            buttonTypeNameConfiguration.Visible = visible;
        }
        public void buttonOkVisible(bool visible)
        {
            buttonOK.Visible = visible;
        }

        /// <summary>
        /// Static, so one combo box reference is shared by every instance of this form. It stays
        /// null until ReplaceKeepOdlDimensionsWithDocumentCombobox creates it, and all
        /// document-list code checks for that.
        /// </summary>
        public static System.Windows.Forms.ComboBox comboBoxDocuments;
        public void ShowKeepOldDimensionsCheckBox(bool visible)
        {
            checkBoxKeepOldDimensions.Visible = visible;
        }

        /// <summary>
        /// Swaps the keep-dimensions checkbox in cell (0,0) of the main layout for a new drop-down
        /// list of open documents. Call it before Initialize or InitializeForSpecifiedFamilies,
        /// which fill the list only when the combo box exists. Errors are swallowed.
        /// </summary>
        public void ReplaceKeepOdlDimensionsWithDocumentCombobox()
        {
            try
            {
                // The checkbox leaves the layout but its object remains. ItemSelectedEventHandler
                // still reads its Checked state, which the designer sets to true.
                tableLayoutPanelMain.Controls.Remove(checkBoxKeepOldDimensions);
                comboBoxDocuments = new System.Windows.Forms.ComboBox();
                comboBoxDocuments.Name = "comboBoxDocuments";
                tableLayoutPanelMain.Controls.Add(comboBoxDocuments, 0, 0);
                comboBoxDocuments.DropDownStyle = ComboBoxStyle.DropDownList;
                comboBoxDocuments.FormattingEnabled = true;
                comboBoxDocuments.IntegralHeight = false;
                comboBoxDocuments.Location = new System.Drawing.Point(0, 0);
                comboBoxDocuments.Size = new System.Drawing.Size(210, 21);
                comboBoxDocuments.Margin = new Padding(6, 3, 3, 3);
            }
            catch { }
        }

        /// <summary>
        /// Re-points the browser at the document chosen in the combo box. The document is found by
        /// the row's title and hash code, its categories are rebuilt and filtered by hosting
        /// behaviour, and the result goes to RefreshBrowserWithNewDocument.
        /// </summary>
        private void comboBoxDocuments_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored before Initialize has set _uiApp or while the list is empty.
            if (comboBoxDocuments != null && comboBoxDocuments.Items.Count > 0 && _uiApp != null)
            {
                try
                {
                    object selectedItem = comboBoxDocuments.SelectedItem;
                    String title = string.Empty;
                    int hashCode = 0;
                    if (selectedItem != null)
                    {
                        DataRowView selectedRow = selectedItem as DataRowView;
                        if (selectedRow != null)
                        {
                            // The casts rely on the column types set in
                            // InitializeDTApplicationDocumentsTable: string for the title, int for
                            // the hash code.
                            title = (string)selectedRow[MCategoryBrowserConstants.ColumnName_Title];
                            hashCode = (int)selectedRow[MCategoryBrowserConstants.ColumnName_HashCode];
                        }
                    }
                    if (!string.IsNullOrEmpty(title))
                    {
                        foreach (Document doc in _uiApp.Application.Documents)
                        {
                            // A document matches only when both its hash code and its title equal
                            // the values stored in the row. The break stops the loop at the first
                            // match.
                            if (doc.GetHashCode() == hashCode && doc.Title.Equals(title))
                            {
                                _document = doc;
                                familySearchControl.SetDocument(_document);
                                List<int> includeCategories = new List<int>();
                                HashSet<ElementId> pureDocumentCategories = new HashSet<ElementId>();
                                HashSet<BuiltInCategory> predefinedCategories = new HashSet<BuiltInCategory>() { (BuiltInCategory)(-2009600) };
                                CategoryBrowserForm.FillCategories(doc, ref pureDocumentCategories, predefinedCategories, includeCategories);
                                // Only families whose hosting behaviour is wall, face, none, roof
                                // or ceiling are passed on as the new id set.
                                HashSet<ElementId> newFilteredFamilies = ElementFilterUtils.FilterOutByFamilyHostingBehaviour(pureDocumentCategories, _document, new List<FamilyHostingBehavior>() { FamilyHostingBehavior.Wall, FamilyHostingBehavior.Face, FamilyHostingBehavior.None, FamilyHostingBehavior.Roof, FamilyHostingBehavior.Ceiling });
                                RefreshBrowserWithNewDocument(newFilteredFamilies);
                                break;
                            }
                        }
                    }
                    else if (_uiApp != null && _uiApp?.ActiveUIDocument != null && _uiApp?.ActiveUIDocument.Document != null)
                    {
                        _document = _uiApp.ActiveUIDocument.Document;
                        familySearchControl.SetDocument(_document);
                        List<int> includeCategories = new List<int>();
                        HashSet<ElementId> pureDocumentCategories = new HashSet<ElementId>();
                        HashSet<BuiltInCategory> predefinedCategories = new HashSet<BuiltInCategory>() { (BuiltInCategory)(-2009600) };
                        CategoryBrowserForm.FillCategories(_document, ref pureDocumentCategories, predefinedCategories, includeCategories);
                        HashSet<ElementId> newFilteredFamilies = ElementFilterUtils.FilterOutByFamilyHostingBehaviour(pureDocumentCategories, _document, new List<FamilyHostingBehavior>() { FamilyHostingBehavior.Wall, FamilyHostingBehavior.Face, FamilyHostingBehavior.None, FamilyHostingBehavior.Roof, FamilyHostingBehavior.Ceiling });
                        RefreshBrowserWithNewDocument(newFilteredFamilies);
                    }
                }
                catch
                {
                    // Any failure while switching closes the dialog, so it does not stay open with
                    // a partly refreshed browser.
                    Close();
                }
            }
        }

        /// <summary>
        /// Sets the parent form that OK and Cancel close along with this one.
        /// </summary>
        public void SetBIDForm(System.Windows.Forms.Form bid)
        {
            _BIDForm = bid;
        }
        /// <summary>
        /// Showing the button also disables it. ItemSelectedEventHandler or
        /// TreeAfterSelectEventHandler enable it once a type is selected.
        /// </summary>
        public void buttonEditFamilySetVisible(bool visible)
        {
            buttonEditFamily.Visible = visible;
            buttonEditFamily.Enabled = false;
        }
        /// <summary>
        /// Adds a handler; the built-in buttonEditFamily_Click stays subscribed and also runs.
        /// </summary>
        public void buttonEditFamilyCallBack(EventHandler handler)
        {
            buttonEditFamily.Click += handler;
        }
        /// <summary>
        /// Passes the filter straight to catBrowser.
        /// </summary>
        public void ExcludeCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            catBrowser.ExcludeCategoryFamilyHavingBuiltinParameter(catId, parameter, st, parameterValue);
        }

        public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            catBrowser.IncludeOnlyCategoryFamilyHavingBuiltinParameter(catId, parameter, st, parameterValue);
        }
        /// <summary>
        /// Adds a handler next to okButton_Click rather than replacing it.
        /// </summary>
        public void buttonOkCallBack(EventHandler handler)
        {
            buttonOK.Click += handler;
        }
        /// <summary>
        /// Adds a handler next to cbKeepOldDimensions_CheckedChanged.
        /// </summary>
        public void cbKeepOldDimensionsCallBack(EventHandler handler)
        {
            checkBoxKeepOldDimensions.CheckedChanged += handler;
        }
        #endregion Controls functionality control....



        /// <summary>
        /// Rebuilds the selection state from the list view on every change. Both selection fields
        /// are cleared first, then filled according to how many items are selected, and the buttons
        /// are switched to match.
        /// </summary>
        private void ItemSelectedEventHandler(Object sender, EventArgs e)
        {
            // Assumes the event comes from a ListView and that each item's Tag holds an ElementId.
            var lv = (ListView)sender;
            selectedElementId = null;
            selectedElementIds = null;
            // Load Type makes sense only when something is selected and the browsed document
            // differs from the active one. The comparison is by title.
            if (lv.SelectedItems.Count > 0 && !_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
            {
                buttonLoadType.Enabled = true;
            }
            else
            {
                buttonLoadType.Enabled = false;
            }
            if (lv.SelectedItems.Count == 1)
            {
                selectedElementId = (ElementId)(lv.SelectedItems[0].Tag);
                buttonOK.Enabled = true;
                buttonEditFamily.Enabled = true;
                // Type Name Configuration is offered only for a single selection while the
                // keep-old-dimensions checkbox is checked.
                if (checkBoxKeepOldDimensions.Checked) buttonTypeNameConfiguration.Enabled = true; else buttonTypeNameConfiguration.Enabled = false;
            }
            else if (lv.SelectedItems.Count > 1)
            {
                buttonOK.Enabled = true;
                buttonEditFamily.Enabled = true;
                selectedElementIds = new List<ElementId>();
                foreach (ListViewItem lvItem in lv.SelectedItems)
                {
                    // Items whose Tag is not an ElementId are skipped instead of aborting the
                    // whole selection.
                    try { selectedElementIds.Add((ElementId)lvItem.Tag); }
                    catch { }
                }
            }
            else
            {
                buttonOK.Enabled = false;
                buttonEditFamily.Enabled = false;
            }
        }
        /// <summary>
        /// Handles tree selection. Only a node whose tag names a FamilySymbol in _document becomes
        /// the selected type. Load Type is enabled when the browsed document differs from the
        /// active one by title.
        /// </summary>
        private void TreeAfterSelectEventHandler(Object sender, EventArgs e)
        {

            if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
            {
                buttonLoadType.Enabled = true;
            }
            else
            {
                buttonLoadType.Enabled = false;
            }
            try
            {
                TreeView tView = (TreeView)sender;
                TreeNode n = tView.SelectedNode;
                // A null selected node or a tag of another type throws here. The catch below
                // swallows it and leaves the previous selection in place.
                TreeNodeTagInfo ntagInfo = (TreeNodeTagInfo)n.Tag;
                ElementId id = ntagInfo.TypeId;
                if (id != null)
                {
                    Element element = CollectorUtils.GetElement(_document, id);
                    // Non-family nodes, such as category nodes, leave selectedElementId as it was.
                    if (element is FamilySymbol)
                    {
                        selectedElementId = id;
                        buttonEditFamily.Enabled = true;
                        if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                        {
                            buttonLoadType.Enabled = true;
                        }
                        buttonOK.Enabled = true;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// When true, OK requires a single selected type and shows a message otherwise.
        /// </summary>
        public bool oneSelected = false;
        public string exitCode = String.Empty;
        private void okButton_Click(object sender, EventArgs e)
        {
            // Close the dialog
            if (oneSelected && SelectedElementId == null)
            {
                MessageBoxUtilities.ShowMessage("messageSelectOneElement", MessageBoxIcon.Information);
            }
            else
            {
                // DialogResult is set before Close, so a caller using ShowDialog receives OK.
                DialogResult = DialogResult.OK;
                Close();
                if (_BIDForm != null)
                {
                    _BIDForm.Close();
                }

                // Must run before OK_CALLBACK. When the type came from another document, this
                // loads its family into the active document and swaps selectedElementId for the
                // loaded type's id. The callback then receives an id that is valid in the active
                // document.
                AutomaticallyLoadAnfFixSelectedId();
                if (OK_CALLBACK != null)
                {
                    // Receives null after a multi-selection, because that case leaves
                    // SelectedElementId null.
                    OK_CALLBACK(SelectedElementId);
                }
            }
        }
        /// <summary>
        /// Uses the values saved at the last close when locationX is non-zero. Otherwise it opens
        /// at (100, 100), 1000 by 670, with the splitter at 330.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                this.Location = new System.Drawing.Point(locationX, locationY);
                this.Size = new System.Drawing.Size(formWidth, formHeight);
                catBrowser.setSplitterDistance(splitterDistance);
            }
            else
            {
                this.Location = new System.Drawing.Point(100, 100);
                catBrowser.setSplitterDistance(330);
                this.Size = new System.Drawing.Size(1000, 670);
            }
        }
        /// <summary>
        /// Saves placement and splitter distance into the static fields for the next instance.
        /// </summary>
        private void Form2_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = this.Location.X;
            locationY = this.Location.Y;
            formHeight = this.Height;
            formWidth = this.Width;
            splitterDistance = catBrowser.getSplitterDistance();
        }
        /// <summary>
        /// Checking the box re-enables Type Name Configuration only if a single type is selected.
        /// Unchecking always disables it.
        /// </summary>
        private void cbKeepOldDimensions_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                if (selectedElementId != null) buttonTypeNameConfiguration.Enabled = true;
            }
            else
            {
                buttonTypeNameConfiguration.Enabled = false;
            }
        }
        /// <summary>
        /// Collects the ids of a fixed list of loadable-family categories that exist in oDocument,
        /// minus excludeCategories. It then narrows them to the predefined categories when any of
        /// those are given. The result replaces whatever familyHash held on entry.
        /// </summary>
        public static void FillCategories(Document oDocument, ref HashSet<ElementId> familyHash, HashSet<BuiltInCategory> predefinedCategories = null, List<int> excludeCategories = null)
        {
            Categories documentCategories = oDocument.Settings.Categories;
            Category cat = null;
            familyHash = new HashSet<ElementId>();
            HashSet<ElementId> allCategories = new HashSet<ElementId>();
            List<Category> tempCategories = new List<Category>();
            // Each candidate category is looked up in the document and added only when found, so
            // categories that are absent drop out.
            cat = documentCategories.get_Item(BuiltInCategory.OST_DuctTerminal); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item((BuiltInCategory)(-2005301)); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_CableTrayFitting); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Casework); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Columns); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_CommunicationDevices); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_ConduitFitting); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_DataDevices); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Doors); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_DuctAccessory); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_DuctFitting); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_ElectricalEquipment); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_ElectricalFixtures); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Entourage); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_FireAlarmDevices); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Furniture); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_FurnitureSystems); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_GenericModel); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_LightingDevices); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_LightingFixtures); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Mass); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_MechanicalEquipment); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_NurseCallDevices); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Parking); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_PipeAccessory); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_PipeFitting); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Planting); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_PlumbingFixtures); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_SecurityDevices); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Site); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_SpecialityEquipment); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Sprinklers); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_StructuralColumns); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_StructConnections); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_StructuralFoundation); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_StructuralFraming); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_StructuralStiffener); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_TelephoneDevices); if (cat != null) tempCategories.Add(cat);
            cat = documentCategories.get_Item(BuiltInCategory.OST_Windows); if (cat != null) tempCategories.Add(cat);


            // The list is sorted by category name before its ids are copied into allCategories.
            tempCategories = tempCategories.OrderBy(x => x.Name).ToList();
            //fill all categories to allCategories hashset
            foreach (Category ct in tempCategories)
            {
                if (!allCategories.Contains(ct.Id))
                    allCategories.Add(ct.Id);
            }
            if (excludeCategories != null)
            {
                foreach (int cId in excludeCategories)
                {
                    // Removes excluded ids. An id that is not in the set is simply not found.
                    try { allCategories.Remove(new ElementId(cId)); }
                    catch { }
                }
            }


            // With no predefined categories, or an empty set of them, every collected category is
            // returned.
            if (predefinedCategories == null || predefinedCategories != null && predefinedCategories.Count == 0)
            {
                familyHash = allCategories;
            }
            else
            {
                // Example: predefined {Doors, Windows} with both present yields just those two
                // ids. If the first predefined category is missing, familyHash is still empty
                // after that step, so it falls back to allCategories. From then on the two names
                // refer to the same set object.
                foreach (BuiltInCategory category in predefinedCategories)
                {
                    try
                    {
                        cat = documentCategories.get_Item(category);
                        if (cat != null && cat.Id != null && allCategories.Contains(cat.Id))
                        {
                            if (!familyHash.Contains(cat.Id))
                            {
                                familyHash.Add(cat.Id);
                            }
                        }
                        if (familyHash == null || familyHash != null && familyHash.Count == 0)
                        {
                            familyHash = allCategories;
                        }
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Opens the selected type's family as a separate document. Stale .rfa files are deleted
        /// first, then the family is saved under fam.Name + ".rfa" via ApplicationData.GetFileName,
        /// the in-memory family document is closed, and the saved file is opened and activated.
        /// </summary>
        private void buttonEditFamily_Click(object sender, EventArgs e)
        {
            TryToDeleteAllRfaFilesInAppDataFolder();
            if (selectedElementId != null)
            {
                Element element = CollectorUtils.GetElement(_document, selectedElementId);
                FamilySymbol symb = (FamilySymbol)element;
                Family fam = symb.Family;
                try
                {
                    // EditFamily gives an in-memory family document. It is saved to disk and then
                    // closed without saving, because OpenAndActivateDocument opens the saved path.
                    Document famDoc = _document.EditFamily(fam);
                    string fileName = fam.Name + ".rfa";

                    string path = ApplicationData.GetFileName(fileName, true);
                    famDoc.SaveAs(path);
                    famDoc.Close(false);
                    _uiApp.OpenAndActivateDocument(path);
                }
                catch (System.Exception)
                {
                    string caption = Ac.Mui.Localization.GetString("messageBoxCaptionMessage");
                    // The message is chosen by cause: not editable first, then in-place, otherwise
                    // a generic cannot-edit message.
                    if (!fam.IsEditable)
                    {
                        string p = Ac.Mui.Localization.GetString("messageFamilyIsNotEditable");
                        DialogResult dr = MessageBox.Show(p, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        return;
                    }
                    else if (fam.IsInPlace)
                    {
                        string p = Ac.Mui.Localization.GetString("messageFamilyEditIsInPlace");
                        DialogResult dr = MessageBox.Show(p, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                        return;
                    }
                    string message = Ac.Mui.Localization.GetString("messageCantEditFamily");
                    DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
        }
        /// <summary>
        /// Deletes every .rfa file in the application-data folder built from the roaming
        /// ApplicationData path plus product and sub-product folder names. A missing folder means
        /// nothing to do, and each file's failure is ignored.
        /// </summary>
        private void TryToDeleteAllRfaFilesInAppDataFolder()
        {
            string myDocs = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string productD47 = Properties.Resources.ApplicationData_ProductD47;
            string subProductD47 = Properties.Resources.ApplicationData_SubProductD47;
            // Values from ConfigAppDomain take precedence; the resource strings are only the
            // defaults.
            string prodD47 = ConfigAppDomain.GetValue("ApplicationData_ProductD47", productD47);
            string subD47 = ConfigAppDomain.GetValue("ApplicationData_SubProductD47", subProductD47);
            string partnerStr = System.IO.Path.Combine(prodD47, subD47);
            var applicationDataFolderFull = System.IO.Path.Combine(myDocs, partnerStr);
            if (System.IO.Directory.Exists(applicationDataFolderFull))
            {
                try
                {
                    string[] rfaFiles = System.IO.Directory.GetFiles(applicationDataFolderFull, "*.rfa");
                    foreach (string file in rfaFiles)
                    {
                        if (!String.IsNullOrEmpty(file) && System.IO.File.Exists(file))
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(file);
                            // Read-only files are made writable first, because File.Delete fails
                            // on read-only files.
                            if (fi.IsReadOnly)
                            {
                                try { fi.IsReadOnly = false; }
                                catch { }
                            }
                        }
                        try { System.IO.File.Delete(file); }
                        catch { }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Starts a process on the given path, so the shell opens it with the associated program.
        /// The single object parameter matches the WaitCallback delegate shape.
        /// </summary>
        private static void OpenFamily(Object stateInfo)
        {
            String path = (String)stateInfo;
            System.Diagnostics.Process.Start(path);
        }
        /// <summary>
        /// Cancel closes this dialog and, when one was set, the parent form.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
            if (_BIDForm != null)
            {
                _BIDForm.Close();
            }
        }
        /// <summary>
        /// Shows the type-naming form for the selected type and stores its result on the
        /// controller.
        /// </summary>
        private void buttonTypeNameConfiguration_Click(object sender, EventArgs e)
        {
            // Accepts either an instance id or a type id. For any other element fSymbol stays null
            // and is passed on as null.
            Element element = CollectorUtils.GetElement(_document, selectedElementId);
            FamilySymbol fSymbol = null;
            if (element is FamilyInstance)
            {
                FamilyInstance instance = (FamilyInstance)element;
                fSymbol = instance.Symbol;
            }
            else if (element is FamilySymbol)
            {
                fSymbol = (FamilySymbol)element;
            }
            // Needs _cbc to have been set through the controller-taking Initialize overload or
            // SetCBC.
            _cbc.ntn = TypeNamingController.ShowForm(fSymbol);
        }
        public void SetCBC(CategoryBrowserController cbc)
        {
            _cbc = cbc;
        }
        private void catBrowser_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Help for this dialog is the shared help from ConfigAppDomain, regardless of which
        /// control had focus.
        /// </summary>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }

        /// <summary>
        /// Runs once on load: resets exitCode, wires drag-and-drop only when
        /// EnableDragDropWithSymbolPlace is set, and starts with Load Type disabled until a
        /// selection enables it.
        /// </summary>
        private void CategoryBrowserForm_Load(object sender, EventArgs e)
        {
            exitCode = String.Empty;
            if (EnableDragDropWithSymbolPlace)
            {
                catBrowser.DragDropEvent += catBrowser_DragDropEvent;
            }
            buttonLoadType.Enabled = false;

        }

        /// <summary>
        /// A drop goes through the default path, so the type is loaded if needed and placement
        /// starts.
        /// </summary>
        private void catBrowser_DragDropEvent(object sender, EventArgs e)
        {
            LoadOrPromptToPlaceFamilySymbol();
        }

        /// <summary>
        /// The button only loads; false skips the placement request.
        /// </summary>
        private void buttonLoadType_Click(object sender, EventArgs e)
        {
            LoadOrPromptToPlaceFamilySymbol(false);
        }

        /// <summary>
        /// For a single type, it loads the family from the browsed document into the active one
        /// when the two differ, then optionally asks Revit to start placing it. For a
        /// multi-selection, it loads each type's family with a marquee progress bar and reports
        /// failures together. Errors are swallowed at the outer level.
        /// </summary>
        private void LoadOrPromptToPlaceFamilySymbol(bool promtToPlace = true)
        {
            if (selectedElementId != null)
            {
                try
                {
                    // Without an active document nothing is loaded. The else branch explains why,
                    // and closes the dialog unless the active document is a family document.
                    if (_uiApp != null && _uiApp != null && _uiApp?.ActiveUIDocument != null && _uiApp?.ActiveUIDocument.Document != null)
                    {
                        Element element = CollectorUtils.GetElement(_document, selectedElementId);
                        if (element != null)
                        {
                            Document famDoc = null;
                            FamilySymbol symb = (FamilySymbol)element;
                            if (symb != null)
                            {
                                string newSymbolName = symb.Name;
                                // Same title means the type already lives in the active document,
                                // so no load is needed and the original symbol is placed.
                                if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                                {
                                    try
                                    {
                                        famDoc = _document.EditFamily(symb.Family);
                                        var LoadOptions = new SampleFamilyLoadOptions();
                                        // LoadFamily returns the family in the active document.
                                        // Its types are searched by the original type name, so
                                        // symb ends up as the active document's copy, or null if
                                        // no name matches.
                                        var family = famDoc.LoadFamily(_uiApp.ActiveUIDocument.Document, LoadOptions);
                                        symb = null;
                                        foreach (FamilySymbol fs in ElementInfoUtils.Symbols(family))
                                            if (fs != null && fs.Name.Equals(newSymbolName)) symb = fs;
                                        famDoc.Close(false);
                                    }
                                    catch (Exception e1)
                                    {
                                        // Messages are shown in order: not editable, then
                                        // in-place, then the exception text. symb is then cleared
                                        // so no placement follows.
                                        string caption = ConfigAppDomain.GetComponentName();
                                        if (!symb.Family.IsEditable)
                                        {
                                            string p = Ac.Mui.Localization.GetString("messageFamilyIsNotEditable");
                                            DialogResult dr = MessageBox.Show(p, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                            famDoc.Close(false);
                                        }
                                        if (symb.Family.IsInPlace)
                                        {
                                            string p = Ac.Mui.Localization.GetString("messageFamilyEditIsInPlace");
                                            DialogResult dr = MessageBox.Show(p, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                            famDoc.Close(false);
                                        }
                                        string message = e1.Message;
                                        DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                        symb = null;
                                    }
                                }
                                // Placement is requested only when a loaded or local type is
                                // available and promtToPlace is true.
                                if (symb != null & promtToPlace)
                                {
                                    try
                                    {//enters family placing tool, which enables user to selct a level, place element and read it's data
                                        //WARNING - size of the element in view must be different from the size in element list in form (resizing the element)
                                        _uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(symb);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        System.Windows.Forms.MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An active family document gets an information message and the dialog
                        // stays open. Otherwise there is no active document, so the message is
                        // shown and the dialog closes.
                        if (_uiApp != null && _uiApp != null && _uiApp?.ActiveUIDocument != null && _uiApp?.ActiveUIDocument.Document != null && _uiApp.ActiveUIDocument.Document.IsFamilyDocument)
                        {
                            MessageBox.Show(Ac.Mui.Localization.GetString("messageDragDropIsDisabledInFamilyDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(Ac.Mui.Localization.GetString("messageNoActiveDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            Close();
                        }

                    }
                }
                catch
                {

                }
            }
            else if (selectedElementIds != null && selectedElementIds.Count > 0)
            {
                // The multi-selection branch acts only when the browsed document differs from the
                // active one. Types already in the active document need no loading.
                try
                {
                    if (_uiApp != null && _uiApp != null && _uiApp?.ActiveUIDocument != null && _uiApp?.ActiveUIDocument.Document != null)
                    {
                        if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                        {
                            Progress.Show(true);
                            Progress.ProgressMargue();
                            // The counter drives the progress comment. For 3 types the comments
                            // read "Loading 1/3, <name>", "Loading 2/3, <name>" and "Loading 3/3,
                            // <name>". Unresolved ids still advance it.
                            int count = selectedElementIds.Count;
                            int cdx = 1;
                            List<String> NotLoadedTypes = new List<string>();
                            foreach (ElementId selectedElementId in selectedElementIds)
                            {
                                if (selectedElementId != null)
                                {
                                    Element element = CollectorUtils.GetElement(_document, selectedElementId);
                                    if (element != null)
                                    {
                                        Document famDoc = null;
                                        FamilySymbol symb = (FamilySymbol)element;
                                        Progress.SetComment(string.Format("Loading {0}/{1}, {2}", cdx, count, symb.Name));
                                        cdx++;
                                        try
                                        {
                                            famDoc = _document.EditFamily(symb.Family);
                                            // Loads without the load-options object used in the
                                            // single-type path.
                                            var family = famDoc.LoadFamily(_uiApp.ActiveUIDocument.Document); ;
                                            famDoc.Close(false);
                                        }
                                        catch (Exception e1)
                                        {
                                            // Each failure is recorded as "Family : Type -
                                            // message", and the loop carries on with the next
                                            // type.
                                            NotLoadedTypes.Add(symb.Family.Name + " : " + symb.Name + " - " + e1.Message);
                                            if (famDoc != null) famDoc.Close(false);
                                        }
                                    }
                                    else
                                    {
                                        Progress.SetComment(string.Format("Loading {0}/{1}, {2}", cdx, count, ""));
                                        cdx++;
                                    }
                                }
                            }
                            // The progress bar is hidden before the summary box, so the two do not
                            // overlap.
                            if (Progress.IsShown) Progress.Hide();

                            if (NotLoadedTypes != null && NotLoadedTypes.Count > 0)
                            {
                                string message = Ac.Mui.Localization.GetString("messageNotLoadedTypes");
                                // The localized header is followed by one failure per line.
                                foreach (string s in NotLoadedTypes) { message = message + s + "\n"; }
                                MessageBox.Show(message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);

                            }
                        }
                    }

                }
                catch
                {
                    if (Progress.IsShown) Progress.Hide();
                }
            }

        }

        /// <summary>
        /// Called from OK. When the selected type comes from another document, this loads its
        /// family into the active document and points selectedElementId at the type there with the
        /// same name. If loading fails or no name matches, selectedElementId keeps the browsed
        /// document's id.
        /// </summary>
        private void AutomaticallyLoadAnfFixSelectedId()
        {
            try
            {
                if (selectedElementId != null)
                {
                    try
                    {
                        if (_uiApp != null && _uiApp != null && _uiApp?.ActiveUIDocument != null && _uiApp?.ActiveUIDocument.Document != null)
                        {
                            Element element = CollectorUtils.GetElement(_document, selectedElementId);
                            if (element != null)
                            {
                                Document famDoc = null;
                                FamilySymbol symb = (FamilySymbol)element;
                                if (symb != null)
                                {
                                    string newSymbolName = symb.Name;
                                    // Same title means the type already belongs to the active
                                    // document, and the id is kept as is.
                                    if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                                    {
                                        try
                                        {
                                            famDoc = _document.EditFamily(symb.Family);
                                            var family = famDoc.LoadFamily(_uiApp.ActiveUIDocument.Document);
                                            symb = null;
                                            foreach (FamilySymbol fs in ElementInfoUtils.Symbols(family))
                                                if (fs != null && fs.Name.Equals(newSymbolName)) symb = fs;
                                            famDoc.Close(false);
                                        }
                                        catch (Exception e1)
                                        {
                                            string caption = ConfigAppDomain.GetComponentName();
                                            if (!symb.Family.IsEditable)
                                            {
                                                string p = Ac.Mui.Localization.GetString("messageFamilyIsNotEditable");
                                                DialogResult dr = MessageBox.Show(p, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                                famDoc.Close(false);
                                            }
                                            if (symb.Family.IsInPlace)
                                            {
                                                string p = Ac.Mui.Localization.GetString("messageFamilyEditIsInPlace");
                                                DialogResult dr = MessageBox.Show(p, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                                famDoc.Close(false);
                                            }
                                            string message = e1.Message;
                                            DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                            symb = null;
                                        }
                                        if (symb != null)
                                        {
                                            // From here on SelectedElementId refers to an element
                                            // of the active document.
                                            selectedElementId = symb.Id;
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // Without an active document the user is told why. The dialog closes
                            // unless the active document is a family document.
                            if (_uiApp != null && _uiApp != null && _uiApp?.ActiveUIDocument != null && _uiApp?.ActiveUIDocument.Document != null && _uiApp.ActiveUIDocument.Document.IsFamilyDocument)
                            {
                                MessageBox.Show(Ac.Mui.Localization.GetString("messageDragDropIsDisabledInFamilyDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                            {
                                MessageBox.Show(Ac.Mui.Localization.GetString("messageNoActiveDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                Close();
                            }

                        }
                    }
                    catch
                    {

                    }


                }
            }
            catch { }
        }
        /// <summary>
        /// Passes the flag straight to catBrowser.
        /// </summary>
        public void SetReselectLeavesForWindowsCase(bool p)
        {
            catBrowser.SetReselectLeavesForWindowsCase(p);
        }
        /// <summary>
        /// Adds an open document to the combo box unless a row with the same title and hash code
        /// already exists. The current selection index is preserved across the rebind.
        /// </summary>
        public void AddNewDocumentToComboxDocuments(string title, int curHashCode)
        {
            if (CheckIfDataTableContainsEntry(title, curHashCode))
            {
            }
            else
            {
                int curInx = 0;
                // The index is captured before rebinding, because resetting DataSource moves the
                // selection.
                if (comboBoxDocuments != null && comboBoxDocuments.Items != null && comboBoxDocuments.Items.Count > 0 && comboBoxDocuments.SelectedIndex > -1)
                    curInx = comboBoxDocuments.SelectedIndex;
                DataRow r = DTApplicationDocuments.NewRow();
                r[MCategoryBrowserConstants.ColumnName_Title] = title;
                r[MCategoryBrowserConstants.ColumnName_HashCode] = curHashCode;
                DTApplicationDocuments.Rows.Add(r);

                comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
                comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
                comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
                // Assigning SelectedIndex raises SelectedIndexChanged when the index changes,
                // which reruns the document switch.
                comboBoxDocuments.SelectedIndex = curInx;
                // A second document makes switching possible, so the combo box is enabled. It is
                // never disabled here.
                if (comboBoxDocuments.Items.Count > 1) comboBoxDocuments.Enabled = true;
            }

        }
        /// <summary>
        /// check if DTApplicationDocuments contains document with specified title and hashcode
        /// </summary>
        /// <param name="title"></param>
        /// <param name="curHashCode"></param>
        /// <returns></returns>
        private bool CheckIfDataTableContainsEntry(string title, int curHashCode)
        {
            // Linear scan for a row matching both title and hash code. Rows that fail the casts
            // are skipped.
            bool res = false;
            if (DTApplicationDocuments != null && DTApplicationDocuments.Rows != null && DTApplicationDocuments.Rows.Count > 0)
            {
                foreach (DataRow r in DTApplicationDocuments.Rows)
                {
                    try
                    {
                        if (r[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && (int)r[MCategoryBrowserConstants.ColumnName_HashCode] == curHashCode)
                        {
                            res = true;
                            break;
                        }
                    }
                    catch { }
                }
            }
            // Creates the table when it is missing, so a caller can add rows right after a false
            // result.
            if (DTApplicationDocuments == null)
            {
                InitializeDTApplicationDocumentsTable();
            }

            return res;
        }

        /// <summary>
        /// Removes a closed document's row and keeps a sensible selection. If the removed document
        /// was selected, the active document's row is selected next. Otherwise the same document
        /// stays selected. An emptied table closes the dialog.
        /// </summary>
        public void RemoveDocumentFromComboBoxDocuments(string title, int docHashCode)
        {

            if (DTApplicationDocuments != null && DTApplicationDocuments.Rows != null && DTApplicationDocuments.Rows.Count > 0)
            {
                DataRow dr = null;
                bool isnotSelected = false;
                int selectedInx = -1;
                int curSelected = comboBoxDocuments.SelectedIndex;
                object selecteditem = comboBoxDocuments.SelectedItem;
                foreach (DataRow r in DTApplicationDocuments.Rows)
                {
                    // After the loop, selectedInx is the removed row's index when a match was
                    // found.
                    selectedInx++;
                    try
                    {
                        if (r[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && (int)r[MCategoryBrowserConstants.ColumnName_HashCode] == docHashCode)
                        {
                            dr = r;
                            break;
                        }
                    }
                    catch { }
                }
                if (selectedInx < 0) selectedInx = 0;
                if (selecteditem != null)
                {
                    DataRowView selectedRow = selecteditem as DataRowView;
                    if (selectedRow != null)
                    {
                        if (selectedRow[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && (int)selectedRow[MCategoryBrowserConstants.ColumnName_HashCode] == docHashCode)
                        {
                            // isnotSelected becomes true when the row being removed is the one
                            // currently selected.
                            isnotSelected = true;
                        }
                    }
                }
                if (dr != null)
                {
                    DTApplicationDocuments.Rows.Remove(dr);
                    // If the removed row was the last one, the else branch closes the dialog.
                    if (DTApplicationDocuments.Rows.Count > 0)
                    {
                        comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
                        comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
                        comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
                        if (isnotSelected)
                        {
                            try
                            {
                                int iii = -1;
                                foreach (DataRow r in DTApplicationDocuments.Rows)
                                {
                                    iii++;
                                    try
                                    {
                                        // Looks for the active document's row. If none matches,
                                        // iii ends at the last row's index.
                                        if (r[MCategoryBrowserConstants.ColumnName_Title].Equals(_uiApp.ActiveUIDocument.Document.Title) && (int)r[MCategoryBrowserConstants.ColumnName_HashCode] == _uiApp.ActiveUIDocument.Document.GetHashCode())
                                        {
                                            break;
                                        }
                                    }
                                    catch { }
                                }
                                comboBoxDocuments.SelectedIndex = iii;
                            }
                            catch
                            {
                                comboBoxDocuments.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            // Example: rows A, B, C, D with C selected (index 2). Removing D
                            // (index 3) keeps index 2, which is still C. Removing B (index 1)
                            // selects index 1, which is C after the shift.
                            if (selectedInx > curSelected)
                            {
                                comboBoxDocuments.SelectedIndex = curSelected;
                            }
                            else
                            {
                                if (curSelected - 1 >= 0)
                                    comboBoxDocuments.SelectedIndex = curSelected - 1;
                                else comboBoxDocuments.SelectedIndex = 0;
                            }
                        }
                        // Switching needs at least two documents, so the combo box is enabled only
                        // then.
                        if (comboBoxDocuments.Items.Count > 1) comboBoxDocuments.Enabled = true;
                        else comboBoxDocuments.Enabled = false;

                    }
                    else
                        Close();

                }
            }

        }

        /// <summary>
        /// Updates a renamed document's title. The row is found by hash code alone, since the title
        /// is what changed. The combo box is rebound only when a title actually changed.
        /// </summary>
        public void RenameDocumentInDTApplicationDocumentsTable(string newTitle, int hashcode)
        {
            try
            {
                bool isNew = false;
                foreach (DataRow r in DTApplicationDocuments.Rows)
                {
                    try
                    {
                        if ((int)r[MCategoryBrowserConstants.ColumnName_HashCode] == hashcode)
                        {
                            if (!r[MCategoryBrowserConstants.ColumnName_Title].Equals(newTitle))
                            {
                                isNew = true;
                                r[MCategoryBrowserConstants.ColumnName_Title] = newTitle;
                            }
                            break;
                        }
                    }
                    catch { }
                }
                if (isNew && comboBoxDocuments != null && comboBoxDocuments.Items != null && comboBoxDocuments.Items.Count > 0)
                {
                    int curInx = comboBoxDocuments.SelectedIndex;
                    // Rebinding makes the combo box show the new title. The old index is restored
                    // afterwards.
                    comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;

                    comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
                    comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
                    try
                    {
                        comboBoxDocuments.SelectedIndex = curInx;
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {

                // The localized format string receives the exception message as its argument.
                MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageRenamingError"),ex.Message), ConfigAppDomain.GetComponentDisplayName(),
                               MessageBoxButtons.OK, MessageBoxIcon.Error); 
            }

        }

        /// <summary>
        /// Lets the list view hold several items, which enables the multi-selection branch of
        /// ItemSelectedEventHandler and the multi-type load.
        /// </summary>
        internal void EnableMultiSelction()
        {
            catBrowser.ListViewImages.MultiSelect = true;
        }

        #region Designer
        /// <summary>
        /// Container for designer components. Dispose releases it when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button button1;
        internal System.Windows.Forms.Panel topPanel;
        /// <summary>
        /// Hosts the type list and tree. All selection events and the drag-drop event come from
        /// here.
        /// </summary>
        private MUniversalTypeBrowser catBrowser;
        private System.Windows.Forms.CheckBox checkBoxKeepOldDimensions;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonEditFamily;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonTypeNameConfiguration;
        /// <summary>
        /// The search panel in the lower-left cell. Its results arrive through
        /// FoundFamiliesCallBack.
        /// </summary>
        private MFamilySearchControl1 familySearchControl;
        public System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        public System.Windows.Forms.RadioButton radioButtonMaleConnection;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSuper;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// Three-row layout: row 0 holds the checkbox or the document combo box, row 1 the browser
        /// spanning both columns, and row 2 the search panel and the button bar.
        /// </summary>
        public System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        public System.Windows.Forms.RadioButton radioButtonFemaleConnection;
        /// <summary>
        /// Public so that callers can adjust the button directly. Its enabled state is still reset
        /// by the selection handlers.
        /// </summary>
        public System.Windows.Forms.Button buttonLoadType;

        protected override void Dispose(bool disposing)
        {
            // Releases the designer components only on explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The bottom bar has seven columns: male and female connection radio
        /// buttons, Type Name Configuration, Load Type, Edit Family, OK and Cancel. OK and Edit
        /// Family start disabled, Edit Family and Type Name Configuration start hidden, the radio
        /// buttons are hidden, and the keep-dimensions checkbox starts checked. Click, load and
        /// closing handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonEditFamily = new System.Windows.Forms.Button();
            this.buttonTypeNameConfiguration = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxKeepOldDimensions = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.radioButtonFemaleConnection = new System.Windows.Forms.RadioButton();
            this.radioButtonMaleConnection = new System.Windows.Forms.RadioButton();
            this.buttonLoadType = new System.Windows.Forms.Button();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.familySearchControl = new MFamilySearchControl1();
            this.catBrowser = new MUniversalTypeBrowser();
            this.tableLayoutPanelSuper = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel5.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanelSuper.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonEditFamily
            // 
            this.buttonEditFamily.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonEditFamily.AutoSize = true;
            this.buttonEditFamily.Enabled = false;
            this.buttonEditFamily.Location = new System.Drawing.Point(465, 3);
            this.buttonEditFamily.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonEditFamily.Name = "buttonEditFamily";
            this.buttonEditFamily.Size = new System.Drawing.Size(80, 23);
            this.buttonEditFamily.TabIndex = 1;
            this.buttonEditFamily.Text = "Edit Family";
            this.buttonEditFamily.UseVisualStyleBackColor = true;
            this.buttonEditFamily.Visible = false;
            this.buttonEditFamily.Click += new System.EventHandler(this.buttonEditFamily_Click);
            // 
            // buttonTypeNameConfiguration
            // 
            this.buttonTypeNameConfiguration.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonTypeNameConfiguration.AutoSize = true;
            this.buttonTypeNameConfiguration.Enabled = false;
            this.buttonTypeNameConfiguration.Location = new System.Drawing.Point(236, 3);
            this.buttonTypeNameConfiguration.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonTypeNameConfiguration.Name = "buttonTypeNameConfiguration";
            this.buttonTypeNameConfiguration.Size = new System.Drawing.Size(137, 23);
            this.buttonTypeNameConfiguration.TabIndex = 3;
            this.buttonTypeNameConfiguration.Text = "Type Name Configuration";
            this.buttonTypeNameConfiguration.UseVisualStyleBackColor = true;
            this.buttonTypeNameConfiguration.Visible = false;
            this.buttonTypeNameConfiguration.Click += new System.EventHandler(this.buttonTypeNameConfiguration_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonOK.AutoSize = true;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(551, 3);
            this.buttonOK.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 23);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "Ok";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.okButton_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonCancel.AutoSize = true;
            this.buttonCancel.Location = new System.Drawing.Point(637, 3);
            this.buttonCancel.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(80, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // checkBoxKeepOldDimensions
            // 
            this.checkBoxKeepOldDimensions.AutoSize = true;
            this.checkBoxKeepOldDimensions.Checked = true;
            this.checkBoxKeepOldDimensions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxKeepOldDimensions.Location = new System.Drawing.Point(6, 3);
            this.checkBoxKeepOldDimensions.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.checkBoxKeepOldDimensions.Name = "checkBoxKeepOldDimensions";
            this.checkBoxKeepOldDimensions.Size = new System.Drawing.Size(123, 17);
            this.checkBoxKeepOldDimensions.TabIndex = 0;
            this.checkBoxKeepOldDimensions.Text = "Keep old dimensions";
            this.checkBoxKeepOldDimensions.UseVisualStyleBackColor = true;
            this.checkBoxKeepOldDimensions.CheckedChanged += new System.EventHandler(this.cbKeepOldDimensions_CheckedChanged);
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutPanel5.AutoSize = true;
            this.tableLayoutPanel5.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel5.ColumnCount = 7;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.Controls.Add(this.buttonTypeNameConfiguration, 2, 0);
            this.tableLayoutPanel5.Controls.Add(this.buttonEditFamily, 4, 0);
            this.tableLayoutPanel5.Controls.Add(this.radioButtonFemaleConnection, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.radioButtonMaleConnection, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.buttonCancel, 6, 0);
            this.tableLayoutPanel5.Controls.Add(this.buttonOK, 5, 0);
            this.tableLayoutPanel5.Controls.Add(this.buttonLoadType, 3, 0);
            this.tableLayoutPanel5.Location = new System.Drawing.Point(227, 615);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.Size = new System.Drawing.Size(494, 29);
            this.tableLayoutPanel5.TabIndex = 43;
            // 
            // radioButtonFemaleConnection
            // 
            this.radioButtonFemaleConnection.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.radioButtonFemaleConnection.AutoSize = true;
            this.radioButtonFemaleConnection.Location = new System.Drawing.Point(114, 6);
            this.radioButtonFemaleConnection.Name = "radioButtonFemaleConnection";
            this.radioButtonFemaleConnection.Size = new System.Drawing.Size(116, 17);
            this.radioButtonFemaleConnection.TabIndex = 4;
            this.radioButtonFemaleConnection.Text = "Female Connection";
            this.radioButtonFemaleConnection.UseVisualStyleBackColor = true;
            this.radioButtonFemaleConnection.Visible = false;
            // 
            // radioButtonMaleConnection
            // 
            this.radioButtonMaleConnection.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.radioButtonMaleConnection.AutoSize = true;
            this.radioButtonMaleConnection.Checked = true;
            this.radioButtonMaleConnection.Location = new System.Drawing.Point(3, 6);
            this.radioButtonMaleConnection.Name = "radioButtonMaleConnection";
            this.radioButtonMaleConnection.Size = new System.Drawing.Size(105, 17);
            this.radioButtonMaleConnection.TabIndex = 5;
            this.radioButtonMaleConnection.TabStop = true;
            this.radioButtonMaleConnection.Text = "Male Connection";
            this.radioButtonMaleConnection.UseVisualStyleBackColor = true;
            this.radioButtonMaleConnection.Visible = false;
            // 
            // buttonLoadType
            // 
            this.buttonLoadType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonLoadType.AutoSize = true;
            this.buttonLoadType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.buttonLoadType.Location = new System.Drawing.Point(379, 3);
            this.buttonLoadType.MinimumSize = new System.Drawing.Size(80, 23);
            this.buttonLoadType.Name = "buttonLoadType";
            this.buttonLoadType.Size = new System.Drawing.Size(80, 23);
            this.buttonLoadType.TabIndex = 6;
            this.buttonLoadType.Text = "Load Type";
            this.buttonLoadType.UseVisualStyleBackColor = true;
            this.buttonLoadType.Click += new System.EventHandler(this.buttonLoadType_Click);
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 2;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanel3, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.catBrowser, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanel5, 1, 2);
            this.tableLayoutPanelMain.Controls.Add(this.checkBoxKeepOldDimensions, 0, 0);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(11, 11);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.RowCount = 3;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(724, 647);
            this.tableLayoutPanelMain.TabIndex = 44;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.familySearchControl, 0, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 510);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(218, 134);
            this.tableLayoutPanel3.TabIndex = 46;
            // 
            // familySearchControl
            // 
            this.familySearchControl.AutoSize = true;
            this.familySearchControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.familySearchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.familySearchControl.FilterAssemblys = false;
            this.familySearchControl.Location = new System.Drawing.Point(3, 3);
            this.familySearchControl.Name = "familySearchControl";
            this.familySearchControl.SearchCondition = null;
            this.familySearchControl.SearchTypes = null;
            this.familySearchControl.Size = new System.Drawing.Size(212, 128);
            this.familySearchControl.TabIndex = 42;
            // 
            // catBrowser
            // 
            this.tableLayoutPanelMain.SetColumnSpan(this.catBrowser, 2);
            this.catBrowser.DataTable = null;
            this.catBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.catBrowser.Location = new System.Drawing.Point(3, 26);
            this.catBrowser.Name = "catBrowser";
            this.catBrowser.ShowAllFamilySymbols = false;
            this.catBrowser.Size = new System.Drawing.Size(718, 478);
            this.catBrowser.TabIndex = 0;
            this.catBrowser.Load += new System.EventHandler(this.catBrowser_Load);
            // 
            // tableLayoutPanelSuper
            // 
            this.tableLayoutPanelSuper.ColumnCount = 1;
            this.tableLayoutPanelSuper.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelSuper.Controls.Add(this.tableLayoutPanelMain, 0, 0);
            this.tableLayoutPanelSuper.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelSuper.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelSuper.Name = "tableLayoutPanelSuper";
            this.tableLayoutPanelSuper.Padding = new System.Windows.Forms.Padding(8, 8, 8, 4);
            this.tableLayoutPanelSuper.RowCount = 1;
            this.tableLayoutPanelSuper.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelSuper.Size = new System.Drawing.Size(746, 665);
            this.tableLayoutPanelSuper.TabIndex = 45;
            // 
            // MUniversalTypeBrowserForm
            // 
            this.ClientSize = new System.Drawing.Size(746, 665);
            this.Controls.Add(this.tableLayoutPanelSuper);
            this.Name = "MCategoryBrowserForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Category Browser";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form2_FormClosing);
            this.Load += new System.EventHandler(this.CategoryBrowserForm_Load);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanelSuper.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Signature matching FoundFamiliesCallBack. InitializeSearchComponent creates an instance
        /// and hands it to the search control.
        /// </summary>
        private delegate void FoundFamilies(HashSet<ElementId> filteredFamilies, MSearchRequestManager searchRequest, bool showMessage);
    }
}
