/*
 * A Windows Forms dialog for browsing the Revit family types of a set of categories and picking
 * one or more of them. Each Initialize variant stores the UIApplication and the document to
 * browse. It then expands category ids into family ids for the search control, initialises the
 * catBrowser control and attaches selection callbacks. Those callbacks record the chosen
 * ElementIds and enable the buttons. An optional static documents combo lets the user browse
 * another open document; Load Type and drag-drop then bring the selected types from that document
 * into the active one. Static fields carry the dialog's position and size from one instance to the
 * next.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB.Structure;
using System.Data;
using BelveTra.Revit.Extentions.Properties;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using Ac.ProgressBar;
using Form = System.Windows.Forms.Form;
using ComboBox = System.Windows.Forms.ComboBox;

#endregion //Namespaces

namespace BelveTra.Revit.Extentions.Forms
{
  public partial class MCategoryBrowserForm : Form, IF1Help
  {
    #region Fields
    /// <summary>
    /// Revit application used to reach the active document, the list of open documents and
    /// placement requests; assigned by every Initialize variant.
    /// </summary>
    UIApplication _uiApp;
    /// <summary>
    /// Document whose families are browsed. It starts as the active document, but the documents
    /// combo can switch it to another open document. Load Type compares this document's title with
    /// the active document's title to decide whether it is enabled.
    /// </summary>
    Document _document;
    /// <summary>
    /// Single selection from the list view or the tree; every list-view selection change resets it
    /// to null before it is set again.
    /// </summary>
    ElementId selectedElementId = null;
    /// <summary>
    /// Filled only when the list view has two or more items selected; null otherwise.
    /// </summary>
    List<ElementId> selectedElementIds = null;

    /// <summary>
    /// Optional parent form that the OK and Cancel handlers close together with this one.
    /// </summary>
    private Form _BIDForm;
    private List<int> _selectedElementsIds;

    /// <summary>
    /// Controller that also receives list selections in the third Initialize overload and stores
    /// the type-naming result; it must be set before Type Name Configuration is clicked.
    /// </summary>
    private CategoryBrowserController _cbc;

    /// <summary>
    /// Supplies the form shown by Type Name Configuration; callers may replace it.
    /// </summary>
    public ITypeNamingController TypeNamingController = new TypeNamingDefaultController(true);
    /// <summary>
    /// Read only in the Load handler, so it must be set before the form is shown for drag-drop to
    /// load types.
    /// </summary>
    public bool EnableDragDropWithSymbolPlace = false;
    public string exitCode = string.Empty;
    /// <summary>
    /// When true, OK keeps the form open unless SelectedElementId is set, so a multi-selection
    /// alone is refused.
    /// </summary>
    public bool oneSelected = false;

    public List<Element> intialSelectedElementsForTypeChange = null;

    /// <summary>
    /// Callback signature that familySearchControl invokes with its results; FoundFamiliesCallBack
    /// is wrapped in it.
    /// </summary>
    private delegate void FoundFamilies(HashSet<ElementId> filteredFamilies, MSearchRequestManager searchRequest, bool showMessage);
    /// <summary>
    /// Called after the documents combo switches document, to get the category ids to browse; by
    /// default it returns the full category set from GetCategoriesHash.
    /// </summary>
    public Func<Document, HashSet<ElementId>> DocumentChangedGetCategoriesHash = document => GetCategoriesHash(document);

    /// <summary>
    /// Applied to each family in FormatFamilyHashFromCategoryHash; families it rejects are not
    /// given to the search control. The default accepts every family.
    /// </summary>
    public Predicate<Family> AdditionalFamilyFilter = family => true;

    /// <summary>
    /// Two columns, title (string) and hash code (int), bound to the documents combo; the active
    /// document's row is added first.
    /// </summary>
    public DataTable DTApplicationDocuments = null;
    #endregion //Fields

    #region Properties
    public List<ElementId> SelectedElementIds
    {
      // Null unless the most recent list-view selection held two or more items.
      get { return selectedElementIds; }
    }

    public ElementId SelectedElementId
    {
      // Set by a single list-view selection, or by a tree node whose type resolves to a
      // FamilySymbol.
      get { return selectedElementId; }
    }
    #endregion //Properties

    #region Constructors
    public MCategoryBrowserForm()
    {
      // Controls must exist before localization can set their texts, so InitializeComponent comes
      // first.
      InitializeComponent();

      if (!DesignMode)
      {
        // Outside design mode the texts are localized, the search callback is attached and F1
        // opens the help.
        Ac.Mui.Localization.SetControlsText(this);
        InitializeSearchComponent();
        HelpRequested += new HelpEventHandler(OpenHelp);
      }
    }
    #endregion //Constructors

    public void InitializeSearchComponent()
    {
      // Defaults are set before the callback is attached, so every later search result reaches
      // FoundFamiliesCallBack.
      familySearchControl.InitializeDefaultSearchCondition();
      familySearchControl.InitializeDefaultSearchTypes();

      FoundFamilies callBack = new FoundFamilies(FoundFamiliesCallBack);
      familySearchControl.SetSearchCallback(callBack);
    }

    public void SetFormCaption(String caption)
    {
      this.Text = caption;
    }

    /// <summary>
    /// Setup for browsing a set of categories. ReplaceKeepOdlDimensionsWithDocumentCombobox must
    /// run before this, because the document list below is built only while comboBoxDocuments is
    /// not null. Afterwards the category ids become family ids for the search control, the browser
    /// is initialised with the categories and placement types, and a default empty search runs.
    /// </summary>
    public void Initialize(UIApplication uiApp, HashSet<ElementId> familyHash, List<FamilyPlacementType> placementTypes = null)
    {
      SetPosition();
      _uiApp = uiApp;
      _document = _uiApp.ActiveUIDocument.Document;

      if (comboBoxDocuments != null)
      {
        // The active document is added first so it lands at index 0, which is selected below.
        InitializeDTApplicationDocumentsTable();
        DataRow activeRow = DTApplicationDocuments.NewRow();
        activeRow[MCategoryBrowserConstants.ColumnName_Title] = _document.Title;
        activeRow[MCategoryBrowserConstants.ColumnName_HashCode] = _document.GetHashCode();
        DTApplicationDocuments.Rows.Add(activeRow);
        try
        {
          // Other open documents are appended. A row with the same title and hash code is skipped,
          // so the active document is not listed twice. An exception during enumeration ends the
          // loop but keeps the rows added so far.
          foreach (Document document in _uiApp.Application.Documents)
          {
            if (document != null)
            {
              if (!CheckIfDataTableContainsEntry(document.Title, document.GetHashCode()))
              {
                DataRow dr = DTApplicationDocuments.NewRow();
                dr[MCategoryBrowserConstants.ColumnName_Title] = document.Title;
                dr[MCategoryBrowserConstants.ColumnName_HashCode] = document.GetHashCode();
                DTApplicationDocuments.Rows.Add(dr);
              }
            }
          }
        }
        catch { }
        comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
        comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
        comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
        // The selection is set before SelectedIndexChanged is subscribed, so this first selection
        // does not trigger a document refresh.
        comboBoxDocuments.SelectedIndex = 0;
        // With only the active document listed there is nothing to switch to, so the combo is
        // disabled.
        if (comboBoxDocuments.Items.Count == 1)
        {
          comboBoxDocuments.Enabled = false;
        }
        else
        {
          comboBoxDocuments.Enabled = true;
        }
        comboBoxDocuments.SelectedIndexChanged += new EventHandler(comboBoxDocuments_SelectedIndexChanged);
      }

      familySearchControl.SetuiApp(uiApp);
      familySearchControl.SetDocument(_document);
      // The search control works with family ids, not category ids, so the categories are expanded
      // first.
      HashSet<ElementId> familyFamilySymbolHash = FormatFamilyHashFromCategoryHash(familyHash);
      familySearchControl.SetFamilyIdHash(familyFamilySymbolHash);

      // The browser receives the category ids themselves and the optional placement types; both
      // callbacks attach after Init.
      catBrowser.Init(uiApp, familyHash, placementTypes);
      catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);
      catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
      DeserializeAndSetSearchRequest();
    }
 
    // Application data table
    private void InitializeDTApplicationDocumentsTable()
    {
      // The hash code column is typed int because the lookups below cast its cells to int.
      DTApplicationDocuments = new DataTable();
      DTApplicationDocuments.Columns.Add(MCategoryBrowserConstants.ColumnName_Title, typeof(string));
      DTApplicationDocuments.Columns.Add(MCategoryBrowserConstants.ColumnName_HashCode, typeof(int));
    }
    // Application datatable      

    public void RefreshBrowserWithNewDocument(HashSet<ElementId> familyHash)
    {
      // Rebuilds the browser for _document, which must already point at the new document. The
      // image list is cleared first so that items from the previous document do not stay. Then the
      // family ids, the search document, the browser and the default search are rebuilt in that
      // order.
      catBrowser.ListViewImages.Items.Clear();
      HashSet<ElementId> familyFamilySymbolHash = FormatFamilyHashFromCategoryHash(familyHash);
      familySearchControl.SetFamilyIdHash(familyFamilySymbolHash);
      familySearchControl.SetDocument(_document);
      catBrowser.Init(_uiApp, familyHash, _document);
      DeserializeAndSetSearchRequest();
    }
    /// <summary>
    /// Receives search results. A non-empty result replaces the browser's families, and the request
    /// is saved as XML. A null or empty result changes nothing and shows a message only when
    /// showMessage is true. Any exception is swallowed.
    /// </summary>
    public void FoundFamiliesCallBack(HashSet<ElementId> filteredFamilies, MSearchRequestManager searchRequest, bool showMessage)
    {
      try
      {
        if (filteredFamilies != null && filteredFamilies.Count > 0)
        {
          //Fill the listview
          catBrowser.SetFilteredFamilies(filteredFamilies);
          //Serialize the filter
          ApplicationData.SerializeXml(searchRequest, XMLFamilySearchContolFileName.XmlFileName);
        }
        else
        {
          if (showMessage)
          {
            MessageBoxUtilities.ShowMessage("messageSearchYieldedNoResults", MessageBoxIcon.Asterisk);
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Builds a fresh request from localized strings instead of reading a stored one: the contains
    /// condition, empty text and a search by family name. It runs with showMessage false, so an
    /// empty result stays silent.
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
    /// For each category id, collects the element types of _document in that category. It keeps the
    /// FamilySymbols whose family passes AdditionalFamilyFilter and adds the family id. The HashSet
    /// folds families that have several symbols: three symbols from two families give two ids.
    /// Other element types are ignored, and empty input returns an empty set.
    /// </summary>
    private HashSet<ElementId> FormatFamilyHashFromCategoryHash(HashSet<ElementId> familyHash)
    {
      HashSet<ElementId> hash = new HashSet<ElementId>();

      foreach (ElementId currentCategoryKey in familyHash)
      {
        FilteredElementCollector collector = new FilteredElementCollector(_document);
        IList<Element> elements = collector.OfCategoryId(currentCategoryKey).WhereElementIsElementType().ToElements();
        foreach (Element element in elements)
        {
          if (element is FamilySymbol)
          {
            FamilySymbol fs = (FamilySymbol)element;
            if (this.AdditionalFamilyFilter.Invoke(fs.Family))
            {
              hash.Add(fs.Family.Id);
            }
          }
        }
      }
      return hash;
    }

    /// <summary>
    /// Single-category setup that also stores the selected element ids and the parent form. Unlike
    /// the other overloads it does not call catBrowser.Init and does not register the tree
    /// callback; only ItemSelectedEventHandler is attached.
    /// </summary>
    public void Initialize(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, Form parentForm, bool onlySkyligths)
    {
      SetPosition();

      _uiApp = uiApp;
      _document = _uiApp.ActiveUIDocument.Document;
      familySearchControl.SetuiApp(uiApp);
      HashSet<ElementId> hash = new HashSet<ElementId>();
      hash.Add(categoryId);
      //Change the hash so that handles the family symbol not category.
      HashSet<ElementId> familyFamilySymbolHash = FormatFamilyHashFromCategoryHash(hash);
      familySearchControl.SetFamilyIdHash(familyFamilySymbolHash);

      _selectedElementsIds = selectedElementsIds;
      _BIDForm = parentForm;
      catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
      this.DeserializeAndSetSearchRequest();
    }

    /// <summary>
    /// Like the overload above, but it also initialises the browser with the one category and
    /// attaches the tree callback. It passes list selections to the controller as well, and stores
    /// the controller for Type Name Configuration.
    /// </summary>
    public void Initialize(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, Form parentForm, CategoryBrowserController cbc)
    {
      SetPosition();

      _uiApp = uiApp;
      _document = _uiApp.ActiveUIDocument.Document;
      familySearchControl.SetuiApp(uiApp);
      HashSet<ElementId> hash = new HashSet<ElementId>();
      hash.Add(categoryId);
      //Change the hash so that handles the family symbol not category.
      HashSet<ElementId> familyFamilySymbolHash = FormatFamilyHashFromCategoryHash(hash);
      familySearchControl.SetFamilyIdHash(familyFamilySymbolHash);
      catBrowser.Init(uiApp, categoryId, null);

      _selectedElementsIds = selectedElementsIds;
      _BIDForm = parentForm;
      catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
      catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);
      // Passed after ItemSelectedEventHandler; whether this adds a second handler or replaces the
      // first depends on catBrowser.
      catBrowser.selectedItemChangedCallBack(cbc.itemSelected);
      _cbc = cbc;
      DeserializeAndSetSearchRequest();
    }

    public void SetTreeAfterSelectCallback(EventHandler callback)
    {
      // Lets a caller route tree selections to its own handler.
      catBrowser.treeAfterSelectCallBack(callback);
    }

    /// <summary>
    /// Setup for changing the type of existing instances. It does not run the default search,
    /// unlike the main Initialize.
    /// </summary>
    public void InitializeForTypeChange(UIApplication uiApp, ElementId categoryId, List<Element> initialElements = null)
    {
      SetPosition();
      _uiApp = uiApp;
      _document = _uiApp.ActiveUIDocument.Document;

      //Get the preselected elements
      try
      {
        List<Element> selectedElements = uiApp.ActiveUIDocument.GetSelectionElements();
        // Only when the caller passes no elements, the FamilyInstances in the current Revit
        // selection become the initial elements; other selected elements are dropped. A failure
        // while reading the selection leaves initialElements as passed.
        if (initialElements == null && uiApp != null && uiApp != null && uiApp.ActiveUIDocument != null && !selectedElements.IsNullOrEmptyIList())
        {
          initialElements = new List<Element>();
          foreach (Element element in selectedElements)
          {
            if (element != null && element is FamilyInstance)
            {
              initialElements.Add(element);
            }
          }
        }
      }
      catch { }
      //Get the preselected elements

      familySearchControl.SetuiApp(uiApp);
      HashSet<ElementId> hash = new HashSet<ElementId>();
      hash.Add(categoryId);
      //Change the hash so that handles the family symbol not category.
      HashSet<ElementId> familyFamilySymbolHash = FormatFamilyHashFromCategoryHash(hash);
      familySearchControl.SetFamilyIdHash(familyFamilySymbolHash);
      // Set before Init so the image mode applies when the browser is built.
      catBrowser.changeTypeImagesWithAssemblies(false);
      catBrowser.Init(uiApp, categoryId, initialElements);
      catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
      catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);

    }

    /// <summary>
    /// Like InitializeForTypeChange, but it browses an explicit set of family ids, which go to the
    /// search control unchanged; _document is not assigned here.
    /// </summary>
    public void InitializeForSpecifiedFamilies(UIApplication uiApp, HashSet<ElementId> familiesIds, List<Element> initialElements = null)
    {
      SetPosition();
      _uiApp = uiApp;

      //Get the preselected elements
      try
      {
        List<Element> selectedElements = uiApp.ActiveUIDocument.GetSelectionElements();
        if (initialElements == null && uiApp != null && uiApp != null && uiApp.ActiveUIDocument != null && !selectedElements.IsNullOrEmptyIList())
        {
          initialElements = new List<Element>();
          foreach (Element element in selectedElements)
          {
            if (element != null && element is FamilyInstance)
            {
              initialElements.Add(element);
            }
          }
        }
      }
      catch { }
      //Get the preselected elements

      familySearchControl.SetuiApp(uiApp);

      familySearchControl.SetFamilyIdHash(familiesIds);
      catBrowser.changeTypeImagesWithAssemblies(false);
      catBrowser.Init(uiApp, familiesIds, true);
      catBrowser.selectedItemChangedCallBack(ItemSelectedEventHandler);
      catBrowser.treeAfterSelectCallBack(TreeAfterSelectEventHandler);
    }

    public void buttonCloseVisible(bool visible)
    {
      // Shows or hides the Cancel button.
      this.buttonCancel.Visible = visible;
    }

    public void buttonTypeNameConfigurationVisible(bool visible)
    {
      this.buttonTypeNameConfiguration.Visible = visible;
    }

    public void buttonOkVisible(bool visible)
    {
      this.buttonOK.Visible = visible;
    }

    public void ShowKeepOldDimensionsCheckBox(bool visible)
    {
      checkBoxKeepOldDimensions.Visible = visible;
    }

    /// <summary>
    /// Removes the Keep old dimensions check box from the top-left cell and puts a drop-down
    /// document combo in its place. Call it before the main Initialize overload, which fills the
    /// combo. Errors here are swallowed.
    /// </summary>
    public void ReplaceKeepOdlDimensionsWithDocumentCombobox()
    {
      try
      {
        this.tableLayoutPanelMain.Controls.Remove(this.checkBoxKeepOldDimensions);

        comboBoxDocuments = new ComboBox();
        comboBoxDocuments.Name = "comboBoxDocuments";
        this.tableLayoutPanelMain.Controls.Add(comboBoxDocuments, 0, 0);

        comboBoxDocuments.DropDownStyle = ComboBoxStyle.DropDownList;
        comboBoxDocuments.FormattingEnabled = true;
        comboBoxDocuments.IntegralHeight = false;
        comboBoxDocuments.Location = new System.Drawing.Point(0, 0);
        comboBoxDocuments.Size = new System.Drawing.Size(210, 21);
        comboBoxDocuments.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
      }
      catch { }
    }
    //Getup for handling of 2 documents in application
    public static ComboBox comboBoxDocuments;

    /// <summary>
    /// Handles a pick in the documents combo. The chosen row's title and hash code are compared
    /// with the open documents, and the first document where both match becomes _document. Its
    /// categories come from DocumentChangedGetCategoriesHash and the browser is rebuilt. If no
    /// title could be read, the active document is used instead. Any exception closes the form.
    /// </summary>
    private void comboBoxDocuments_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (comboBoxDocuments != null && comboBoxDocuments.Items.Count > 0 && _uiApp != null)
      {
        try
        {
          object selectedItem = comboBoxDocuments.SelectedItem;
          string title = string.Empty;
          int hashCode = 0;
          if (selectedItem!=null)
          {
            DataRowView drv = selectedItem as DataRowView;
            if (drv!=null)
            {
              title = (string)drv[MCategoryBrowserConstants.ColumnName_Title];
              hashCode = (int)drv[MCategoryBrowserConstants.ColumnName_HashCode];
            }
          }
          if (!string.IsNullOrEmpty(title))
          {
          foreach (Document document in _uiApp.Application.Documents)
          {
              // Requiring both title and hash code tells apart two open documents that share a
              // title.
              if (document.GetHashCode() == hashCode && document.Title.Equals(title))
              {
                _document = document;
                familySearchControl.SetDocument(_document);
                HashSet<ElementId> familyHash = DocumentChangedGetCategoriesHash(document);
              RefreshBrowserWithNewDocument(familyHash);
              break;
            }

            }
          }
          else if (_uiApp != null && _uiApp.ActiveUIDocument != null && _uiApp.ActiveUIDocument.Document != null)
          {
            _document = _uiApp.ActiveUIDocument.Document;
            familySearchControl.SetDocument(_document);
            HashSet<ElementId> familyHash = DocumentChangedGetCategoriesHash(_uiApp.ActiveUIDocument.Document);
            RefreshBrowserWithNewDocument(familyHash);
          }
        }
          catch
          {
            Close();
          }
        }
      }

    //Getup for handling of 2 documents in application
    public void SetBIDForm(Form bid)
    {
      // Sets the parent form that OK and Cancel close together with this one.
      this._BIDForm = bid;
    }

    public void buttonEditFamilySetVisible(bool visible)
    {
      // Even when shown, Edit Family stays disabled until a selection enables it.
      buttonEditFamily.Visible = visible;
      buttonEditFamily.Enabled = false;
    }

    public void buttonEditFamilyCallBack(EventHandler handler)
    {
      // Adds a handler after the designer-wired buttonEditFamily_Click, so both run, the
      // designer-wired one first.
      buttonEditFamily.Click += handler;
    }

    public void ExcludeCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
    {
      // Pass-through to the browser control; its effect on the browsed families is defined there.
      catBrowser.ExcludeCategoryFamilyHavingBuiltinParameter(catId, parameter, st, parameterValue);
    }

    public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
    {
      catBrowser.IncludeOnlyCategoryFamilyHavingBuiltinParameter(catId, parameter, st, parameterValue);
    }

    public void buttonOkCallBack(EventHandler handler)
    {
      // This handler runs after okButton_Click. When the selection was accepted, that method has
      // already set DialogResult and closed the form.
      buttonOK.Click += handler;
    }

    public void cbKeepOldDimensionsCallBack(EventHandler handler)
    {
      // Runs in addition to cbKeepOldDimensions_CheckedChanged, after it.
      checkBoxKeepOldDimensions.CheckedChanged += handler;
    }

    private void ItemSelectedEventHandler(object sender, EventArgs e)
    {
      // Runs on every list-view selection change, and the sender must be the ListView. Both
      // selection fields are cleared first, so they describe only the current selection.
      ListView lv = (ListView)sender;

      selectedElementId = null;
      selectedElementIds = null;

      // Load Type needs at least one selected item and a browsed document whose title differs from
      // the active document's.
      if (lv.SelectedItems.Count > 0 && !_document.Title.Equals(this._uiApp.ActiveUIDocument.Document.Title))
      {
        buttonLoadType.Enabled = true;
      }
      else
      {
        buttonLoadType.Enabled = false;
      }

      // One item: its Tag becomes SelectedElementId. Several items: every Tag goes to
      // SelectedElementIds. None: OK and Edit Family are disabled.
      if (lv.SelectedItems.Count == 1)
      {
        selectedElementId = (ElementId)lv.SelectedItems[0].Tag;
        buttonOK.Enabled = true;
        buttonEditFamily.Enabled = true;

        // Type Name Configuration needs exactly one item and the check box ticked; a
        // multi-selection leaves its state as it was.
        if (checkBoxKeepOldDimensions.Checked)
        {
          buttonTypeNameConfiguration.Enabled = true;
        }
        else
        {
          buttonTypeNameConfiguration.Enabled = false;
        }
      }
      else if (lv.SelectedItems.Count > 1)
      {
        buttonOK.Enabled = true;
        buttonEditFamily.Enabled = true;
        selectedElementIds = new List<ElementId>();
        foreach (ListViewItem item in lv.SelectedItems)
        {
          try
          {
            // An item whose Tag is not an ElementId is skipped, and the rest of the selection is
            // kept.
            selectedElementIds.Add((ElementId)item.Tag);
          }
          catch { }
        }
      }
      else
      {
        buttonOK.Enabled = false;
        buttonEditFamily.Enabled = false;
      }
    }

    private void TreeAfterSelectEventHandler(object sender, EventArgs e)
    {
      // Load Type follows only the document comparison here, even before the node is known to hold
      // a type.
      if (!_document.Title.Equals(this._uiApp.ActiveUIDocument.Document.Title))
      {
        buttonLoadType.Enabled = true;
      }
      else
      {
        buttonLoadType.Enabled = false;
      }

      // The node's Tag must be a TreeNodeTagInfo. A node without a type id, an element that is not
      // a FamilySymbol, or a failing cast leaves the selection state unchanged, because every
      // error is swallowed. Unlike the list handler, this one does not clear SelectedElementIds.
      try
      {
      TreeView tv = (TreeView)sender;
      TreeNode node = tv.SelectedNode;
        TreeNodeTagInfo tag = (TreeNodeTagInfo)node.Tag;
        ElementId typeID = tag.TypeId;
      if (typeID != null)
      {
          Element el = CollectorUtils.GetElement(_document, typeID);
        if (el is FamilySymbol)
        {
          selectedElementId = typeID;
          buttonEditFamily.Enabled = true;
          if (!_document.Title.Equals(this._uiApp.ActiveUIDocument.Document.Title))
          {
            buttonLoadType.Enabled = true;
          }
          buttonOK.Enabled = true;
        }
      }
      }
      catch { }
    }

    private void okButton_Click(object sender, EventArgs e)
    {
      // With oneSelected set and no single selection, a message appears and the form stays open.
      // Otherwise the form closes with DialogResult.OK, followed by the parent form.
      if (oneSelected && SelectedElementId == null)
      {
        MessageBoxUtilities.ShowMessage("messageSelectOneElement", MessageBoxIcon.Asterisk);
      }
      else
      {
        DialogResult = DialogResult.OK;
        Close();

        if (_BIDForm != null)
        {
          this._BIDForm.Close();
        }
      }
    }

    /// <summary>
    /// Restores the bounds and splitter distance that Form2_FormClosing saved from the last closed
    /// instance. A saved X of 0 counts as no saved position: the form then moves to (100, 100) and
    /// keeps its designer size. Example: a dialog closed at (250, 80) with size 800×700 reopens at
    /// (250, 80) with size 800×700.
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

    /// <summary>
    /// Static, so all instances share these values; every close overwrites them.
    /// </summary>
    static int locationX;
    static int locationY;
    static int formHeight;
    static int formWidth;
    static int splitterDistance;

    private void Form2_FormClosing(object sender, FormClosingEventArgs e)
    {
      // Saved on every close, whatever the DialogResult, so the next instance opens where this one
      // was.
      locationX = Location.X;
      locationY = Location.Y;
      formHeight = this.Height;
      formWidth = this.Width;
      splitterDistance = catBrowser.getSplitterDistance();
    }

    private void cbKeepOldDimensions_CheckedChanged(object sender, EventArgs e)
    {
      // Ticking enables Type Name Configuration only when a single element is selected; unticking
      // always disables it.
      if (((CheckBox)sender).Checked)
      {
        if (selectedElementId != null)
        {
          buttonTypeNameConfiguration.Enabled = true;
        }
      }
      else
      {
        buttonTypeNameConfiguration.Enabled = false;
      }
    }

    public Element GetSelectedElement()
    {
      // SelectedElementId must be set; after a multi-selection alone it is null and this call
      // throws.
      return CollectorUtils.GetElement(_document, SelectedElementId.IntegerValue);
    }

    public static HashSet<ElementId> GetCategoriesHash(Document doc)
    {
      // The full category list, with no predefined filter and no exclusions.
      HashSet<ElementId> catIds = new HashSet<ElementId>();
      FillCategories(doc, ref catIds);
      return catIds;
    }

    public static HashSet<ElementId> FillPredefinedCategories(Document doc, IEnumerable<BuiltInCategory> predefinedCategories)
    {
      // Turns each BuiltInCategory into an ElementId from its integer value; doc is not read.
      // Repeated enum values collapse into one id.
      return new HashSet<ElementId>(predefinedCategories.Select(bic => new ElementId((int)bic)).Distinct());
    }

    /// <summary>
    /// Builds the set of category ids to browse. The incoming familyHash is replaced by a new set
    /// at once, so the ref parameter serves only as output. Candidate categories are looked up in
    /// the document settings, sorted by name and deduplicated. Then excludeCategories are removed,
    /// and predefinedCategories, when given, narrow the result.
    /// </summary>
    public static void FillCategories(Document oDocument, ref HashSet<ElementId> familyHash,
      HashSet<BuiltInCategory> predefinedCategories = null, List<int> excludeCategories = null)
    {
      Categories cats = oDocument.Settings.Categories;
      Category cat = null;
      familyHash = new HashSet<ElementId>();
      HashSet<ElementId> catIds = new HashSet<ElementId>();
      List<Category> categories = new List<Category>();
      // Raw integer values are cast to BuiltInCategory. Lookups that return null for this document
      // are skipped, so only categories present in the document are kept.
      cat = cats.get_Item((BuiltInCategory)(-20034005));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009656));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009655));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009654));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009653));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009652));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009651));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009650));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009649));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009040));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009021));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009020));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2009011));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008155));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008154));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008153));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_ConduitTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_CableTrayTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_ConduitFittingTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_CableTrayFittingTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008115));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_SprinklerTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_LightingDeviceTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_FireAlarmDeviceTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DataDeviceTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_CommunicationDeviceTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_SecurityDeviceTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_NurseCallDeviceTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_TelephoneDeviceTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008061));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008060));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008057));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008056));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008048));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008047));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008038));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DuctAccessoryTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DuctTerminalTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008004));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2008003));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2006080));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005255));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005254));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005253));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005252));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005251));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005250));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005130));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005030));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005029));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005028));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005027));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005026));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005025));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005024));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005023));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005022));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005021));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005020));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005019));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005018));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005017));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005016));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005015));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005014));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005013));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005012));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005011));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005010));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005009));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005008));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005007));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005006));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005004));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005003));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005002));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005001));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005000));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2003410));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2003405));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_StructuralStiffenerTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2001269));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2001267));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2000917));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2000485));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_RoomTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DoorTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_WindowTags);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2000270));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2000268));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2000266));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2000133));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DuctTerminal);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item((BuiltInCategory)(-2005301));
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_CableTrayFitting);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Casework);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Columns);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_CommunicationDevices);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_ConduitFitting);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DataDevices);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Doors);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DuctAccessory);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_DuctFitting);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_ElectricalEquipment);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_ElectricalFixtures);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Entourage);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_FireAlarmDevices);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Furniture);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_FurnitureSystems);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_GenericModel);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_LightingDevices);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_LightingFixtures);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Mass);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_MechanicalEquipment);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_NurseCallDevices);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Parking);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_PipeAccessory);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_PipeFitting);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Planting);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_PlumbingFixtures);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_SecurityDevices);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Site);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_SpecialityEquipment);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Sprinklers);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_StructuralColumns);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_StructConnections);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_StructuralFoundation);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_StructuralFraming);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_StructuralStiffener);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_TelephoneDevices);
      if (cat != null) { categories.Add(cat); }
      cat = cats.get_Item(BuiltInCategory.OST_Windows);
      if (cat != null) { categories.Add(cat); }

      // Wrapped so that an exception for this enum value does not stop the method.
      try
      {
        cat = cats.get_Item(BuiltInCategory.OST_StructuralTruss);
        if (cat != null)
        {
          categories.Add(cat);
        }
      }
      catch { }

      ///THE CASE OF TRUSSES
      try
      {
        // When the lookup of id -2009600 returns null, the method uses the category of the first
        // truss type that has one. If GetTrussTypes returns null or the loop throws, the raw id
        // goes straight into catIds.
        cat = cats.get_Item((BuiltInCategory)(-2009600));
        if (cat != null)
        {
          categories.Add(cat);
        }
        else
        {
          List<TrussType> tr = oDocument.GetTrussTypes();
          if (tr == null)
          {
          catIds.Add(new ElementId(-2009600));
          }
          else
          {
            try
            {
              foreach (TrussType trussType in tr)
              {
                if (trussType != null && trussType.Category != null)
                {
                  categories.Add(trussType.Category);
                  break;
                }
              }
            }
            catch
            {
              catIds.Add(new ElementId(-2009600));
            }
          }
        }
      }
      catch { }

      // One try covers this whole group, so an exception skips the lookups that follow it, except
      // title blocks, which has its own try. OST_Windows is looked up here a second time.
      try
      {
        cat = cats.get_Item(BuiltInCategory.OST_Windows);
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2000267));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2009630));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2009633));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2001263));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2009636));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item(BuiltInCategory.OST_DetailComponents);
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2008037));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2001390));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2001391));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2000269));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2000996));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2001268));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item((BuiltInCategory)(-2008101));
        if (cat != null)
        {
          categories.Add(cat);
        }
        cat = cats.get_Item(BuiltInCategory.OST_Topography);
        if (cat != null)
        {
          categories.Add(cat);
        }
        try
        {
          cat = cats.get_Item(BuiltInCategory.OST_TitleBlocks);
          if (cat != null)
          {
            categories.Add(cat);
          }
        }
        catch { }
      }
      catch { }

      // Sorted by name before insertion.
      List<Category> _catIds = categories.OrderBy(x => x.Name).ToList();

      // The Contains check reduces a category added twice, such as OST_Windows, and the raw id
      // added earlier to one entry each.
      foreach (Category category in _catIds)
      {
        if (!catIds.Contains(category.Id))
        {
          catIds.Add(category.Id);
        }
      }

      if (excludeCategories != null)
      {
        // Excluded ids that are not in the set are ignored.
        foreach (int categoryId in excludeCategories)
        {
          try
          {
            catIds.Remove(new ElementId(categoryId));
          }
          catch { }
        }
      }

      //// Predefined categories handling
      if (predefinedCategories == null || (predefinedCategories != null && predefinedCategories.Count == 0))
      {
        // With no predefined filter, every collected id is the result.
        familyHash = catIds;
      }
      else
      {
        // With a filter, only predefined categories found in catIds are kept. The id -2009600 is
        // the exception: it is added when requested even if the check above fails.
        foreach (BuiltInCategory bic in predefinedCategories)
        {
          try
          {
            cat = Category.GetCategory(oDocument, bic);
            if (cat != null && cat.Id != null && catIds.Contains(cat.Id) && !familyHash.Contains(cat.Id))
            {
              familyHash.Add(cat.Id);
            }
            else if(bic == (BuiltInCategory)(-2009600))
            {
            familyHash.Add(new ElementId(-2009600));
            }

            // If no category has matched yet, the result falls back to the full set.
            if (familyHash == null || (familyHash != null && familyHash.Count == 0))
            {
              familyHash = catIds;
            }

          }
          catch { }
        }
      }
      //// Predefined categories handling
    }

    private void buttonEditFamily_Click(object sender, EventArgs e)
    {
      // The .rfa files in the app data folder are removed before a new one is written.
      TryToDeleteAllRfaFilesInAppDataFolder();
      if (selectedElementId != null)
      {
        Element element = CollectorUtils.GetElement(_document,selectedElementId);
        FamilySymbol fs = (FamilySymbol)element;
        Family family = fs.Family;
        try
        {
          // Opens the family document, saves it as the family name plus ".rfa" (family "Desk"
          // gives "Desk.rfa") at the path from ApplicationData.GetFileName, closes it without
          // saving and opens that file as the active UI document.
          Document doc = _document.EditFamily(family);
          string fileName = family.Name + ".rfa";
          string filePath = ApplicationData.GetFileName(fileName, true);
          doc.SaveAs(filePath);
          doc.Close(false);
          this._uiApp.OpenAndActivateDocument(filePath);
        }
        catch (Exception)
        {
          string caption = Ac.Mui.Localization.GetString("messageBoxCaptionMessage");

          // On failure the message says, checked in this order, that the family is not editable,
          // that it is in-place, or that it cannot be edited.
          if (!family.IsEditable)
          {
            string notEditableString = Ac.Mui.Localization.GetString("messageFamilyIsNotEditable");
            DialogResult result = MessageBox.Show(notEditableString,
              caption,
              MessageBoxButtons.OK,
              MessageBoxIcon.Warning,
              MessageBoxDefaultButton.Button1);
            return;
          }
          if (family.IsInPlace)
          {
            string inPlaceString = Ac.Mui.Localization.GetString("messageFamilyEditIsInPlace");
            DialogResult result = MessageBox.Show(inPlaceString,
              caption,
              MessageBoxButtons.OK,
              MessageBoxIcon.Warning,
              MessageBoxDefaultButton.Button1);
            return;
          }

          string openExceptionString = Ac.Mui.Localization.GetString("messageCantEditFamily");

          DialogResult rslt = MessageBox.Show(openExceptionString, 
            caption,
            MessageBoxButtons.OK,
            MessageBoxIcon.Warning,
            MessageBoxDefaultButton.Button1);
        }
      }
    }

    private void TryToDeleteAllRfaFilesInAppDataFolder()
    {
      // The folder is the user's AppData folder plus the product and sub-product names. Each name
      // is read from ConfigAppDomain, with the resource value as the default. If the folder does
      // not exist, nothing happens.
      string appDataFolderPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
      string product_D47 = Resources.ApplicationData_ProductD47;
      string subProduct_D47 = Resources.ApplicationData_SubProductD47;
      string amyProduct_D47 = ConfigAppDomain.GetValue("ApplicationData_ProductD47", product_D47);
      string amySubProduct_D47 = ConfigAppDomain.GetValue("ApplicationData_SubProductD47", subProduct_D47);
      string amyProductSubProduct_D47 = Path.Combine(amyProduct_D47, amySubProduct_D47);
      string currentUserAppD47Data = Path.Combine(appDataFolderPath, amyProductSubProduct_D47);

      if (Directory.Exists(currentUserAppD47Data))
      {
        try
        {
          string[] filesInFolder = Directory.GetFiles(currentUserAppD47Data, "*.rfa");

          foreach (string filePath in filesInFolder)
          {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
              FileInfo fileInfo = new FileInfo(filePath);
              // The read-only flag is cleared first so that File.Delete can remove the file; each
              // failure is swallowed and the next file is tried.
              if (fileInfo.IsReadOnly)
              {
                try
                {
                  fileInfo.IsReadOnly = false;
                }
                catch { }
              }
            }

            try
            {
              File.Delete(filePath);
            }
            catch { }
          }
        }
        catch { }
      }
    }

    /// <summary>
    /// Takes an object so its signature fits WaitCallback; it starts the file's shell association.
    /// </summary>
    static void OpenFamily(object stateInfo)
    {
      string filePath = (string)stateInfo;
      System.Diagnostics.Process.Start(filePath);
    }

    private void buttonClose_Click(object sender, EventArgs e)
    {
      // Closes this form and then the parent form; DialogResult is not set here.
      this.Close();

      if (_BIDForm != null)
      {
        this._BIDForm.Close();
      }
    }

    private void buttonTypeNameConfiguration_Click(object sender, EventArgs e)
    {
      // Resolves a FamilySymbol from the selection, whether the selection is an instance or a
      // type. It shows the type-naming form for that symbol and stores the result in the
      // controller, which must already be set.
      Element element = CollectorUtils.GetElement(_document, selectedElementId);
      FamilySymbol fs = null;
      if (element is FamilyInstance)
      {
        FamilyInstance fi = (FamilyInstance)element;
        fs = fi.Symbol;
      }
      else if (element is FamilySymbol)
      {
        fs = (FamilySymbol)element;
      }
      _cbc.ntn = TypeNamingController.ShowForm(fs);
    }

    public void SetCBC(CategoryBrowserController cbc)
    {
      this._cbc = cbc;
    }

    private void catBrowser_Load(object sender, EventArgs e)
    {

    }

    #region Help
    public void OpenHelp(Object sender, HelpEventArgs hlpevent)
    {
      ConfigAppDomain.ShowHelp();
    }
    #endregion

    private void CategoryBrowserForm_Load(object sender, EventArgs e)
    {
      // exitCode is reset each time the form loads. Drag-drop loading is attached only if
      // EnableDragDropWithSymbolPlace was set before Load.
      exitCode = string.Empty;
      if (EnableDragDropWithSymbolPlace)
      {
        catBrowser.DragDropEvent += new EventHandler(catBrowser_DragDropEvent);
      }

      // Load Type starts disabled; a selection in another document enables it.
      this.buttonLoadType.Enabled = false;
    }

    private void catBrowser_DragDropEvent(object sender, EventArgs e)
    {
      // Drag-drop and Load Type run the same action through TaskExecutor.
      TaskExecutor.ExecuteTaskModalOrModless(() => LoadOrPromptToPlaceFamilySymbol(true), "");
    }

    private void buttonLoadType_Click(object sender, EventArgs e)
    {
      TaskExecutor.ExecuteTaskModalOrModless(() => LoadOrPromptToPlaceFamilySymbol(true), "");
    }

    /// <summary>
    /// A single selection makes its type available in the active document and posts a placement
    /// request. A multi-selection loads each selected type's family into the active document
    /// without placing anything. Both paths need an active document. The multi path does nothing
    /// when the browsed document is the active one.
    /// </summary>
    private void LoadOrPromptToPlaceFamilySymbol(bool promtToPlace = true)
    {
      if (selectedElementId != null)
      {
        try
        {
          if (this._uiApp != null && _uiApp != null && this._uiApp.ActiveUIDocument != null && this._uiApp.ActiveUIDocument.Document != null)
          {
            Element element = CollectorUtils.GetElement(_document, selectedElementId);
            if (element != null)
            {
              FamilySymbol fs = (FamilySymbol)element;
              if (fs != null)
              {
                string name = fs.Name;
                // When the browsed document differs from the active one (compared by title), the
                // type must be found or copied there first; otherwise the browsed symbol is placed
                // directly.
                if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
                {
                  // An existing type with the same type name, family name and category in the
                  // active document is reused instead of being copied.
                  FamilySymbol testFindFamilySymbol = BelveTra.ElementUtils.CollectorUtils.GetFamilySymbolBySymbolNameFamilyNameAndCategory(_uiApp.ActiveUIDocument.Document, name, fs.Family.Name, fs.Category);
                  if (testFindFamilySymbol != null)
                  {
                    fs = testFindFamilySymbol;
                  }
                  else
                  {
                    // The copy runs in a transaction named after the form caption.
                    Transaction trans = new Transaction(_uiApp.ActiveUIDocument.Document);
                    trans.Start(this.Text);

                    try
                    {
                    ICollection<ElementId> copiedElementIds = 
                      ElementTransformUtils.CopyElements(_document,
                        new List<ElementId>() { fs.Id } , 
                        _uiApp.ActiveUIDocument.Document, null, new CopyPasteOptions());

                      // Cleared so that only a FamilySymbol among the copied ids gets placed; if
                      // the copy yields none, nothing is placed.
                      fs = null;

                      if (copiedElementIds != null && copiedElementIds.Count > 0)
                      {
                        // When several copied ids are symbols, the last one is kept.
                        foreach (ElementId currentElementId in copiedElementIds)
                        {
                          if (currentElementId != ElementId.InvalidElementId)
                          {
                            Element currentCopiedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, currentElementId);
                            if (currentCopiedElement != null && currentCopiedElement is FamilySymbol)
                            {
                              fs = (currentCopiedElement as FamilySymbol);
                            }
                          }
                        }
                      }


                      // The document is regenerated before the commit, and the commit happens only
                      // if the transaction is still started.
                      _uiApp.ActiveUIDocument.Document.RegenerateDocument();
                      if (trans != null)
                      {
                        if (trans.GetStatus() == TransactionStatus.Started)
                        {
                          trans.Commit();
                        }
                      }
                    }
                    catch (Exception exc)
                    {
                      // Rolled back only while still started. The user then sees messages for a
                      // non-editable or in-place family, followed by the exception text.
                      if (trans != null)
                      {
                        if (trans.GetStatus() == TransactionStatus.Started)
                        {
                          trans.RollBack();
                        }
                      }

                      string caption = ConfigAppDomain.GetComponentName();

                      if (!fs.Family.IsEditable)
                      {
                        string notEditableString = Ac.Mui.Localization.GetString("messageFamilyIsNotEditable");
                        DialogResult result = MessageBox.Show(notEditableString,
                          caption,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning,
                          MessageBoxDefaultButton.Button1);
                      }
                      if (fs.Family.IsInPlace)
                      {
                        string inPlaceString = Ac.Mui.Localization.GetString("messageFamilyEditIsInPlace");
                        DialogResult result = MessageBox.Show(inPlaceString,
                          caption,
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Warning,
                          MessageBoxDefaultButton.Button1);
                      }

                      string openExceptionString = exc.Message;

                      DialogResult rslt = MessageBox.Show(openExceptionString,
                        caption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1);

                      // Cleared so that the placement below is skipped after a failed copy.
                      fs = null;
                    }
                  }
                }

                if (fs != null)
                {
                  try
                  {
                    // Posts a request to place an instance of the type; Revit carries it out after
                    // the current API call returns, and errors are shown with the component name.
                    _uiApp.ActiveUIDocument.PostRequestForElementTypePlacement(fs);
                  }
                  catch (Exception exc)
                  {
                    MessageBox.Show(exc.Message,
            ConfigAppDomain.GetComponentName(),
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
                  }
                }
              }
            }
          }
          else
          {
            if (this._uiApp != null && _uiApp != null && this._uiApp.ActiveUIDocument != null && this._uiApp.ActiveUIDocument.Document != null && _uiApp.ActiveUIDocument.Document.IsFamilyDocument)
            {
              MessageBox.Show(Ac.Mui.Localization.GetString("messageDragDropIsDisabledInFamilyDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
            // With no active document the user is told, and the form closes.
            MessageBox.Show(Ac.Mui.Localization.GetString("messageNoActiveDocument"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
            }
          }
        }
        catch { }
      }
      else if (selectedElementIds != null && selectedElementIds.Count > 0)
      {
        try
        {
          if (this._uiApp != null && _uiApp != null && this._uiApp.ActiveUIDocument != null && this._uiApp.ActiveUIDocument.Document != null)
          {
            // Loading happens only across documents; in the same document the types are already
            // present.
            if (!_document.Title.Equals(_uiApp.ActiveUIDocument.Document.Title))
            {
              ///**ELEMENTS: Load the elements by opening families and loading the types
              Progress.Show(true);
              // A marquee progress bar; its comment counts through the types, for example "Loading
              // 2/5, TypeName".
              Progress.ProgressMargue();
              int totalElementsForLoading = selectedElementIds.Count;
              int currentElement = 1;
              List<string> notLoadedFamilies = new List<string>();
              foreach (ElementId elemeId in this.selectedElementIds)
              {
                if (elemeId != null)
                {
                  Element element = CollectorUtils.GetElement(_document, elemeId);
                  if (element != null)
                  {
                    Document document = null;
                          FamilySymbol fs = (FamilySymbol)element;
                          Progress.SetComment(string.Format("Loading {0}/{1}, {2}",currentElement, totalElementsForLoading,fs.Name));
                          currentElement++;
                          #region OpenFamilyAndLoadSymbol
                          try
                          {
                            // Each family is opened from the browsed document, loaded into the
                            // active document and closed without saving. A failure records "Family
                            // : Type - message" and closes the family document if it was opened;
                            // then the next type is processed.
                            document = _document.EditFamily(fs.Family);
                          Family loadedFamily = document.LoadFamily(_uiApp.ActiveUIDocument.Document);
                            document.Close(false);
                        }
                          catch (Exception exc) 
                          {
                            notLoadedFamilies.Add(fs.Family.Name + " : " + fs.Name+" - "+exc.Message);
                            if (document != null)
                            {
                              document.Close(false);
                            }
                          }
                          #endregion OpenFamilyAndLoadSymbol
                  }
                  else
                  {
                    // An element that cannot be found still advances the counter, so the count
                    // keeps matching the total.
                    Progress.SetComment(string.Format("Loading {0}/{1}, {2}", currentElement, totalElementsForLoading, ""));
                    currentElement++;
                  }
                }
              }
              if (Progress.IsShown)
              {
                Progress.Hide();
              }
              if (notLoadedFamilies != null && notLoadedFamilies.Count>0)
              {
                // Failed families are listed under a localized heading, one per line.
                string notLoaded = Ac.Mui.Localization.GetString("messageNotLoadedTypes");
                foreach (string amyNotLoaded in notLoadedFamilies)
                {
                  notLoaded = notLoaded + amyNotLoaded + "\n";
                }
                MessageBox.Show(notLoaded, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
              }
            }
          }
        }
        catch 
        {
          // Any failure in the multi path hides the progress bar so it is not left on screen.
          if (Progress.IsShown)
          {
            Progress.Hide();
          }
        }
      }

    }

    public void SetReselectLeavesForWindowsCase(bool p)
    {
      // Pass-through to the browser control.
      catBrowser.SetReselectLeavesForWindowsCase(p);
    }

    public void AddNewDocumentToComboxDocuments(string title, int curHashCode)
    {
      // Adds a row only when none has the same title and hash code. The combo is rebound and the
      // previous selected index restored, with 0 when nothing was selected. The combo is enabled
      // once it has two entries and is never disabled here. CheckIfDataTableContainsEntry creates
      // the table when it is missing, but comboBoxDocuments must already exist.
      if (!CheckIfDataTableContainsEntry(title, curHashCode))
      {
        int selectedIndexInComboBoxDocuments = 0;
        if (comboBoxDocuments != null && comboBoxDocuments.Items != null && comboBoxDocuments.Items.Count>0 && comboBoxDocuments.SelectedIndex > -1)
        {
          selectedIndexInComboBoxDocuments = comboBoxDocuments.SelectedIndex;
        }
        DataRow dr = DTApplicationDocuments.NewRow();
        dr[MCategoryBrowserConstants.ColumnName_Title] = title;
        dr[MCategoryBrowserConstants.ColumnName_HashCode] = curHashCode;
        DTApplicationDocuments.Rows.Add(dr);
        comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
        comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
        comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
        comboBoxDocuments.SelectedIndex = selectedIndexInComboBoxDocuments;
        if (comboBoxDocuments.Items.Count > 1)
        {
          comboBoxDocuments.Enabled = true;
        }
      }
    }

    private bool CheckIfDataTableContainsEntry(string title, int curHashCode)
    {
      // A match needs both the title and the hash code. A row whose cells fail the comparison is
      // skipped.
      bool contains = false;

      if (DTApplicationDocuments!= null && DTApplicationDocuments.Rows!=null && DTApplicationDocuments.Rows.Count>0)
      {
        foreach (DataRow dr in DTApplicationDocuments.Rows)
        {
          try
          {
            if (dr[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == curHashCode)
            {
              contains = true;
              break;
            }
          }
          catch { }
        }
      }
      // Side effect: a missing table is created empty, so callers can add rows right after the
      // check.
      if (DTApplicationDocuments == null)
      {
        InitializeDTApplicationDocumentsTable();
      }
      return contains;
    }

    public void RemoveDocumentFromComboBoxDocuments(string title, int docHashCode)
    {
      // Removes the row matching title and hash code and rebinds the combo. If no row matches,
      // nothing changes. If the table becomes empty, the form closes.
      if (DTApplicationDocuments != null && DTApplicationDocuments.Rows != null && DTApplicationDocuments.Rows.Count > 0)
      {
        DataRow toRemove = null;
        bool currentSelection = false;
        int toRemoveFoundAt = -1;
        foreach (DataRow dr in DTApplicationDocuments.Rows)
        {
          toRemoveFoundAt++;
          try
          {
            if (dr[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == docHashCode)
            {
              toRemove = dr;
              break;

            }
          }
          catch { }
        }

        if (toRemoveFoundAt < 0)
        {
          toRemoveFoundAt = 0;
        }

        //** Handling of SelectedIndex and SelectedItem from the comobobox

        int curSelectedIndx = comboBoxDocuments.SelectedIndex;
        // Records whether the removed document is the one currently selected, before the row
        // disappears.
        object selItem = comboBoxDocuments.SelectedItem;
        if (selItem != null)
        {
          DataRowView dr = selItem as DataRowView;
          if (dr != null)
          {
            if (dr[MCategoryBrowserConstants.ColumnName_Title].Equals(title) && ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == docHashCode)
            {
              currentSelection = true;

            }
          }
        }

        //** Handling of SelectedIndex and SelectedItem from the comobobox
        if (toRemove != null)
        {
          DTApplicationDocuments.Rows.Remove(toRemove);
          if (DTApplicationDocuments.Rows.Count > 0)
          {
            comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
            comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
            comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;


            // If the removed document was selected, the selection moves to the active document's
            // row; if that lookup throws, it moves to index 0.
            if (currentSelection)
            {
              try
              {
                int index = -1;
                foreach (DataRow dr in DTApplicationDocuments.Rows)
                {
                  index++;
                  try
                  {
                    if (dr[MCategoryBrowserConstants.ColumnName_Title].Equals(_uiApp.ActiveUIDocument.Document.Title) && ((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == _uiApp.ActiveUIDocument.Document.GetHashCode())
                    {
                      break;
                    }
                  }
                  catch { }
                }
                comboBoxDocuments.SelectedIndex = index;
              }
              catch
              {
                comboBoxDocuments.SelectedIndex = 0;
              }
            }
            else
            {
              // Otherwise the same document stays selected at its new index. Example: with index 3
              // selected, removing row 5 keeps 3, while removing row 1 moves the selection to 2.
              if (toRemoveFoundAt > curSelectedIndx)
              {
                comboBoxDocuments.SelectedIndex = curSelectedIndx;
              }
              else
              {
                if (curSelectedIndx - 1 >= 0)
                {
                  comboBoxDocuments.SelectedIndex = curSelectedIndx - 1;
                }
                else
                {
                  comboBoxDocuments.SelectedIndex = 0;
                }
              }

            }
            // The combo is enabled only while it lists more than one document.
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
            Close();
          }
        }
      }
    }

    public void RenameDocumentInDTApplicationDocumentsTable(string newTitle, int hashcode)
    {
      // Rows are matched by hash code alone, so the document keeps its row when its title changes.
      // The combo is rebound and its index restored only when a title actually changed. Errors are
      // shown in a localized message.
      try
      {
        bool changed = false;

        foreach (DataRow dr in DTApplicationDocuments.Rows)
        {
          try
          {
            if (((int)dr[MCategoryBrowserConstants.ColumnName_HashCode]) == hashcode)
            {
              if (!dr[MCategoryBrowserConstants.ColumnName_Title].Equals(newTitle))
              {
                changed = true;
                dr[MCategoryBrowserConstants.ColumnName_Title] = newTitle;
              }
              break;
            }
          }
          catch { }
        }
        if (changed && comboBoxDocuments != null && comboBoxDocuments.Items != null && comboBoxDocuments.Items.Count > 0)
        {
          int selIndx = comboBoxDocuments.SelectedIndex;
          comboBoxDocuments.DataSource = DTApplicationDocuments.DefaultView;
          comboBoxDocuments.DisplayMember = MCategoryBrowserConstants.ColumnName_Title;
          comboBoxDocuments.ValueMember = MCategoryBrowserConstants.ColumnName_HashCode;
          try
          {
            comboBoxDocuments.SelectedIndex = selIndx;
          }
          catch { }
        }
      }
      catch (Exception exc)
      {
        MessageBox.Show(string.Format(Ac.Mui.Localization.GetString("messageRenamingError"), exc.Message), ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    internal void EnableMultiSelction()
    {
      // Turning on multi-select lets ItemSelectedEventHandler fill SelectedElementIds.
      catBrowser.ListViewImages.MultiSelect = true;
    }
  }
}
