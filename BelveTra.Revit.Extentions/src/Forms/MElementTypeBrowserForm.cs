/*
 * Lets the user browse element types, mostly family symbols, by category in a Revit document and
 * pick one or several of them. The user can then confirm the choice, edit the family, or load the
 * chosen types from another open document into the active one. The Initialize overloads set
 * `_uiApp` and `_document`, give the search control family ids and fill `catBrowser`. They also
 * register `ItemSelectedEventHandler` and `TreeAfterSelectEventHandler`, which keep
 * `selectedElementId` or `selectedElementIds` and the enabled state of the buttons in step with
 * the selection. When `ReplaceKeepOdlDimensionsWithDocumentCombobox` runs before initialization, a
 * static document combobox bound to `DTApplicationDocuments` lets the user switch the browsed
 * document. Static fields keep the window bounds from one closing to the next opening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;
using System.Data;
using BelveTra.Revit.Extentions.Properties;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Geometry;
using Ac.Mui;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Form = System.Windows.Forms.Form;

namespace BelveTra.Revit.Extentions.Forms;

public partial class MElementTypeBrowserForm : Form, IF1Help
{
    /// <summary>
    /// Static, so every instance of the form shares these values. `Form2_FormClosing` writes them
    /// and `SetPosition` reads them. A `locationX` of 0 means nothing has been saved yet, and a
    /// form last closed at X = 0 also falls back to the default position.
    /// </summary>
    private static int locationX;
    private static int locationY;
    private static int formHeight;
    private static int formWidth;
    private static int splitterDistance;
    /// <summary>
    /// Signature that `familySearchControl.SetSearchCallback` receives; `FoundFamiliesCallBack` is
    /// wrapped in this type in `InitializeSearchComponent`.
    /// </summary>
    private delegate void FoundFamilies(HashSet<ElementId> filteredFamilies, MSearchRequestManager searchRequest, bool showMessage);
    private UIApplication _uiApp;
    /// <summary>
    /// The document the browser currently lists. It can differ from the active UI document after
    /// the user switches in the combobox. Several handlers compare its Title with the active
    /// document's Title to decide whether Load Type applies.
    /// </summary>
    private Document _document;
    /// <summary>
    /// Set for a single list selection or for a tree node holding a FamilySymbol.
    /// `ItemSelectedEventHandler` resets both this and `selectedElementIds` to null before filling
    /// one of them, so a multi-selection leaves this null.
    /// </summary>
    private ElementId selectedElementId = null;
    private List<ElementId> selectedElementIds = null;
    /// <summary>
    /// Parent form that is closed together with this one on OK and on Cancel.
    /// </summary>
    private Form _BIDForm = null;
    private List<int> _selectedElementsIds;
    /// <summary>
    /// Public so callers can swap the naming controller. `buttonTypeNameConfiguration_Click` shows
    /// its form and stores the result on `_cbc`.
    /// </summary>
    public ITypeNamingController TypeNamingController = new TypeNamingDefaultController(true);
    private CategoryBrowserController _cbc;
    /// <summary>
    /// Static: the combobox created by `ReplaceKeepOdlDimensionsWithDocumentCombobox` on one
    /// instance stays referenced by later instances. Initialize and InitializeForSpecifiedFamilies
    /// fill it only when it is non-null.
    /// </summary>
    public static System.Windows.Forms.ComboBox comboBoxDocuments;
    /// <summary>
    /// One row per open document, with a string title and an int hash code. The combobox binds to
    /// its DefaultView, so row order equals combobox index order.
    /// </summary>
    public DataTable DTApplicationDocuments;
    public List<Element> intialSelectedElementsForTypeChange = null;
    /// <summary>
    /// Read only in `CategoryBrowserForm_Load`, so it must be set before the form is shown to
    /// subscribe the drag-drop handler.
    /// </summary>
    public bool EnableDragDropWithSymbolPlace = false;

    /// <summary>
    /// Returns all selected items
    /// </summary>
    public List<ElementId> SelectedElementIds
    {
        // Null unless the last list selection had more than one item.
        get { return selectedElementIds; }
    }

    /// <summary>
    /// Returns only one selected element id
    /// </summary>
    public ElementId SelectedElementId
    {
        // Null when nothing, or more than one list item, is selected.
        get { return selectedElementId; }
    }

    /// <summary>
    /// Construktor
    /// </summary>
    public MElementTypeBrowserForm()
    {
        // Must run first: every control field is null until the designer code creates them.
        InitializeComponent();

        if (!DesignMode)
        {
            // Localize
            Localization.SetControlsText(this);

            // init search combobox
            InitializeSearchComponent();

            // add HelpRequested handler
            HelpRequested += OpenHelp;
        }
    }

    /// <summary>
    /// Gives the search control its default condition and search types, then hands it
    /// `FoundFamiliesCallBack` to receive filter results.
    /// </summary>
    public void InitializeSearchComponent()
    {
        familySearchControl.InitializeDefaultSearchCondition();
        familySearchControl.InitializeDefaultSearchTypes();

        FoundFamilies cb = new FoundFamilies(FoundFamiliesCallBack);
        familySearchControl.SetSearchCallback(cb);
    }

    public void SetFormCaption(string caption)
    {
        // set caption 
        this.Text = caption;
    }

    /// <summary>
    /// familyHash holds category ids: the search control receives the families of those categories,
    /// while `catBrowser` receives the category ids themselves. SetPosition runs first so the
    /// restored size and splitter are in place before the browser fills.
    /// </summary>
    public void Initialize(UIApplication uiApp, HashSet<ElementId> familyHash)
    {
        SetPosition();
        _uiApp = uiApp;
        _document = _uiApp.ActiveUIDocument.Document;
        var curHashCode = _document.GetHashCode();

        // Set Combobox ComboBoxDocuments if exists
        if (comboBoxDocuments != null)
        {
            // The table is rebuilt on every call, so rows from an earlier initialization are
            // dropped.
            InitializeDTApplicationDocumentsTable();

            // The active document goes in first, so row 0 is always the active document and
            // `SelectedIndex = 0` below selects it.
            DataRow dr = DTApplicationDocuments.NewRow();
            dr[MCategoryBrowserConstants.ColumnName_Title] = _document.Title;
            dr[MCategoryBrowserConstants.ColumnName_HashCode] = _document.GetHashCode();
            DTApplicationDocuments.Rows.Add(dr);

            try
            {
                foreach (Document doc in _uiApp.Application.Documents)
                {
                    if (doc != null)
                    {
                        // Rows are matched on title plus hash code. This skips the active
                        // document, which `Application.Documents` also contains.
                        if (CheckIfDataTableContainsEntry(doc.Title, doc.GetHashCode()))
                        {
                            // Entry already exists
                        }
                        else
                        {
                            DataRow drAdd = DTApplicationDocuments.NewRow();
                            drAdd[MCategoryBrowserConstants.ColumnName_Title] = doc.Title;
                            drAdd[MCategoryBrowserConstants.ColumnName_HashCode] = doc.GetHashCode();
                            DTApplicationDocuments.Rows.Add(drAdd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while enumerating documents is swallowed, and rows added before it
                // remain.
                string st = ex.Message;
            }

            comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
            comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
            comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
            // The handler is subscribed only after this line, so the first call doesn't trigger a
            // refresh. Each call adds one more subscription to the shared static combobox.
            comboBoxDocuments.SelectedIndex = 0;
            // With only one open document there is nothing to switch to, so the combobox is
            // disabled.
            if (comboBoxDocuments.Items.Count == 1)
            {
                comboBoxDocuments.Enabled = false;
            }
            else
            {
                comboBoxDocuments.Enabled = true;
            }

            comboBoxDocuments.SelectedIndexChanged += comboBoxDocuments_SelectedIndexChanged;
        }

        familySearchControl.SetuiApp(uiApp);
        familySearchControl.SetDocument(_document);
        // Category ids become family ids for the search control. For example, one category with
        // two symbols of the same family yields a single id.
        HashSet<ElementId> fHash = FormatFamilyHashFromCategoryHash(familyHash);
        familySearchControl.SetFamilyIdHash(fHash);

        catBrowser.Init(uiApp, familyHash);
        // Tree and list selections both update the selection fields and button states through
        // these handlers.
        catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);
        catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);

        // Runs the default empty-text search so the list starts unfiltered.
        DeserializeAndSetSearchRequest();
    }

    /// <summary>
    /// Initializes the internal DTApplicationDocumentsTable containt the structure for DTApplicationDocumentsTable
    /// </summary>
    private void InitializeDTApplicationDocumentsTable()
    {
        // The hash code column is typed int because `CheckIfDataTableContainsEntry` and the
        // combobox handler cast its values to int.
        DTApplicationDocuments = new DataTable();
        DTApplicationDocuments.Columns.Add(MCategoryBrowserConstants.ColumnName_Title, typeof(string));
        DTApplicationDocuments.Columns.Add(MCategoryBrowserConstants.ColumnName_HashCode, typeof(int));
    }

    /// <summary>
    /// Refreshes the category browser
    /// </summary>
    /// <param name="doc"></param>
    public void RefreshBrowserWithNewDocument(Document doc)
    {
        // Only non-family element types and their categories are gathered, so after a document
        // switch the browser lists those types.
        RefreshElementTypes(doc, out HashSet<ElementId> categories, out HashSet<ElementId> entypesHash);
        catBrowser.ListViewImages.Items.Clear();
        // Old list images are cleared first so items from the previous document don't remain.
        catBrowser.Init(_uiApp, doc, categories, entypesHash, true);
        DeserializeAndSetSearchRequest();
        familySearchControl.SetFamilyIdHash(entypesHash);
        // Passes `_document`, not doc; the combobox handler sets `_document` to doc before
        // calling, so both are the same there.
        familySearchControl.SetDocument(_document);
        // Runs the default search again, now against the new family id hash and document.
        DeserializeAndSetSearchRequest();
    }

    /// <summary>
    /// Performs the family search on searchContol action performed
    /// </summary>
    /// <param name="filteredFamilies">filtered elements</param>
    /// <param name="searchRequest">search manager</param>
    /// <param name="showMessage">shows a message that no results were found on the seacrh action</param>
    public void FoundFamiliesCallBack(HashSet<ElementId> filteredFamilies, MSearchRequestManager searchRequest, bool showMessage)
    {
        // A non-empty result filters `catBrowser` and saves the request to the XML file; an empty
        // result only shows a message when showMessage is true. Any exception is swallowed, and a
        // failure in `SetFilteredElementTypes` also skips saving.
        try
        {
            if (filteredFamilies != null && filteredFamilies.Count > 0)
            {
                catBrowser.SetFilteredElementTypes(filteredFamilies);
                // Serialize search request
                ApplicationData.SerializeXml(searchRequest, XMLFamilySearchContolFileName.XmlFileName);
            }
            else
            {
                if (showMessage)
                    MessageBoxUtilities.ShowMessage("messageSearchYieldedNoResults",
                                             MessageBoxIcon.Information);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sets a default search request on the search control
    /// </summary>
    private void DeserializeAndSetSearchRequest()
    {
        // Builds a fresh request rather than reading the saved XML: condition "contains", empty
        // text, search by family name. The localized strings are used for the condition and type.
        MSearchRequestManager srm = new MSearchRequestManager();
        srm.SearchCondition = Localization.GetString("comboBoxItemSearchContains");
        srm.SearchText = "";
        srm.SearchType = Localization.GetString("comboBoxItemSearchControlSearchFamilyName");
        familySearchControl.SearchBySearchRequest(srm, false);
    }

    /// <summary>
    /// For each category id it collects that category's element types and keeps the Family id of
    /// each FamilySymbol. Other element types are dropped, and duplicate families collapse in the
    /// HashSet. Empty input returns an empty set. `_document` must already be set.
    /// </summary>
    private HashSet<ElementId> FormatFamilyHashFromCategoryHash(HashSet<ElementId> familyHash)
    {
        HashSet<ElementId> hash = new HashSet<ElementId>();
        foreach (ElementId catId in familyHash)
        {
            FilteredElementCollector fCol = new FilteredElementCollector(_document);
            IList<Element> fList = fCol.OfCategoryId(catId).WhereElementIsElementType().ToElements();
            foreach (Element e in fList)
            {
                if (e is FamilySymbol)
                {
                    FamilySymbol fs = (FamilySymbol)e;
                    hash.Add(fs.Family.Id);
                }
            }
        }
        return hash;
    }

    /// <summary>
    /// Initializes a new instance of this form by setting the revit application and de document. All Symbols of a given category id will be listed.
    /// </summary>
    /// <param name="uiApp">A revit application</param>
    public void Initialize(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, Form parentForm, bool onlySkyligths)
    {
        // This overload sets _document to the active document, which FormatFamilyHashFromCategoryHash reads.
        SetPosition();
        _uiApp = uiApp;
        _document = _uiApp.ActiveUIDocument.Document;

        familySearchControl.SetuiApp(uiApp);
        HashSet<ElementId> hs = new HashSet<ElementId>();
        hs.Add(categoryId);
        HashSet<ElementId> fHash = FormatFamilyHashFromCategoryHash(hs);
        familySearchControl.SetFamilyIdHash(fHash);

        _selectedElementsIds = selectedElementsIds;
        _BIDForm = parentForm;

        // Only the list selection callback is registered in this overload; catBrowser.Init and the
        // tree callback are not called here.
        catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
        DeserializeAndSetSearchRequest();
    }

    /// <summary>
    /// Initializes a new instance of this form by setting the revit application and de document. All Symbols of a given category id will be listed.
    /// </summary>
    /// <param name="uiApp">A revit application</param>
    public void Initialize(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, Form parentForm, CategoryBrowserController cbc)
    {
        // This overload also sets _document to the active document. cbc is kept in _cbc for
        // buttonTypeNameConfiguration_Click.
        SetPosition();
        _uiApp = uiApp;
        _document = _uiApp.ActiveUIDocument.Document;

        familySearchControl.SetuiApp(uiApp);

        HashSet<ElementId> hs = new HashSet<ElementId>();
        hs.Add(categoryId);
        HashSet<ElementId> fHash = FormatFamilyHashFromCategoryHash(hs);
        familySearchControl.SetFamilyIdHash(fHash);

        _selectedElementsIds = selectedElementsIds;
        _BIDForm = parentForm;

        // Null initial elements: no pre-selection is passed to the browser.
        catBrowser.Init(uiApp, categoryId, null);
        catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
        catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);
        // `cbc.itemSelected` is registered after the form's own list handler.
        catBrowser.selectedItemChangedCallBack(cbc.itemSelected);
        _cbc = cbc;
        DeserializeAndSetSearchRequest();
    }

    /// <summary>
    /// Lets a caller attach its own tree-select handler beside `TreeAfterSelectEventHandler`.
    /// </summary>
    public void SetTreeAfterSelectCallback(EventHandler callback)
    {
        catBrowser.treeAfterSelectCallBack(callback);
    }

    /// <summary>
    /// When no initialElements are given, the FamilyInstance elements from the current selection
    /// are passed to `catBrowser.Init`. Other selected elements are ignored.
    /// </summary>
    public void InitializeForTypeChange(UIApplication uiApp, ElementId categoryId, List<Element> initialElements = null)
    {
        SetPosition();
        _uiApp = uiApp;
        _document = _uiApp.ActiveUIDocument.Document;
        try
        {
            List<Element> elements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);

            // If the selection holds no FamilyInstance, initialElements becomes an empty list
            // rather than null. An exception from `GetSelectionElements` is swallowed and leaves
            // initialElements as passed.
            if (initialElements == null && uiApp != null && uiApp != null && uiApp.ActiveUIDocument != null && !CollectionUtils.IsNullOrEmptyIList(elements))
            {
                initialElements = new List<Element>();

                foreach (Element e in elements)
                {
                    if (e != null && e is FamilyInstance)
                    {
                        initialElements.Add(e);
                    }
                }
            }
        }
        catch
        { }

        // Calculate nessecery for initialization family and ElementTypeIds
        familySearchControl.SetuiApp(uiApp);
        HashSet<ElementId> hs = new HashSet<ElementId>();
        hs.Add(categoryId);
        HashSet<ElementId> fHash = FormatFamilyHashFromCategoryHash(hs);

        // Prepare family browser control
        familySearchControl.SetFamilyIdHash(fHash);
        // Set before Init so the browser builds its images with this option.
        catBrowser.changeTypeImagesWithAssemblies(false);
        catBrowser.Init(uiApp, categoryId, initialElements);
        catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
        catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);
    }

    /// <summary>
    /// Gathers every ElementType with a category except FamilySymbols. For example, 3 wall types
    /// and 2 floor types give categories {Walls, Floors} and 5 type ids. On an exception, the sets
    /// filled so far are returned.
    /// </summary>
    private void RefreshElementTypes(Document doc, out HashSet<ElementId> categories, out HashSet<ElementId> elTypesHash)
    {
        categories = new HashSet<ElementId>();
        elTypesHash = new HashSet<ElementId>();
        try
        {
            FilteredElementCollector fcol = new FilteredElementCollector(doc);
            IList<Element> elTypes = fcol.OfClass(typeof(ElementType)).ToElements();
            foreach (Element elType in elTypes)
            {
                if (elType != null && elType.Category != null)
                {
                    if (!(elType is FamilySymbol))
                    {
                        if (!categories.Contains(elType.Category.Id))
                        {
                            categories.Add(elType.Category.Id);
                        }
                        elTypesHash.Add(elType.Id);
                    }
                }
            }
        }
        catch
        { }
    }

    /// <summary>
    /// The caller supplies category ids and element type ids directly. filteredElementTypes goes to
    /// the search control unconverted, unlike `Initialize`, which maps categories to families. The
    /// combobox is filled the same way as in `Initialize`.
    /// </summary>
    public void InitializeForSpecifiedFamilies(UIApplication uiApp, HashSet<ElementId> categoryIds, HashSet<ElementId> filteredElementTypes, List<Element> initialElements = null)
    {
        SetPosition();
        _uiApp = uiApp;
        _document = _uiApp.ActiveUIDocument.Document;
        if (comboBoxDocuments != null)
        {
            InitializeDTApplicationDocumentsTable();

            DataRow dr = DTApplicationDocuments.NewRow();
            dr[MCategoryBrowserConstants.ColumnName_Title] = _document.Title;
            dr[MCategoryBrowserConstants.ColumnName_HashCode] = _document.GetHashCode();
            DTApplicationDocuments.Rows.Add(dr);

            try
            {
                foreach (Document doc in _uiApp.Application.Documents)
                {
                    if (doc != null)
                    {
                        if (CheckIfDataTableContainsEntry(doc.Title, doc.GetHashCode()))
                        {
                            // Entry already exists
                        }
                        else
                        {
                            DataRow drAdd = DTApplicationDocuments.NewRow();
                            drAdd[MCategoryBrowserConstants.ColumnName_Title] = doc.Title;
                            drAdd[MCategoryBrowserConstants.ColumnName_HashCode] = doc.GetHashCode();
                            DTApplicationDocuments.Rows.Add(drAdd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string st = ex.Message;
            }

            comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
            comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
            comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
            comboBoxDocuments.SelectedIndex = 0;
            if (comboBoxDocuments.Items.Count == 1)
            {
                comboBoxDocuments.Enabled = false;
            }
            else
            {
                comboBoxDocuments.Enabled = true;
            }

            comboBoxDocuments.SelectedIndexChanged += comboBoxDocuments_SelectedIndexChanged;
        }

        var curHashCode = _document.GetHashCode();

        familySearchControl.SetuiApp(uiApp);

        // Prepare family browser control
        familySearchControl.SetFamilyIdHash(filteredElementTypes);
        // The active UI document, which is the same as `_document` at this point.
        familySearchControl.SetDocument(uiApp.ActiveUIDocument.Document);
        catBrowser.changeTypeImagesWithAssemblies(false);
        catBrowser.Init(uiApp, _document, categoryIds, filteredElementTypes, true);
        catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
        catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);
    }

    /// <summary>
    /// Sets the visibility of the close button.
    /// </summary>
    /// <param name="visible">Visibilty of the close button. True = visible.</param>
    public void buttonCloseVisible(bool visible)
    {
        buttonCancel.Visible = visible;
    }
    /// <summary>
    /// Sets the visibility of the type name configuration button.
    /// </summary>
    /// <param name="visible">Visibilty of the type name configuration button. True = visible.</param>
    public void buttonTypeNameConfigurationVisible(bool visible)
    {
        buttonTypeNameConfiguration.Visible = visible;
    }
    /// <summary>
    /// Sets the visibility of the ok button.
    /// </summary>
    /// <param name="visible">Visbility of the ok button. True = visible.</param>
    public void buttonOkVisible(bool visible)
    {
        buttonOK.Visible = visible;
    }

    /// <summary>
    /// Makes the keep old dimensions checkbox visible
    /// </summary>
    /// <param name="visible">Visibility of the keep old dimensions checkbox. True = visible.</param>
    public void ShowKeepOldDimensionsCheckBox(bool visible)
    {
        // Only hides the checkbox; `cbKeepOldDimensions_CheckedChanged` and
        // `ItemSelectedEventHandler` still read its Checked state.
        checkBoxKeepOldDimensions.Visible = visible;
    }

    /// <summary>
    /// Remove the keep old dimensions and add the document combobox
    /// </summary>
    public void ReplaceKeepOdlDimensionsWithDocumentCombobox()
    {
        // Must run before Initialize or InitializeForSpecifiedFamilies, which fill the combobox
        // only when it exists. The combobox takes the checkbox's cell (0,0) in
        // `tableLayoutPanelMain`. Errors are swallowed.
        try
        {
            tableLayoutPanelMain.Controls.Remove(checkBoxKeepOldDimensions);

            comboBoxDocuments = new System.Windows.Forms.ComboBox();
            comboBoxDocuments.Name = "comboBoxDocuments";
            tableLayoutPanelMain.Controls.Add(comboBoxDocuments, 0, 0);
            comboBoxDocuments.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxDocuments.FormattingEnabled = true;
            comboBoxDocuments.IntegralHeight = false;
            comboBoxDocuments.Location = new System.Drawing.Point(0, 0);
            comboBoxDocuments.Size = new System.Drawing.Size(210, 21);
            comboBoxDocuments.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Switches the browser to the document selected in the document combobox
    /// </summary>
    private void comboBoxDocuments_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Reads title and hash from the selected DataRowView and switches `_document` to the open
        // document matching both. For example, with rows "A" (active) and "B", picking "B" browses
        // B, and selecting items then enables Load Type. An empty title falls back to the active
        // document. Any exception closes the form.
        if (comboBoxDocuments != null && comboBoxDocuments.Items.Count > 0 && _uiApp != null)
        {
            try
            {
                var val = comboBoxDocuments.SelectedItem;
                string title = string.Empty;
                int hashCode = 0;

                if (val != null)
                {
                    DataRowView drv = val as DataRowView;
                    if (drv != null)
                    {
                        title = (string)drv[MCategoryBrowserConstants.ColumnName_Title];
                        hashCode = (int)drv[MCategoryBrowserConstants.ColumnName_HashCode];
                    }
                }

                if (!string.IsNullOrEmpty(title))
                {
                    foreach (Document doc in _uiApp.Application.Documents)
                    {
                        // A document matches only when both hash code and title equal the row's
                        // values; if none matches, the browser is left unchanged.
                        if (doc.GetHashCode() == hashCode && doc.Title.Equals(title))
                        {
                            _document = doc;
                            familySearchControl.SetDocument(_document);
                            RefreshBrowserWithNewDocument(doc);
                            break;
                        }
                    }
                }
                else
                {
                    if (_uiApp != null && _uiApp.ActiveUIDocument != null && _uiApp.ActiveUIDocument.Document != null)
                    {
                        _document = _uiApp.ActiveUIDocument.Document;
                        familySearchControl.SetDocument(_document);
                        RefreshBrowserWithNewDocument(_document);
                    }
                }
            }
            catch
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Sets the InspectorForm to be closed after OK.
    /// </summary>
    /// <param name="bid">A form instance.</param>
    public void SetBIDForm(Form bid)
    {
        // Used when the parent form is only known after initialization.
        _BIDForm = bid;
    }

    /// <summary>
    /// Sets visibility of the EditFamilyButton.
    /// </summary>
    /// <param name="visible">True = visible</param>
    public void buttonEditFamilySetVisible(bool visible)
    {
        this.buttonEditFamily.Visible = visible;
        // The button stays disabled until a selection enables it, even when it is made visible.
        this.buttonEditFamily.Enabled = false;
    }

    /// <summary>
    /// Sets a handle for edit click event.
    /// </summary>
    /// <param name="handler">An event handler</param>
    public void buttonEditFamilyCallBack(EventHandler handler)
    {
        // Adds to the designer's `buttonEditFamily_Click` subscription rather than replacing it,
        // so both run on a click.
        buttonEditFamily.Click += handler;
    }

    /// <summary>
    /// Excludes each category family having a builtin paremeter of a specified value.
    /// </summary>
    /// <param name="catId">The revit Api category id</param>
    /// <param name="parameter">The builtIn paremeter</param>
    /// <param name="st">The storage type of the value</param>
    /// <param name="parameterValue">the value of the builtinParameter</param>
    public void ExcludeCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
    {
        catBrowser.ExcludeCategoryFamilyHavingBuiltinParameter(catId, parameter, st, parameterValue);
    }

    /// <summary>
    /// Includes only each category family having a builtin paremeter of a specified value.
    /// </summary>
    /// <param name="catId">The revit Api category id</param>
    /// <param name="parameter">The builtIn paremeter</param>
    /// <param name="st">The storage type of the value</param>
    /// <param name="parameterValue">the value of the builtinParameter</param>
    public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
    {
        catBrowser.IncludeOnlyCategoryFamilyHavingBuiltinParameter(catId, parameter, st, parameterValue);
    }

    /// <summary>
    /// Sets a handle for ok click event.
    /// </summary>
    /// <param name="handler">An event handler</param>
    public void buttonOkCallBack(EventHandler handler)
    {
        // Runs after `okButton_Click`, which is subscribed first. It also runs when
        // `okButton_Click` only showed the select-one message.
        buttonOK.Click += handler;
    }
    /// <summary>
    /// Sets a handle for keep old dimensions changed event.
    /// </summary>
    /// <param name="handler">An event handler</param>
    public void cbKeepOldDimensionsCallBack(EventHandler handler)
    {
        // Runs alongside the form's own `cbKeepOldDimensions_CheckedChanged`, which toggles the
        // type name button.
        checkBoxKeepOldDimensions.CheckedChanged += handler;
    }

    /// <summary>
    /// sender must be the browser's ListView, and item Tags are cast to ElementId. One item sets
    /// `selectedElementId` and enables the type name button only while the checkbox is checked.
    /// Several items fill `selectedElementIds`; for example, 3 items give 3 ids and a null
    /// `SelectedElementId`. None disables OK and Edit.
    /// </summary>
    private void ItemSelectedEventHandler(Object sender, EventArgs e)
    {
        ListView Lv = (ListView)sender;

        selectedElementId = null;
        selectedElementIds = null;
        // Load Type is enabled only when something is selected and the browsed document differs by
        // Title from the active one.
        if (Lv.SelectedItems.Count > 0 && !_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
        {
            buttonLoadType.Enabled = true;
        }
        else
        {
            buttonLoadType.Enabled = false;
        }

        if (Lv.SelectedItems.Count == 1)
        {
            selectedElementId = (ElementId)Lv.SelectedItems[0].Tag;
            buttonOK.Enabled = true;
            buttonEditFamily.Enabled = true;

            if (checkBoxKeepOldDimensions.Checked)
            {
                buttonTypeNameConfiguration.Enabled = true;
            }
            else
            {
                buttonTypeNameConfiguration.Enabled = false;
            }
        }
        else if (Lv.SelectedItems.Count > 1)
        {
            buttonOK.Enabled = true;
            buttonEditFamily.Enabled = true;

            selectedElementIds = new List<ElementId>();

            foreach (ListViewItem lvItem in Lv.SelectedItems)
            {
                try
                {
                    // Items whose Tag isn't an ElementId are skipped silently, so the list can be
                    // shorter than the selection.
                    selectedElementIds.Add((ElementId)lvItem.Tag);
                }
                catch
                {
                }
            }
        }
        else
        {
            buttonOK.Enabled = false;
            buttonEditFamily.Enabled = false;
        }
    }

    /// <summary>
    /// Load Type is toggled from the document comparison alone, whatever node was clicked. Next,
    /// the node's TreeNodeTagInfo TypeId is read. Only a FamilySymbol updates `selectedElementId`
    /// and enables OK and Edit. Category nodes, non-family types, a null node or a different Tag
    /// type leave the earlier state, since exceptions are swallowed.
    /// </summary>
    private void TreeAfterSelectEventHandler(Object sender, EventArgs e)
    {
        {
            if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
            {
                buttonLoadType.Enabled = true;
            }
            else
            {
                buttonLoadType.Enabled = false;
            }
        }

        try
        {
            TreeView tv = (TreeView)sender;
            TreeNode tn = tv.SelectedNode;
            TreeNodeTagInfo tnti = (TreeNodeTagInfo)tn.Tag;
            ElementId elementTypeId = tnti.TypeId;

            if (elementTypeId != null)
            {
                var element = CollectorUtils.GetElement(_document, elementTypeId);
                if (element is FamilySymbol)
                {
                    selectedElementId = elementTypeId;
                    buttonEditFamily.Enabled = true;
                    if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                    {
                        buttonLoadType.Enabled = true;
                    }

                    buttonOK.Enabled = true;
                }
            }
        }
        catch
        { }
    }

    private void okButton_Click(object sender, EventArgs e)
    {
        // With oneSelected true, a multi-selection also shows the message, because
        // `SelectedElementId` is then null.
        if (this.oneSelected && SelectedElementId == null)
        {
            MessageBoxUtilities.ShowMessage("messageSelectOneElement",
                                     MessageBoxIcon.Information);
        }
        else
        {
            // Set before Close so ShowDialog returns OK; the parent form is closed after this one.
            this.DialogResult = DialogResult.OK;
            this.Close();

            if (_BIDForm != null)
            {
                _BIDForm.Close();
            }
        }
    }

    /// <summary>
    /// Restores the bounds and splitter distance saved on the last closing. Before any closing it
    /// only moves the form to (100, 100) and keeps the designer size.
    /// </summary>
    private void SetPosition()
    {
        if (locationX != 0)
        {
            Location = new System.Drawing.Point(locationX, locationY);
            Size = new System.Drawing.Size(formWidth, formHeight);
            catBrowser.setSplitterDistance(splitterDistance);
        }
        else
        {
            Location = new System.Drawing.Point(100, 100);
        }
    }
    public string exitCode = string.Empty;
    /// <summary>
    /// Read by `okButton_Click`; when true, OK requires exactly one selected item.
    /// </summary>
    public bool oneSelected = false;

    /// <summary>
    /// Runs on every closing, OK or Cancel, so the next instance opens where this one was.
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
    /// Checking enables the type name button only when one item is selected; unchecking always
    /// disables it.
    /// </summary>
    private void cbKeepOldDimensions_CheckedChanged(object sender, EventArgs e)
    {
        if (((CheckBox)sender).Checked)
        {
            if (selectedElementId != null)
            {
                this.buttonTypeNameConfiguration.Enabled = true;
            }
        }
        else
        {
            this.buttonTypeNameConfiguration.Enabled = false;
        }
    }

    /// <summary>
    /// Builds category ids from a fixed list in oDocument. The ref argument is replaced by a new
    /// set, so its incoming contents are discarded. excludeCategories removes ids by integer value.
    /// A non-empty predefinedCategories keeps only entries that are also in the fixed list.
    /// </summary>
    public static void FillCategories(Document oDocument, ref HashSet<ElementId> familyHash, HashSet<BuiltInCategory> predefinedCategories = null, List<int> excludeCategories = null)
    {
        Categories categories = oDocument.Settings.Categories;
        Category category = null;

        familyHash = new HashSet<ElementId>();
        HashSet<ElementId> tempElementHash = new HashSet<ElementId>();
        category = categories.get_Item(BuiltInCategory.OST_DuctTerminal);
        tempElementHash.Add(category.Id);

        category = categories.get_Item((BuiltInCategory)(-2005301));
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_CableTrayFitting);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Casework);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Columns);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_CommunicationDevices);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_ConduitFitting);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_DataDevices);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Doors);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_DuctAccessory);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_DuctFitting);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_ElectricalEquipment);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_ElectricalFixtures);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Entourage);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_FireAlarmDevices);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Furniture);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_FurnitureSystems);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_GenericModel);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_LightingDevices);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_LightingFixtures);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Mass);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_MechanicalEquipment);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_NurseCallDevices);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Parking);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_PipeAccessory);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_PipeFitting);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Planting);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_PlumbingFixtures);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_SecurityDevices);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Site);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_SpecialityEquipment);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Sprinklers);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_StructuralColumns);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_StructConnections);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_StructuralFoundation);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_StructuralFraming);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_StructuralStiffener);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_TelephoneDevices);
        tempElementHash.Add(category.Id);

        category = categories.get_Item(BuiltInCategory.OST_Windows);
        tempElementHash.Add(category.Id);

        // Lookups in this group are wrapped, so a failure here still returns the set without them;
        // the lookups above are not guarded.
        try
        {
            category = categories.get_Item((BuiltInCategory)(-2001336));
            tempElementHash.Add(category.Id);
            // Added by raw id without a category lookup.
            tempElementHash.Add(new ElementId(-2009600));
        }
        catch
        {
        }

        if (excludeCategories != null)
        {
            foreach (int i in excludeCategories)
            {
                try
                {
                    // HashSet.Remove returns false for absent ids, so excluding a category that
                    // isn't listed has no effect.
                    tempElementHash.Remove(new ElementId(i));
                }
                catch
                {
                }
            }
        }

        // A null or empty predefined set yields the whole fixed list, minus exclusions.
        if (predefinedCategories == null || (predefinedCategories != null && predefinedCategories.Count == 0))
        {
            familyHash = tempElementHash;
        }
        else
        {
            foreach (BuiltInCategory builtInCategoryItem in predefinedCategories)
            {
                try
                {
                    category = categories.get_Item(builtInCategoryItem);

                    // For example, predefined {Doors} gives {Doors}. An entry not in the list,
                    // other than the raw id checked next, adds nothing.
                    if (category != null && category.Id != null && tempElementHash.Contains(category.Id) && !familyHash.Contains(category.Id))
                        familyHash.Add(category.Id);
                    else if ((int)builtInCategoryItem == -2009600)
                        familyHash.Add(new ElementId(-2009600));

                    // When familyHash is still empty after an entry, it becomes the full list.
                    // From then on familyHash and tempElementHash are the same set, and later
                    // matches add nothing new.
                    if (familyHash == null || (familyHash != null && familyHash.Count == 0))
                        familyHash = tempElementHash;
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// First deletes earlier .rfa copies, then opens the selected symbol's family for editing and
    /// saves it as "&lt;family name&gt;.rfa" in the app data folder. It then closes that in-memory
    /// copy and opens the saved file as the active document. A selection that isn't a FamilySymbol
    /// does nothing after the cleanup.
    /// </summary>
    private void buttonEditFamily_Click(object sender, EventArgs e)
    {
        // Clearing the folder first means an earlier copy of the same family name is gone before
        // SaveAs writes the file.
        TryToDeleteAllRfaFilesInAppDataFolder();

        if (selectedElementId != null)
        {
            var element = CollectorUtils.GetElement(_document, selectedElementId);

            FamilySymbol symbol = element as FamilySymbol;
            if (symbol == null)
                return;
            Family family = symbol.Family;
            try
            {
                Document document = _document.EditFamily(family);
                string rfafilename = family.Name + ".rfa";
                string rfaFilePath = ApplicationData.GetFileName(rfafilename, true);
                document.SaveAs(rfaFilePath);

                // The family document is closed without saving, since it was just saved, and the
                // file on disk is what gets opened.
                document.Close(false);
                _uiApp.OpenAndActivateDocument(rfaFilePath);
            }
            catch (Exception ex)
            {
                string message = Localization.GetString("messageBoxCaptionMessage");

                // The warning reflects the reason: not editable, then in-place, otherwise a
                // generic cannot-edit message.
                if (!family.IsEditable)
                {
                    string warning1 = Localization.GetString("messageFamilyIsNotEditable");
                    DialogResult result1 =
                                MessageBox.Show(warning1,
                                message,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1);
                    return;
                }
                if (family.IsInPlace)
                {
                    string warning2 = Localization.GetString("messageFamilyEditIsInPlace");
                    DialogResult result2 =
                                MessageBox.Show(warning2,
                                message,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1);
                    return;
                }

                string warning = Localization.GetString("messageCantEditFamily");
                DialogResult result =
                            MessageBox.Show(warning,
                            message,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1);
            }
        }
    }

    /// <summary>
    /// Deletes all rfa files in the AppDataFolder, also read-only ones
    /// </summary>
    private void TryToDeleteAllRfaFilesInAppDataFolder()
    {
        // Folder = roaming ApplicationData + product + subproduct. The two parts come from the
        // config values, with the resource strings as defaults.
        string specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string productD47 = Resources.ApplicationData_ProductD47;
        string subProductD47 = Resources.ApplicationData_SubProductD47;

        string productD47Path = ConfigAppDomain.GetValue("ApplicationData_ProductD47", productD47);
        string subProductD47Path = ConfigAppDomain.GetValue("ApplicationData_SubProductD47", subProductD47);
        string productPath = Path.Combine(productD47Path, subProductD47Path);

        string appDataFolderPath = Path.Combine(specialFolderPath, productPath);
        if (Directory.Exists(appDataFolderPath))
        {
            try
            {
                string[] files = Directory.GetFiles(appDataFolderPath, "*.rfa");
                foreach (string filePath in files)
                {
                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        // File.Delete throws for read-only files, so the attribute is cleared
                        // first. Failing to clear it is ignored, and the delete below then fails
                        // silently.
                        if (fileInfo.IsReadOnly)
                        {
                            try
                            {
                                fileInfo.IsReadOnly = false;
                            }
                            catch
                            {
                            }
                        }
                    }

                    // Each file's deletion is attempted on its own, so one locked file doesn't
                    // stop the rest.
                    try
                    {
                        File.Delete(filePath);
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

    private static void OpenFamily(Object stateInfo)
    {
        // stateInfo must be a string path; Process.Start opens it with its associated program.
        string s = (string)stateInfo;
        System.Diagnostics.Process.Start(s);
    }

    private void buttonClose_Click(object sender, EventArgs e)
    {
        // DialogResult is not set, so a modal ShowDialog returns Cancel; the parent form is closed
        // too.
        Close();
        if (_BIDForm != null)
        {
            _BIDForm.Close();
        }
    }

    /// <summary>
    /// Resolves a FamilySymbol from the selection, or from a FamilyInstance's Symbol. Any other
    /// element passes null to the naming form. `_cbc` must be set by the controller Initialize
    /// overload or `SetCBC`.
    /// </summary>
    private void buttonTypeNameConfiguration_Click(object sender, EventArgs e)
    {
        Element e1 = CollectorUtils.GetElement(_document, selectedElementId);
        FamilySymbol fs = null;
        if (e1 is FamilyInstance)
        {
            FamilyInstance fi = (FamilyInstance)e1;
            fs = fi.Symbol;
        }
        else if (e1 is FamilySymbol)
        {
            fs = (FamilySymbol)e1;
        }
        _cbc.ntn = TypeNamingController.ShowForm(fs);
    }

    private void catBrowser_Load(object sender, EventArgs e)
    {
    }

    public void SetCBC(CategoryBrowserController cbc)
    {
        _cbc = cbc;
    }

    /// <summary>
    /// Registered as the HelpRequested handler in the constructor, so F1 shows the configured help.
    /// </summary>
    public void OpenHelp(object sender, HelpEventArgs hlpevent)
    {
        ConfigAppDomain.ShowHelp();
    }

    private void CategoryBrowserForm_Load(object sender, EventArgs e)
    {
        // Reset on each load so a reused form starts without an old exit code.
        this.exitCode = string.Empty;

        if (this.EnableDragDropWithSymbolPlace == true)
        {
            this.catBrowser.DragDropEvent += catBrowser_DragDropEvent;
        }

        // Disabled until a selection shows that the browsed document differs from the active one.
        buttonLoadType.Enabled = false;
    }

    private void catBrowser_DragDropEvent(object sender, EventArgs e)
    {
        // Drag-drop loads the type and then starts placement in the active document.
        LoadOrPromptToPlaceFamilySymbol(true);
    }

    /// <summary>
    /// The button only loads the types and does not start placement.
    /// </summary>
    private void buttonLoadType_Click(object sender, EventArgs e)
    {
        LoadOrPromptToPlaceFamilySymbol(false);
    }

    /// <summary>
    /// A single selection from another document is loaded through EditFamily and LoadFamily, and
    /// the same-named type in the loaded family is looked up. From the active document, the symbol
    /// is used as is. When promtToPlace is true, placement is requested. A multi-selection only
    /// loads the types, and only from another document.
    /// </summary>
    private void LoadOrPromptToPlaceFamilySymbol(bool promtToPlace = true)
    {
        if (selectedElementId != null)
        {
            try
            {
                if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && _uiApp.ActiveUIDocument.Document != null)
                {
                    var element = CollectorUtils.GetElement(_document, selectedElementId);
                    if (element != null)
                    {
                        Document familyDocument = null;
                        // A selected element that isn't a FamilySymbol throws here, and the outer
                        // catch swallows it without a message.
                        FamilySymbol fs = (FamilySymbol)element;

                        if (fs != null)
                        {
                            string familyTypeName = fs.Name;

                            if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                            {
                                try
                                {
                                    familyDocument = _document.EditFamily(fs.Family);
                                    Family loadedFamily = familyDocument.LoadFamily(_uiApp.ActiveUIDocument.Document);
                                    // Cleared so that, if the loaded family has no type of the
                                    // same name, nothing is placed.
                                    fs = null;
                                    foreach (FamilySymbol fsInLoadedFamily in loadedFamily.Symbols())
                                    {
                                        if (fsInLoadedFamily != null && fsInLoadedFamily.Name.Equals(familyTypeName))
                                        {
                                            fs = fsInLoadedFamily;
                                        }
                                    }

                                    // Closed without saving; the family stays loaded in the active
                                    // document.
                                    familyDocument.Close(false);
                                }
                                catch (Exception ex)
                                {
                                    // fs is still the browsed symbol when EditFamily or LoadFamily
                                    // threw. After any specific warning, the exception text is
                                    // always shown as well.
                                    string dialogCaption = ConfigAppDomain.GetComponentName();
                                    if (!fs.Family.IsEditable)
                                    {
                                        string warning1 = Localization.GetString("messageFamilyIsNotEditable");
                                        DialogResult result1 = MessageBox.Show(warning1, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                        familyDocument.Close(false);
                                    }
                                    if (fs.Family.IsInPlace)
                                    {
                                        string warning2 = Localization.GetString("messageFamilyEditIsInPlace");
                                        DialogResult result2 = MessageBox.Show(warning2, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                        familyDocument.Close(false);
                                    }

                                    string warning = ex.Message;
                                    DialogResult result = MessageBox.Show(warning, dialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                    // Cleared so that no placement follows a failed load.
                                    fs = null;
                                }
                            }

                            if (fs != null && promtToPlace == true)
                            {
                                try
                                {
                                    // Posts a placement request for the symbol to the active UI
                                    // document.
                                    _uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(fs);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && _uiApp.ActiveUIDocument.Document != null && _uiApp.ActiveUIDocument.Document.IsFamilyDocument)
                    {
                        MessageBox.Show(Localization.GetString("messageDragDropIsDisabledInFamilyDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // The form closes because there is no active document to load into.
                        MessageBox.Show(Localization.GetString("messageNoActiveDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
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
            try
            {
                if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && _uiApp.ActiveUIDocument.Document != null)
                {
                    if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                    {
                        Ac.ProgressBar.Progress.Show(true);
                        // Marquee mode, since progress is reported only through the comment text.
                        Ac.ProgressBar.Progress.ProgressMargue();

                        int totalCountCount = selectedElementIds.Count;

                        int iCount = 1;
                        List<string> problematicStrings = new List<string>();
                        // The loop variable shadows the field of the same name; the field stays
                        // null throughout this branch.
                        foreach (ElementId selectedElementId in selectedElementIds)
                        {
                            if (selectedElementId != null)
                            {
                                Element elementRaw = CollectorUtils.GetElement(_document, selectedElementId);
                                if (elementRaw != null)
                                {
                                    Document familyDocument = null;
                                    FamilySymbol fs = (FamilySymbol)elementRaw;
                                    // Counter is 1-based, for example "Loading 2/5, <type name>".
                                    Ac.ProgressBar.Progress.SetComment("Loading " + iCount + "/" + totalCountCount + ", " + fs.Name);
                                    iCount++;
                                    try
                                    {
                                        familyDocument = _document.EditFamily(fs.Family);
                                        Family loadedFamily = familyDocument.LoadFamily(_uiApp.ActiveUIDocument.Document);
                                        familyDocument.Close(false);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Each failure is recorded as "Family : Type - message",
                                        // and the loop continues with the next type.
                                        problematicStrings.Add(fs.Family.Name + " : " + fs.Name + " - " + ex.Message);
                                        if (familyDocument != null)
                                        {
                                            familyDocument.Close(false);
                                        }
                                    }
                                }
                                else
                                {
                                    Ac.ProgressBar.Progress.SetComment("Loading " + iCount + "/" + totalCountCount + ", " + "");
                                    iCount++;
                                }
                            }
                        }

                        // The progress bar is hidden before any message box so the message isn't
                        // covered.
                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            Ac.ProgressBar.Progress.Hide();
                        }

                        if (problematicStrings != null && problematicStrings.Count > 0)
                        {
                            string displayString = Localization.GetString("messageNotLoadedTypes");

                            foreach (string s in problematicStrings)
                            {
                                // Each failure is appended on its own line after the localized
                                // header.
                                displayString = displayString + s + "\n";
                            }

                            MessageBox.Show(displayString, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
            }
            catch
            {
                // On an unexpected failure only the progress bar is hidden; no message is shown.
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide();
                }
            }
        }
    }

    public void SetReselectLeavesForWindowsCase(bool p)
    {
        catBrowser.SetReselectLeavesForWindowsCase(p);
    }

    #region TA 17.5.L WE#1147: Element Type Browser enhanced

    /// <summary>
    /// Adds new document to the ComboxDocuments
    /// </summary>
    /// <param name="title">Document title</param>
    /// <param name="curHashCode">Document Hashcode</param>
    public void AddNewDocumentToComboxDocuments(string title, int curHashCode)
    {
        // `CheckIfDataTableContainsEntry` creates the table when it is null, so
        // `DTApplicationDocuments` exists below. The combobox, however, must exist.
        if (CheckIfDataTableContainsEntry(title, curHashCode))
        {
            // Entry already exists
        }
        else
        {
            int index = 0;
            if (comboBoxDocuments != null)
            {
                if (comboBoxDocuments.Items != null && comboBoxDocuments.Items.Count > 0)
                {
                    if (comboBoxDocuments.SelectedIndex > -1)
                    {
                        index = comboBoxDocuments.SelectedIndex;
                    }
                }
            }

            DataRow dr = DTApplicationDocuments.NewRow();
            dr[MCategoryBrowserConstants.ColumnName_Title] = title;
            dr[MCategoryBrowserConstants.ColumnName_HashCode] = curHashCode;
            DTApplicationDocuments.Rows.Add(dr);

            comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
            comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
            comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
            // New rows are appended, so indexes don't shift. For example, index 1 of 2 rows stays
            // index 1 after a third is added.
            comboBoxDocuments.SelectedIndex = index;

            if (comboBoxDocuments.Items.Count > 1)
            {
                comboBoxDocuments.Enabled = true;
            }
        }
    }

    /// <summary>
    ///Checks is DT contains enty in Column MCategoryBrowserConstants_ColumnName_HashCode
    /// </summary>
    private bool CheckIfDataTableContainsEntry(string title, int curHashCode)
    {
        // Linear scan on title plus hash. Rows with unexpected values are skipped. A missing table
        // is created after the scan, so the result is false and later calls find an empty table.
        bool bRv = false;
        if (DTApplicationDocuments != null && DTApplicationDocuments.Rows != null && DTApplicationDocuments.Rows.Count > 0)
        {
            foreach (DataRow dr in DTApplicationDocuments.Rows)
            {
                try
                {
                    if (dr[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == curHashCode)
                    {
                        bRv = true;
                        break;
                    }
                }
                catch
                {
                }
            }
        }

        if (DTApplicationDocuments == null)
        {
            InitializeDTApplicationDocumentsTable();
        }

        return bRv;
    }

    /// <summary>
    /// Removes a documents from the comboBox if the Document Title and hashCode matches
    /// </summary>
    public void RemoveDocumentFromComboBoxDocuments(string title, int docHashCode)
    {
        // Finds the row by title plus hash, remembering its index, and checks whether it is the
        // selected one. After removal, a removed selection moves to the active document's row;
        // otherwise the selection follows its row. Removing the last row closes the form. No match
        // leaves everything unchanged.
        if (DTApplicationDocuments != null && DTApplicationDocuments.Rows != null && DTApplicationDocuments.Rows.Count > 0)
        {
            DataRow drRemove = null;
            bool bRemovedActive = false;
            int iPosInserted = -1;

            foreach (DataRow dr in DTApplicationDocuments.Rows)
            {
                iPosInserted++;
                try
                {
                    if (dr[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == docHashCode)
                    {
                        drRemove = dr;
                        break;
                    }
                }
                catch
                {
                }
            }

            if (iPosInserted < 0)
            {
                iPosInserted = 0;
            }

            // Prepare switching 
            int iSelectedIndex = comboBoxDocuments.SelectedIndex;
            var val = comboBoxDocuments.SelectedItem;
            if (val != null)
            {
                DataRowView drv = val as DataRowView;
                if (drv != null)
                {
                    if (drv[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && ((int)drv[MCategoryBrowserConstants.ColumnName_HashCode]) == docHashCode)
                    {
                        bRemovedActive = true;
                    }
                }
            }

            if (drRemove != null)
            {
                DTApplicationDocuments.Rows.Remove(drRemove);

                // Switch to other document
                if (DTApplicationDocuments.Rows.Count > 0)
                {
                    comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
                    comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
                    comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;

                    if (bRemovedActive == true)
                    {
                        try
                        {
                            int iPosActive = -1;
                            foreach (DataRow dr in DTApplicationDocuments.Rows)
                            {
                                iPosActive++;
                                try
                                {
                                    if (dr[MCategoryBrowserConstants.ColumnName_Title].Equals(_uiApp.ActiveUIDocument.Document.Title) && ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == _uiApp.ActiveUIDocument.Document.GetHashCode())
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            // If the active document isn't found, iPosActive ends at the last
                            // row's index. For example, with 2 rows left, row 1 gets selected.
                            comboBoxDocuments.SelectedIndex = iPosActive;
                        }
                        catch
                        {
                            comboBoxDocuments.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // Example: with rows [A,B,C] and C selected (2), removing A (0) selects
                        // index 1, which is C. Removing C (2) while B (1) is selected keeps index
                        // 1.
                        if (iPosInserted > iSelectedIndex)
                        {
                            comboBoxDocuments.SelectedIndex = iSelectedIndex;
                        }
                        else
                        {
                            if (iSelectedIndex - 1 >= 0)
                            {
                                comboBoxDocuments.SelectedIndex = iSelectedIndex - 1;
                            }
                            else
                            {
                                comboBoxDocuments.SelectedIndex = 0;
                            }
                        }
                    }

                    if (comboBoxDocuments.Items.Count > 1)
                    {
                        comboBoxDocuments.Enabled = true;
                    }
                    else
                    {
                        comboBoxDocuments.Enabled = false;
                    }
                }
                else
                {
                    this.Close();
                }
            }
        }
    }

    /// <summary>
    /// Renames the document entry if hashcode is found
    /// </summary>
    /// <param name="newTitle">The new title of the document</param>
    /// <param name="hashcode">HashCode of the given document</param>
    public void RenameDocumentInDTApplicationDocumentsTable(string newTitle, int hashcode)
    {
        // Matches by hash code only, and updates the title when it differs. The combobox is
        // rebound and its previous index restored. Any outer error shows the localized renaming
        // message.
        try
        {
            bool bChanged = false;
            foreach (DataRow dr in DTApplicationDocuments.Rows)
            {
                try
                {
                    if ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode] == hashcode)
                    {
                        if (!dr[MCategoryBrowserConstants.ColumnName_Title].Equals(newTitle))
                        {
                            bChanged = true;
                            dr[MCategoryBrowserConstants.ColumnName_Title] = newTitle;
                        }

                        break;
                    }
                }
                catch
                {
                }
            }

            if (bChanged == true)
            {
                if (comboBoxDocuments != null && comboBoxDocuments.Items != null && comboBoxDocuments.Items.Count > 0)
                {
                    int index = comboBoxDocuments.SelectedIndex;
                    comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
                    comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
                    comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
                    try
                    {
                        comboBoxDocuments.SelectedIndex = index;
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(string.Format(Localization.GetString("messageRenamingError"), ex.Message), ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
    #endregion
}

// Add Enable Multisellect
public partial class MElementTypeBrowserForm
{
    internal void EnableMultiSelction()
    {
        // Lets the list return several items, which `ItemSelectedEventHandler` turns into
        // `selectedElementIds` for loading multiple types.
        catBrowser.ListViewImages.MultiSelect = true;
    }
}
