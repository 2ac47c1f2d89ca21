/*
 * Lets a user browse the Revit family types of a document as a tree of category, family and type
 * nodes on the left, with preview images of the chosen node's types in a list view on the right.
 * Each Init overload stores the UI application and document. It then loads FamilySymbol data
 * either into the DataTable that fillTreeView groups by family name, or straight into tree nodes,
 * and can then expand and select the node of each selected instance's type. Selecting a tree node
 * runs familyTree_AfterSelect, which rebuilds ListViewImages from the TreeNodeTagInfo tags, and
 * selecting a list item records its id in selectedElementId. For windows and doors, the flags
 * changeImage and assemblys take previews and item text from a related type whose id GetAssemblyId
 * reads from a parameter, and a second list view can list those types. Init must run before any
 * node is selected, because every fill and list step reads _document.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls
{
  /// <summary>
  /// Holds one browser's document, tables, flags and child controls. The fill methods append nodes
  /// to familyTree, and the selection handlers read back the TreeNodeTagInfo tags those nodes
  /// carry.
  /// </summary>
  public class MCategoryBrowserControl1 : UserControl
  {
    public static SearchRequestManager _searchRequest;    
    private Autodesk.Revit.UI.UIApplication _uiApp;
    private Document _document;
    /// <summary>
    /// The entries are used as category ids: fillTreeView() collects element types with
    /// OfCategoryId on each entry, and fillTreeViewFiltered compares each entry with a family's
    /// FamilyCategory.Id.
    /// </summary>
    private HashSet<ElementId> familyHash;
    /// <summary>
    /// Set by ListViewImages_SelectedIndexChanged_1 to the Tag of the single selected list item,
    /// and reset to null whenever the selection is not exactly one item.
    /// </summary>
    private ElementId selectedElementId;
    /// <summary>
    /// Read only by fillTreeViewFiltered. When true, families of categories that do not allow bound
    /// parameters and are not in the analytical category set share one localized annotation-symbols
    /// root instead of getting a root per category.
    /// </summary>
    public bool GroupAnnotationSymbolsAsInRevit { get; set; }
    private List<int> _curtainWallIds;
    
    private System.Windows.Forms.Form _BIDForm;
    private EventHandler _handler;
    /// <summary>
    /// Category given to the category-based Init overloads. SetFilteredFamilies and
    /// removeFamilyFormDataTable rebuild the tree from it, so on a control that was only set up
    /// through the HashSet overloads it stays null.
    /// </summary>
    private ElementId _catId;
    /// <summary>
    /// One row per listed family type, with the columns InitDataTable defines. fillTreeView groups
    /// these rows by FamilyName to build the family and type nodes, and the include/exclude filters
    /// delete rows from it.
    /// </summary>
    private DataTable _dataTable;
    /// <summary>
    /// Rows for the types listed in assemblyListView. Its columns match _dataTable except for
    /// InstanceID.
    /// </summary>
    private DataTable _dataTableAssemblies;
    private bool onlyOneFamily = false;
    private bool onlySkylight = false;
    private bool showAllFamilySymbols = false;
    /// <summary>
    /// Together with oneElementName, limits addTypeImagesToListView(ElementId) to types whose Name
    /// equals oneElementName. With the initial values, only a type whose name equals the empty
    /// string passes.
    /// </summary>
    private bool onlyOne = true;
    private string oneElementName = "";
    /// <summary>
    /// When true, list items carry the tree tag's TypeId (or the type's own id) as Tag.
    /// FamilyInstanceTag turns it off, so items carry element.Id instead, and in
    /// addTypeImagesToListView(ElementId) items built on the onlyOne path then get no Tag at all.
    /// </summary>
    private bool fsTag = true;
        
    /// <summary>
    /// When true, window and door type nodes take their preview from the type whose id
    /// GetAssemblyId finds, if there is one. Otherwise, and for other categories, they use the
    /// type's own preview.
    /// </summary>
    private bool changeImage = true;
    /// <summary>
    /// Set only by the assembly Init overload. When true, list item text gains the type's width x
    /// height and, when a related type is found, that type's family name and size on a second line.
    /// </summary>
    private bool assemblys = false;
    internal SplitContainer splitContainer1;
        
    private TableLayoutPanel tableLayoutPanel2;
    private TableLayoutPanel tableLayoutPanel3;
    internal ListView ListViewImages;
    public System.Windows.Forms.TreeView familyTree;
        
        
    private ImageList ImageListImagesLarge;
    private ListView assemblyListView;
    private ImageList imageListAssemblies;
    /// <summary>
    /// Decides whether the Init overloads that take a category id set and a document also preselect
    /// tree nodes from the current Revit selection. SetReselectLeavesForWindowsCase changes it, and
    /// it has to be set before Init to take effect.
    /// </summary>
    private bool _reselectLeavesForWindowsCase = true;
    /// <summary>
    /// Shared between the callers and the recursive SetExpandedNode. It is reset before each walk
    /// so that only the first matching node becomes the selected one. When it is still false after
    /// the walk, the caller falls back to SelectFirstNode.
    /// </summary>
    private bool _nodeSelected = false;

    /// <summary>
    /// Raised from ListViewImages_ItemDrag with the list view as sender and the original
    /// ItemDragEventArgs, so a host can start its own drag-and-drop of the dragged type.
    /// </summary>
    public event EventHandler DragDropEvent;

    /// <summary>
    /// InitializeComponent gives tableLayoutPanel3 a 100 percent first row and a 0-pixel second
    /// row, which hides assemblyListView. This swaps the styles so ListViewImages gets a fixed 210
    /// pixels and the assembly list fills the rest.
    /// </summary>
    public void AssemblyWindowVisible()
    {
      assemblyListView.Dock = DockStyle.Fill;

      RowStyle rowStyle1 = new RowStyle(SizeType.Absolute, 210f);
      RowStyle rowStyle2 = new RowStyle(SizeType.Percent, 100f);

      RowStyle r = tableLayoutPanel3.RowStyles[0];
      RowStyle r2 = tableLayoutPanel3.RowStyles[1];
      tableLayoutPanel3.RowStyles[0] = rowStyle1;
      tableLayoutPanel3.RowStyles[1] = rowStyle2;
      Refresh();
    }

    /// <summary>
    /// Every DataRow is built through this property but added through _dataTable, so a setter call
    /// between those steps would mix tables. InitDataTable replaces the table on each Init.
    /// </summary>
    public DataTable DataTable
    {
      get
      {
        return _dataTable;
      }
      set
      {
        _dataTable = value;
      }
    }

    /// <summary>
    /// The setter clears the list and then sets SelectedNode to null and back to the same node.
    /// Assigning the node already selected would not raise AfterSelect, but going through null
    /// does, so familyTree_AfterSelect refills the list.
    /// </summary>
    public bool ShowAllFamilySymbols
    {
      get
      {
        return showAllFamilySymbols;
      }
      set
      {
        showAllFamilySymbols = value;
        ListViewImages.Clear();
        TreeNode selectedNode = familyTree.SelectedNode;
        familyTree.SelectedNode = null;
        familyTree.SelectedNode = selectedNode;
        ListViewImages.Refresh();        
      }
    }

    /// <summary>
    /// The tree and lists stay empty until one of the Init overloads runs.
    /// </summary>
    public MCategoryBrowserControl1()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Order matters. InitDataTable must create empty tables before FillDataTable adds rows, and
    /// fillTreeView must follow FillDataTable because it groups the table's rows. Only after the
    /// tree exists can selected types be matched to nodes.
    /// </summary>
    public void Init(Autodesk.Revit.UI.UIApplication uiApp, ElementId categoryId, List<Element> initialSelectedElements = null)
    {
      InitDataTable();

      HashSet<int> intialElementsTypeId = null;

      // When no elements are passed, the current Revit selection is read and only its
      // FamilyInstance elements are kept. Any exception while reading it is swallowed, and
      // initialSelectedElements stays as passed.
      try
      {
        var selGlobIds = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
        if (initialSelectedElements == null && uiApp != null && uiApp != null && uiApp.ActiveUIDocument != null && !CollectionUtils.IsNullOrEmptyIList(selGlobIds))
        {
          initialSelectedElements = new List<Element>();
          foreach (var ent in selGlobIds)
          {
            if (ent != null && ent is FamilyInstance)
            {
              initialSelectedElements.Add(ent);
            }
          }          
        }
      }
      catch
      {

      }

      // Reduces the instances to distinct type ids as ints. Three selected instances of one type
      // give a single id, and an instance whose Symbol read throws is skipped.
      if (initialSelectedElements != null && initialSelectedElements.Count > 0)
      {
        intialElementsTypeId = new HashSet<int>();
        foreach (var item in initialSelectedElements)
        {
          if (item is FamilyInstance)
          {
            try
            {
              var symbol = (item as FamilyInstance).Symbol;
              if (symbol != null && symbol.Id != null && !intialElementsTypeId.Contains(symbol.Id.IntegerValue))
              {
                intialElementsTypeId.Add(symbol.Id.IntegerValue);
              }
            }
            catch
            {

            }
          }
        }
      }

      // _document is taken from the active UI document here, so FillDataTable and fillTreeView,
      // which query _document, must come after it.
      _catId = categoryId;
      _uiApp = uiApp;
      _document = uiApp.ActiveUIDocument.Document;      
      FillDataTable(categoryId);
      fillTreeView(categoryId);

      _nodeSelected = false;
      // With no usable selection the first root is selected, which expands it and fills the list
      // with every type of the category through familyTree_AfterSelect.
      if (initialSelectedElements == null || initialSelectedElements.Count == 0 || intialElementsTypeId == null || intialElementsTypeId.Count == 0)
      {
        SelectFirstNode();
      }
      else
      {
        // Every root is walked depth-first. The first node whose type matches becomes selected and
        // expanded with its ancestors, and later matches are only expanded. If nothing matched,
        // the first root is selected instead.
        if (familyTree.Nodes.Count > 0)
        {
          foreach (TreeNode node in familyTree.Nodes)
          {
            SetExpandedNode(node, intialElementsTypeId);
          }
          if (!_nodeSelected)
          {
            SelectFirstNode();
          }
        }        
      }
    }

    /// <summary>
    /// Selecting the first root raises AfterSelect, so the list shows all types under it. An empty
    /// tree is left unchanged.
    /// </summary>
    private void SelectFirstNode()
    {
      if (familyTree.Nodes.Count > 0)
      {
        familyTree.SelectedNode = familyTree.Nodes[0];
        familyTree.SelectedNode.Expand();
      }      
    }

    /// <summary>
    /// Recursive depth-first walk over node and all its descendants. A node whose tag's TypeId is
    /// in the set is expanded, becomes the selected node if none was chosen yet in this walk, and
    /// has every ancestor expanded up to the root. Children are still visited after a match, so
    /// each matching type is expanded. A failing tag read is swallowed for that node only.
    /// </summary>
    private void SetExpandedNode(TreeNode node, HashSet<int> intialElementsTypeId)
    {
      if (node != null)
      {
        if (node.Tag != null)
        {
          try
          {
            var tag = node.Tag as TreeNodeTagInfo;
            if (tag != null && tag.TypeId != null && intialElementsTypeId.Contains(tag.TypeId.IntegerValue))
            {
              node.Expand();
              if (!_nodeSelected)
              {
                familyTree.SelectedNode = node;
                _nodeSelected = true;
              }              
              // Climbs parent by parent, expanding each, until a node has no parent, so a type
              // node two levels deep opens both its family and its category root.
              if (node.Parent != null) 
              {       
                bool pe = true;
                var par = node.Parent;
                while (pe)
                {
                  par.Expand();
                  par = par.Parent;
                  if (par == null)
                  {
                    pe = false;
                  }
                }
              }
            }
          }
          catch
          {

          }          
        }

        foreach (TreeNode child in node.Nodes)
        { 
          SetExpandedNode(child, intialElementsTypeId);        
        }
      }
    }

    /// <summary>
    /// Assembly mode: changeImage and assemblys are set before the tree is built, so window and
    /// door nodes use the related type's preview and list items show sizes.
    /// FillDataTableAssembliesForReplace fills assemblyListView with the candidate types.
    /// FillDataTableAssemblies adds one row per selected instance id, and fillTreeView shows only
    /// those types. No Revit selection is matched here.
    /// </summary>
    public void Init(Autodesk.Revit.UI.UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, bool showAssembies)
    {
      changeImage = true;
      assemblys = true;
      InitDataTable();
      _catId = categoryId;
      _uiApp = uiApp;      
      _document = uiApp.ActiveUIDocument.Document;      
      FillDataTableAssembliesForReplace(categoryId);
      FillDataTableAssemblies(categoryId, selectedElementsIds);
      fillTreeView(categoryId);
    }

    /// <summary>
    /// Builds the tree directly from the given category ids, optionally keeping only families of
    /// the given placement types, and fills _dataTable alongside. _catId is not set, so later
    /// rebuilds through SetFilteredFamilies go to fillTreeViewFiltered.
    /// </summary>
    public void Init(Autodesk.Revit.UI.UIApplication uiApp, HashSet<ElementId> familiesHash, List<FamilyPlacementType> placementTypes = null)
    {
      InitDataTable();
      familyHash = familiesHash;
      _uiApp = uiApp;      
      _document = uiApp.ActiveUIDocument.Document;
      FillDataTable(familiesHash, placementTypes);

      if (_reselectLeavesForWindowsCase)
      {
        ReselectLeavesForWindowsCase();
      }
    }

    /// <summary>
    /// Same as the placement-type overload but without a placement filter, and with the types read
    /// from the given document instead of the active one. Every later lookup then runs against that
    /// document.
    /// </summary>
    public void Init(Autodesk.Revit.UI.UIApplication uiApp, HashSet<ElementId> familiesHash, Document document)
    {
      InitDataTable();
      familyHash = familiesHash;
      _uiApp = uiApp;
      _document = document;
      FillDataTable(familiesHash);

      if (_reselectLeavesForWindowsCase)
      {
        ReselectLeavesForWindowsCase();
      }
    }

    /// <summary>
    /// Does not set _document, so an earlier Init must already have set it. The tree is rebuilt
    /// from the given family and type ids, and the Revit selection is matched regardless of
    /// _reselectLeavesForWindowsCase.
    /// </summary>
    public void Init(Autodesk.Revit.UI.UIApplication uiApp, HashSet<ElementId> familiesHash, bool filteredFamilies)
    {
      _uiApp = uiApp;
      familyHash = familiesHash;
      SetFilteredFamilies(familiesHash);
      ReselectLeavesForWindowsCase();
    }

    /// <summary>
    /// Rebuilds _dataTable from the given ids. With a category from a category-based Init, the tree
    /// is regrouped by family name. Otherwise, when familyHash is set, the tree is cleared and
    /// rebuilt per category. When both are null, the table changes but the tree keeps its old
    /// nodes.
    /// </summary>
    public void SetFilteredFamilies(HashSet<ElementId> filteredFamilies)
    {
      InitDataTable();
      FillDataTableFromFamilyIdList(filteredFamilies);      
      if (_catId != null)
      {
        fillTreeView(_catId);
      }
      else
      {
        if (familyHash != null)
        {
          familyTree.Nodes.Clear();
          fillTreeViewFiltered(filteredFamilies);
        }        
      }      
    }

    /// <summary>
    /// A Family id adds a row for each of its types, and a FamilySymbol id adds one row. Ids of
    /// other elements, or ids that resolve to null, are skipped. Duplicates are not checked, so a
    /// set holding both a family and one of its types gives that type two rows.
    /// </summary>
    private void FillDataTableFromFamilyIdList(HashSet<ElementId> filteredFamilies)
    {
      foreach (var elz in filteredFamilies)
      {
        var elzz = elz;
        var elzElement = CollectorUtils.GetElement(_document, elz);
        if (elzElement is Family)
        {
          var fam = elzElement as Family;
          var symbols = ElementInfoUtils.Symbols(fam);
          foreach (FamilySymbol fs in symbols)
          {
            DataRow dataRow = DataTable.NewRow();
            dataRow["CategoryID"] = fs.Category.Id;
            dataRow["CategoryName"] = fs.Category.Name;
            dataRow["FamilyID"] = fs.Family.Id;
            dataRow["FamilyName"] = fs.Family.Name;
            dataRow["TypeID"] = fs.Id;
            dataRow["TypeName"] = fs.Name;
            _dataTable.Rows.Add(dataRow);
          }
        }
        else if (elzElement is FamilySymbol)
        {
          var fs = elzElement as FamilySymbol;
          DataRow dataRow = DataTable.NewRow();
          dataRow["CategoryID"] = fs.Category.Id;
          dataRow["CategoryName"] = fs.Category.Name;
          dataRow["FamilyID"] = fs.Family.Id;
          dataRow["FamilyName"] = fs.Family.Name;
          dataRow["TypeID"] = fs.Id;
          dataRow["TypeName"] = fs.Name;
          _dataTable.Rows.Add(dataRow);
        }
      }
    }

    public void changeTypeImagesWithAssemblies(bool value)
    {
      this.changeImage = value;
    }

    /// <summary>
    /// Rebuilds the whole tree as one root for catId with a node per family name in alphabetical
    /// order, each holding the types of its rows in table order. The root is named after the
    /// category of the first type met. With an empty table, the root is still added with no text
    /// and no children.
    /// </summary>
    private void fillTreeView(ElementId catId)
    {
      var source = from myRow in _dataTable.AsEnumerable()
                   group myRow by myRow.Field<string>("FamilyName") into g
                   orderby g.Key
                   select g;
      familyTree.Nodes.Clear();
      bool first = false;
      TreeNode root = new TreeNode();
      bool single = false;
      root.Tag = new TreeNodeTagInfo(catId, null, null);      
      foreach (var s in source)
      {
        TreeNode fnode = new TreeNode(s.Key.ToString());
        FamilySymbol fs = null;
        foreach (DataRow elementRow in s)
        {
          TreeNode childNode = new TreeNode(elementRow["TypeName"].ToString());
          // The row indexer resolves "TypeId" to the TypeID column, because DataTable column-name
          // lookup falls back to a case-insensitive match when no exact match exists.
          ElementId elementTypeId = (ElementId)elementRow["TypeId"];
          var elementType = CollectorUtils.GetElement(_document, elementTypeId);
          if (!first)
          {
            root.Text = elementType.Category.Name;
            first = true;
          }
          // The cast holds because every fill method adds rows only for FamilySymbol elements.
          fs = (FamilySymbol)elementType;          
          TreeNodeTagInfo tag = null;
          // For windows and doors the type's related-type id is tried first. If the type has none,
          // the row's instance is tried, which can only succeed for rows from
          // FillDataTableAssemblies, the only method that sets InstanceID.
          if (changeImage)
          {
            ElementId assId = null;
            if (catId.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
              assId = GetAssemblyId(elementType);
            }
            else if(catId.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
              assId = GetAssemblyId(elementType);               
            }

            if (assId == null)
            {
              // For rows without an instance, the InstanceID cell is DBNull, and casting it to
              // ElementId throws InvalidCastException. The catch turns that into "no related
              // type", so such rows keep their own preview.
              try
              {
                ElementId instanceId = (ElementId)elementRow["InstanceId"];
                if (instanceId != null)
                {
                  var winInstance = CollectorUtils.GetElement(_document, instanceId);
                  assId = GetAssemblyId(winInstance);
                }
              }
              catch (Exception)
              {
              }
            }

            if (assId != null)
            {
              var assembly = CollectorUtils.GetElement(_document, assId);
              var assSym = assembly as FamilySymbol;
              tag = new TreeNodeTagInfo(catId, (ElementId)elementRow["TypeId"], assSym.GetPreviewImage(new Size(128, 128)));
            }
            else
            {
              tag = new TreeNodeTagInfo(catId, (ElementId)elementRow["TypeId"], fs.GetPreviewImage(new Size(128, 128)));
            }
          }
          else
          {
            tag = new TreeNodeTagInfo(catId, (ElementId)elementRow["TypeId"], fs.GetPreviewImage(new Size(128, 128)));
          }
          
          childNode.Tag = tag;
          fnode.Nodes.Add(childNode);          
        }
        // fs is the last type of the group, and all types in a group share the family name, so its
        // Family.Id stands for the family node.
        fnode.Tag = new TreeNodeTagInfo(catId, fs.Family.Id, null);
        root.Nodes.Add(fnode);
      }
      familyTree.Nodes.Add(root);
      // Setting SelectedNode to null and then to the root forces AfterSelect even when the root
      // was already selected, so the list always reflects the rebuilt tree.
      if (familyTree.Nodes.Count != 0)
      {
        familyTree.SelectedNode = (TreeNode) null;
        familyTree.SelectedNode = familyTree.Nodes[0];
        ListViewImages.Refresh();
      }
      else
        ListViewImages.Clear();
    }

    
    /// <summary>
    /// Reads the related-type id parameter from both the instance and its type; for a FamilySymbol
    /// argument both reads query the type itself. A single set value is returned as is. Two set
    /// values are returned only when they compare equal with ==. Two differing values, or none,
    /// give null. For example, instance 10 and type 10 return 10, instance 10 and type 12 return
    /// null, and instance empty with type 12 returns 12.
    /// </summary>
    public ElementId GetAssemblyId(Element window)
    {
      ElementId assemblyId = null;
      ElementId assemblyIdInst = null;
      if (window is FamilyInstance)
      {
        var winInst = window as FamilyInstance;
        assemblyIdInst = (ElementId) ElementUtils.ParameterUtilsAc.GetParameterValue(winInst, WindowsAssemblyName.AssemblyParameterName);
        assemblyId = (ElementId) ElementUtils.ParameterUtilsAc.GetParameterValue(winInst.Symbol, WindowsAssemblyName.AssemblyParameterName);
      }
      else if (window is FamilySymbol)
      {
        assemblyIdInst = (ElementId)ElementUtils.ParameterUtilsAc.GetParameterValue(window, WindowsAssemblyName.AssemblyParameterName);
        assemblyId = (ElementId)ElementUtils.ParameterUtilsAc.GetParameterValue((Element)(window as FamilySymbol), WindowsAssemblyName.AssemblyParameterName);
      }

      if (assemblyId != null && assemblyIdInst == null)
      {
        return assemblyId;
      }
      else if (assemblyId == null && assemblyIdInst != null)
      {
        return assemblyIdInst;
      }
      else if (assemblyId != null && assemblyIdInst != null)
      {
        if (assemblyId == assemblyIdInst)
        {
          return assemblyIdInst;
        }
      }

      return null;
    
    }

    /// <summary>
    /// Builds one root per category from a mix of Family and FamilySymbol ids. The outer loop runs
    /// over the category ids in familyHash and the inner loop over the given ids. Each Family in
    /// the current category adds a family node with all its types under a root created on first
    /// need. The first FamilySymbol id met instead builds roots for every category from
    /// sourceNonAnnotation and ends both loops. Finally the tree is sorted and its first root
    /// selected. Any exception is swallowed, leaving whatever nodes were added so far.
    /// </summary>
    private void fillTreeViewFiltered(HashSet<ElementId> filteredFamilies)
    {
      try
      {
        var source = (from e in filteredFamilies
                      let element = ElementUtils.CollectorUtils.GetElement(_document, e)
                      where element as FamilySymbol != null
                      let fs = element as FamilySymbol
                      group fs by fs.Category.Name into g
                      orderby g.Key
                      select g);

        // Groups every given type by category name in alphabetical order, with a subgroup per
        // family name inside each. It is listed into memory once here and read only on the
        // FamilySymbol path.
        var sourceNonAnnotation = (from e in filteredFamilies
                                   let element = ElementUtils.CollectorUtils.GetElement(_document, e)
                                   where element as FamilySymbol != null
                                   let fs = element as FamilySymbol
                                   group fs by fs.Category.Name into g
                                   orderby g.Key
                                   select new { Key = g.Key, SubGroups = from g2 in g group g2 by g2.Family.Name })           
            .ToList();
        bool skip = false;
        foreach (var f in familyHash)
        {
          TreeNode root = null;
          bool mayAdd = true;
          foreach (ElementId id in filteredFamilies)
          {
            var element = ElementUtils.CollectorUtils.GetElement(_document, id);
            if (element is Family)
            {
              var fam = element as Family;
              if (fam.FamilyCategory.Id == f)
              {
                if (root == null)
                {
                  bool grAn = true;
                  if (GroupAnnotationSymbolsAsInRevit)
                  {
                    // A category that does not allow bound parameters and is not in the analytical
                    // set goes under the shared annotation-symbols root. If that root is already
                    // in the tree it is reused, and mayAdd stays false so it is not added twice.
                    // grAn false keeps its existing tag.
                    if (!fam.FamilyCategory.AllowsBoundParameters && !ElementUtils.CategoryUtils.analyticalCategoryIds.Contains(fam.FamilyCategory.Id.IntegerValue))
                    {
                      foreach (TreeNode n in familyTree.Nodes)
                      {
                        if (n.Text == Ac.Mui.Localization.GetString("globalCaptionAnnotationSymbols"))
                        {
                          root = n;
                          grAn = false;
                          mayAdd = false;
                          break;
                        }
                      }
                      if (root == null)
                      {
                        root = new TreeNode(Ac.Mui.Localization.GetString("globalCaptionAnnotationSymbols"));
                      }
                    }
                    else
                    {
                      root = new TreeNode(fam.FamilyCategory.Name);
                    }
                  }
                  else
                  {
                    root = new TreeNode(fam.FamilyCategory.Name);
                  }
                  if (grAn)
                  {
                    root.Tag = new TreeNodeTagInfo(f, null, null);
                  }                  
                }
                // Each matching family gets a node with one child per type. Windows and doors take
                // the related type's preview when GetAssemblyId finds one.
                TreeNode fnode = new TreeNode(fam.Name);
                foreach (FamilySymbol fs in ElementUtils.ElementInfoUtils.Symbols(fam))
                {
                  TreeNode childNode = new TreeNode(fs.Name);
                  TreeNodeTagInfo tag;
                  if (changeImage)
                  {
                    ElementId assId = null;
                    if (f.IntegerValue == (int)BuiltInCategory.OST_Windows)
                    {
                      assId = GetAssemblyId(fs);
                    }
                    else if (f.IntegerValue == (int)BuiltInCategory.OST_Doors)
                    {
                      assId = GetAssemblyId(fs);
                    }                    

                    if (assId != null)
                    {
                      var assembly = CollectorUtils.GetElement(_document, assId);
                      var assSym = assembly as FamilySymbol;
                      tag = new TreeNodeTagInfo(f, fs.Id, assSym.GetPreviewImage(new Size(128, 128)));
                    }
                    else
                    {
                      tag = new TreeNodeTagInfo(f, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                    }
                  }
                  else
                  {
                    tag = new TreeNodeTagInfo(f, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                  }
                  childNode.Tag = tag;
                  fnode.Nodes.Add(childNode);                  
                }
                fnode.Tag = new TreeNodeTagInfo(f, fam.Id, null);
                root.Nodes.Add(fnode);                
              }
            }
            else if (element is FamilySymbol)
            {
              // Each category group gets a fresh root. Its family subgroups become family nodes,
              // and a root is added to the tree only when at least one family node holds a type.
              foreach (var grp in sourceNonAnnotation)
              {
                root = null;
                foreach (var g in grp.SubGroups)
                {
                  TreeNode ffNode = null;
                  FamilySymbol fs = null;

                  foreach (var fSym in g)
                  {
                    if (root == null)
                    {
                      root = new TreeNode(fSym.Category.Name);
                      root.Tag = new TreeNodeTagInfo(fSym.Category.Id, null, null);
                    }

                    if (ffNode == null)
                    {
                      ffNode = new TreeNode(g.Key.ToString());
                    }

                    TreeNode childNode = new TreeNode(fSym.Name);
                    TreeNodeTagInfo tag;
                    fs = fSym;
                    if (changeImage)
                    {
                      ElementId assId = null;
                      if (fs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                      {
                        assId = GetAssemblyId(fSym);
                      }
                      else if (fs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                      {
                        assId = GetAssemblyId(fSym);
                      }

                      if (assId != null)
                      {
                        var assembly = CollectorUtils.GetElement(_document, assId);
                        var assSym = assembly as FamilySymbol;
                        tag = new TreeNodeTagInfo(f, fSym.Id, assSym.GetPreviewImage(new Size(128, 128)));
                      }
                      else
                      {
                        tag = new TreeNodeTagInfo(fSym.Category.Id, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
                      }
                    }
                    else
                    {
                      tag = new TreeNodeTagInfo(fSym.Category.Id, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
                    }
                    childNode.Tag = tag;
                    ffNode.Nodes.Add(childNode);
                    // The family node's tag is rewritten for every type of the subgroup, so it
                    // ends up with the family of the last type, which for a subgroup grouped by
                    // family name is that family.
                    ffNode.Tag = new TreeNodeTagInfo(fSym.Category.Id, fs.Family.Id, null);
                  }

                  if (ffNode != null && ffNode.Nodes.Count > 0)
                  {
                    root.Nodes.Add(ffNode);
                  }
                }

                if (root != null && root.Nodes.Count > 0)
                {
                  familyTree.Nodes.Add(root);
                }
              }
              // skip makes the outer loop stop too, because the FamilySymbol path has already
              // built the tree for every category at once.
              skip = true;
              break;
            }
          }
          if (skip)
          {
            break;
          }
          else
          {
            if (mayAdd && root != null)
            {
              familyTree.Nodes.Add(root);
            }
          }          
        }

        // Sorting sets familyTree's sorter to the default alphabetical order, so roots and nodes
        // added later are placed in order too. Re-selecting through null forces AfterSelect to
        // refill the list.
        if (familyTree.Nodes.Count != 0)
        {
          familyTree.Sort();
          familyTree.SelectedNode = (TreeNode)null;
          familyTree.SelectedNode = familyTree.Nodes[0];
          ListViewImages.Refresh();
        }
        else
          ListViewImages.Clear();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Appends one root per category id in familyHash without clearing the tree first. Categories
    /// with no element types are skipped, and the root takes the category name of the first element
    /// type collected. Families are ordered by name, and window and door types may show the related
    /// type's preview.
    /// </summary>
    private void fillTreeView()
    {
      foreach (ElementId familyId in familyHash)
      {
        FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
        IList<Autodesk.Revit.DB.Element> categoryList = categoryCollector.OfCategoryId(familyId).WhereElementIsElementType().ToElements();
        if (categoryList.Count == 0)
          continue;
        var source = from e in categoryList
                     let fs = e as FamilySymbol
                     where fs != null
                     group fs by fs.Family.Name into g
                     orderby g.Key
                     select g;
        TreeNode root = new TreeNode(categoryList[0].Category.Name);
        root.Tag = new TreeNodeTagInfo(familyId, null, null);
        foreach (var s in source)
        {
          TreeNode fnode = new TreeNode(s.Key.ToString());
          FamilySymbol fs = null;
          foreach (FamilySymbol fSym in s)
          {            
            TreeNode childNode = new TreeNode(fSym.Name);
            fs = fSym;
            TreeNodeTagInfo tag;
            if (changeImage)
            {
              ElementId assId = null;
              if (familyId.IntegerValue == (int)BuiltInCategory.OST_Windows)
              {
                assId = GetAssemblyId(fSym);
              }
              else if (familyId.IntegerValue == (int)BuiltInCategory.OST_Doors)
              {
                assId = GetAssemblyId(fSym);
              }

              if (assId != null)
              {
                var assembly = CollectorUtils.GetElement(_document, assId);
                var assSym = assembly as FamilySymbol;
                tag = new TreeNodeTagInfo(familyId, fSym.Id, assSym.GetPreviewImage(new Size(128, 128)));
              }
              else
              {
                tag = new TreeNodeTagInfo(familyId, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
              }
            }
            else
            {
              tag = new TreeNodeTagInfo(familyId, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
            }            
            
            childNode.Tag = tag;
            fnode.Nodes.Add(childNode);
          }
          fnode.Tag = new TreeNodeTagInfo(familyId, fs.Family.Id, null);
          root.Nodes.Add(fnode);
        }
        familyTree.Nodes.Add(root);
      }
    }


    /// <summary>
    /// Adds one row per FamilySymbol among the category's element types. Other element types are
    /// skipped, and InstanceID is left as DBNull.
    /// </summary>
    private void FillDataTable(ElementId categoryId)
    {
      FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
      IList<Autodesk.Revit.DB.Element> categoryList = categoryCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
      foreach (var elz in categoryList)
      {        
        if (elz is FamilySymbol)
        {
          var fs = (FamilySymbol)elz;
          DataRow dataRow = DataTable.NewRow();
          dataRow["CategoryID"] = fs.Category.Id;
          dataRow["CategoryName"] = fs.Category.Name;
          dataRow["FamilyID"] = fs.Family.Id;
          dataRow["FamilyName"] = fs.Family.Name;
          dataRow["TypeID"] = fs.Id;
          dataRow["TypeName"] = fs.Name;
          _dataTable.Rows.Add(dataRow);
        }                
      }
    }

    /// <summary>
    /// For each instance, the type with the same Name in its family is looked up, and the first
    /// match gives a row whose InstanceID is the instance. Two instances of type A therefore give
    /// two rows with the same TypeID, which fillTreeView shows as two child nodes under the same
    /// family.
    /// </summary>
    private void FillDataTableAssemblies(ElementId categoryId, List<int> selectedElementsIds)
    {
      Dictionary<string, FamilyInstance> categoryListInst = new Dictionary<string, FamilyInstance>();
      var families = new List<Family>();
      var Names = new List<string>();
      var instances = new List<FamilyInstance>();
      // Every id must name a FamilyInstance, or the cast throws. Each selected instance gives its
      // own row, so several instances may belong to the same family.
      foreach (var i in selectedElementsIds)
      {
        var el = CollectorUtils.GetElement(_document, i);
        var instance = (FamilyInstance) el;
        instances.Add(instance);
        Names.Add(instance.Symbol.Name);
        families.Add(instance.Symbol.Family);
      }

      foreach (var instance in instances)
      {
        // The type is matched by name within the family rather than by id.
        var kvp = new KeyValuePair<Family, string>(instance.Symbol.Family, instance.Symbol.Name);

        var symbols = ElementInfoUtils.Symbols(kvp.Key);
        foreach (FamilySymbol fs in symbols)
        {
          if (fs.Name == kvp.Value)
          {
            DataRow dataRow = DataTable.NewRow();
            dataRow["CategoryID"] = fs.Category.Id;
            dataRow["CategoryName"] = fs.Category.Name;
            dataRow["FamilyID"] = kvp.Key.Id;
            dataRow["FamilyName"] = kvp.Key.Name;
            dataRow["TypeID"] = fs.Id;
            dataRow["TypeName"] = fs.Name;
            dataRow["InstanceID"] = instance.Id;
            _dataTable.Rows.Add(dataRow);
            break;
          }
        }        
      }
    }

    /// <summary>
    /// Fills _dataTableAssemblies and assemblyListView with every type of each family whose name
    /// contains the name constant. For windows and doors the constant is the same one. For any
    /// other category the prefix stays empty, and an empty string is contained in every name, so
    /// every family collected qualifies. The collector always queries the windows category,
    /// whatever categoryId is.
    /// </summary>
    private void FillDataTableAssembliesForReplace(ElementId categoryId)
    {
      string assemblyNamePrefix = "";
      string assemblyNameFirstLetters = "";

      if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Windows)
      {
        assemblyNamePrefix = WindowsAssemblyName.AssemblyNameConst;
        assemblyNameFirstLetters = WindowsAssemblyName.AssemblyNameConst;
      }
      else if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Doors)
      {
        assemblyNamePrefix = WindowsAssemblyName.AssemblyNameConst;
        assemblyNameFirstLetters = WindowsAssemblyName.AssemblyNameConst;
      }

      // The collector has no element-type filter, so both placed instances and types come back.
      // Each leads to its family, and the dictionary keeps each family once by id.
      FilteredElementCollector tWindowFr = new FilteredElementCollector(_document);
      IList<Autodesk.Revit.DB.Element> values = (tWindowFr.OfCategory(BuiltInCategory.OST_Windows)).ToElements();
      Dictionary<ElementId, Family> categoryList = new Dictionary<ElementId, Family>();

      foreach(var val in values)
      {
        if (val is FamilyInstance)
        {
          var inst = (FamilyInstance) val;
          if (this.isPrefixInStartOfFamilyName(inst.Symbol.Family.Name, assemblyNameFirstLetters))
          {
            if (!categoryList.Keys.Contains(inst.Symbol.Family.Id))
            {
              categoryList.Add(inst.Symbol.Family.Id, inst.Symbol.Family);
            }
          }
        }
        else if (val is FamilySymbol)
        {
          var sym = (FamilySymbol) val;
          if (this.isPrefixInStartOfFamilyName(sym.Family.Name, assemblyNameFirstLetters))
          {
            if (!categoryList.Keys.Contains(sym.Family.Id))
            {
              categoryList.Add(sym.Family.Id, sym.Family);
            }
          }
        }
      }      

      foreach (var kvp in categoryList)
      {
        var symbols = ElementInfoUtils.Symbols(kvp.Value);
        foreach (FamilySymbol fs in symbols)
        {
          // Each type gets a row, a preview stored in imageListAssemblies under its integer id as
          // a string key, and a list item with that image key and the type id as Tag. A missing
          // preview becomes a blank 128 by 128 bitmap, so every item has an image.
          DataRow dataRow = _dataTableAssemblies.NewRow();
          dataRow["CategoryID"] = fs.Category.Id;
          dataRow["CategoryName"] = fs.Category.Name;
          dataRow["FamilyID"] = kvp.Key;
          dataRow["FamilyName"] = kvp.Value.Name;
          dataRow["TypeID"] = fs.Id;
          dataRow["TypeName"] = fs.Name;
          _dataTableAssemblies.Rows.Add(dataRow);

          ListViewItem item = new ListViewItem();
          Bitmap preview = fs.GetPreviewImage(new Size(128, 128));
          if (preview == null)
          {
            preview = new Bitmap(128, 128);
          }
          imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), preview);
          var gg = CollectorUtils.GetElement(_document, fs.Id);
          var ff = gg as FamilySymbol;
          item.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(ff, BuiltInParameter.ALL_MODEL_TYPE_NAME);
          item.ImageKey = fs.Id.IntegerValue.ToString();
          item.Tag = fs.Id;          
          assemblyListView.Items.Add(item);
        }
      }
      assemblyListView.Refresh();
    }


    /// <summary>
    /// Replaces the assembly list with the given ids. The table, image list and list view are
    /// emptied first, so repeated calls do not pile up items. A Family id lists all its types, a
    /// FamilySymbol id lists itself, and other ids are ignored.
    /// </summary>
    public void FillDataTableAssembliesForReplaceFiltered(HashSet<ElementId> filteredFamilies)
    {
      List<Document> docs = DocumentUtils.GetAllDocuments(this._document);
      FilteredElementCollector filteredElementCollector = new FilteredElementCollector(_document);
      IList<Element> elements = filteredElementCollector.OfCategory(
        BuiltInCategory.OST_Windows).ToElements();

      _dataTableAssemblies.Clear();
      imageListAssemblies.Images.Clear();
      assemblyListView.Clear();

      foreach (var k in filteredFamilies)
      {
        var elz = CollectorUtils.GetElement(_document, k);
        if (elz is Family)
        {
          var fam = elz as Family;          
          
          foreach (FamilySymbol fs in ElementInfoUtils.Symbols(fam))
          {
            DataRow dataRow = _dataTableAssemblies.NewRow();
            dataRow["CategoryID"] = fs.Category.Id;
            dataRow["CategoryName"] = fs.Category.Name;
            dataRow["FamilyID"] = fam.Id;
            dataRow["FamilyName"] = fam.Name;
            dataRow["TypeID"] = fs.Id;
            dataRow["TypeName"] = fs.Name;
            _dataTableAssemblies.Rows.Add(dataRow);

            ListViewItem item = new ListViewItem();
            Bitmap preview = fs.GetPreviewImage(new Size(128, 128));
            if (preview == null)
            {
              preview = new Bitmap(128, 128);
            }
            imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), preview);
            item.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);
            item.ImageKey = fs.Id.IntegerValue.ToString();
            item.Tag = fs.Id;
            assemblyListView.Items.Add(item);
          }
        }else if (elz is FamilySymbol)
        {
          var fs = elz as FamilySymbol;

          DataRow dataRow = _dataTableAssemblies.NewRow();
          dataRow["CategoryID"] = fs.Category.Id;
          dataRow["CategoryName"] = fs.Category.Name;
          dataRow["FamilyID"] = fs.Family.Id;
          dataRow["FamilyName"] = fs.Family.Name;
          dataRow["TypeID"] = fs.Id;
          dataRow["TypeName"] = fs.Name;
          _dataTableAssemblies.Rows.Add(dataRow);

          ListViewItem item = new ListViewItem();
          Bitmap preview = fs.GetPreviewImage(new Size(128, 128));
          if (preview == null)
          {
            preview = new Bitmap(128, 128);
          }
          imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), preview);
          item.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);
          item.ImageKey = fs.Id.IntegerValue.ToString();
          item.Tag = fs.Id;
          assemblyListView.Items.Add(item);          
        }
      }

      assemblyListView.Refresh();
    }

    /// <summary>
    /// Returns true when prefix occurs anywhere in name, not only at its start. An empty prefix
    /// matches every name, and a null name throws.
    /// </summary>
    public bool isPrefixInStartOfFamilyName(
      string name,
      string prefix)
    {
      return name.Contains(prefix);
    }
        
    /// <summary>
    /// Clears the tree, then adds one root per category id with its families sorted by name and
    /// their types. Each type also gets a row in _dataTable. Previews here are always the types'
    /// own, whatever changeImage says. Categories left with no types after the placement filter get
    /// no root, and any exception from the final sort is swallowed.
    /// </summary>
    private void FillDataTable(HashSet<ElementId> familiesHash, List<FamilyPlacementType> placementTypes = null)
    {
      familyTree.Nodes.Clear();

      foreach (ElementId familyId in familiesHash)
      {
        FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
        // With placement types given, only family types of those placement types are listed.
        IList<Autodesk.Revit.DB.Element> categoryList = categoryCollector.OfCategoryId(familyId).WhereElementIsElementType().ToElements()
          .Where(e => placementTypes == null || (e is FamilySymbol f && f.Family != null && placementTypes.Contains(f.Family.FamilyPlacementType))).ToList();
        if (categoryList.Count == 0)
          continue;
        var source = from e in categoryList
                     let fs = e as FamilySymbol
                     where fs != null
                     group fs by fs.Family.Name into g
                     orderby g.Key
                     select g;
        // The root takes its name from the first element type's category. With a placement filter,
        // the list holds only FamilySymbol elements.
        TreeNode root = new TreeNode(categoryList[0].Category.Name);
        root.Tag = new TreeNodeTagInfo(familyId, null, null);
        foreach (var s in source)
        {
          TreeNode fnode = new TreeNode(s.Key.ToString());
          FamilySymbol fs = null;
          foreach (FamilySymbol fSym in s)
          {
            TreeNode childNode = new TreeNode(fSym.Name);
            fs = fSym;
            TreeNodeTagInfo tag = new TreeNodeTagInfo(familyId, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
            childNode.Tag = tag;
            fnode.Nodes.Add(childNode);
          }
          fnode.Tag = new TreeNodeTagInfo(familyId, fs.Family.Id, null);
          root.Nodes.Add(fnode);
        }
        // The same filtered list then feeds _dataTable, so tree and table hold the same types.
        familyTree.Nodes.Add(root);

        foreach (Autodesk.Revit.DB.Element element in categoryList)
        {
          if (!(element is FamilySymbol))
          {
            continue;
          }

          var fs = (FamilySymbol)element;
          DataRow dataRow = DataTable.NewRow();
          dataRow["CategoryID"] = fs.Category.Id;
          dataRow["CategoryName"] = fs.Category.Name;
          dataRow["FamilyID"] = fs.Family.Id;
          dataRow["FamilyName"] = fs.Family.Name;
          dataRow["TypeID"] = fs.Id;
          dataRow["TypeName"] = fs.Name;
          _dataTable.Rows.Add(dataRow);          
        }
      }
      try
      {
        if (familyTree.Nodes != null && familyTree.Nodes.Count > 0)
        {
          familyTree.Sort();
        }
      }
      catch
      {

      }
    }

    /// <summary>
    /// After this call, list items carry element.Id instead of the tree tag's TypeId as their Tag.
    /// </summary>
    public void FamilyInstanceTag()
    {
      fsTag = false;
    }
        
    /// <summary>
    /// Creates both tables anew, which drops every earlier row. Each Init therefore starts from
    /// empty tables, though the tree, list views and image lists are cleared elsewhere. Only
    /// _dataTable has the InstanceID column that FillDataTableAssemblies writes.
    /// </summary>
    private void InitDataTable()
    {
      _dataTable = new DataTable("Elements");
      _dataTable.Columns.Add("CategoryID", typeof(ElementId));
      _dataTable.Columns.Add("CategoryName", typeof(string));
      _dataTable.Columns.Add("FamilyID", typeof(ElementId));
      _dataTable.Columns.Add("FamilyName", typeof(string));
      _dataTable.Columns.Add("TypeID", typeof(ElementId));
      _dataTable.Columns.Add("TypeName", typeof(string));
      _dataTable.Columns.Add("InstanceID", typeof(ElementId));

      _dataTableAssemblies = new DataTable("Elements");
      _dataTableAssemblies.Columns.Add("CategoryID", typeof(ElementId));
      _dataTableAssemblies.Columns.Add("CategoryName", typeof(string));
      _dataTableAssemblies.Columns.Add("FamilyID", typeof(ElementId));
      _dataTableAssemblies.Columns.Add("FamilyName", typeof(string));
      _dataTableAssemblies.Columns.Add("TypeID", typeof(ElementId));
      _dataTableAssemblies.Columns.Add("TypeName", typeof(string));
    }
    
    /// <summary>
    /// Groups the table's rows by family name and takes the family of each group's first row. The
    /// parameter is read from that family, and when it equals parameterValue, all of that family's
    /// rows are removed and the tree is rebuilt. parameterValue must be boxed as the exact type the
    /// storage type implies, double, int or string, or the unboxing cast throws. ElementId storage
    /// removes nothing. Double values are compared exactly.
    /// </summary>
    public void ExcludeCategoryFamilyHavingBuiltinParameter(
      ElementId catId,
      BuiltInParameter parameter,
      StorageType st,
      object parameterValue)
    {
      var source = from myRow in _dataTable.AsEnumerable()
                   group myRow by myRow.Field<string>("FamilyName") into g
                   orderby g.Key
                   select g;
      foreach (var g in source)
      {
        FamilySymbol fs = null;
        Family f = null;

        foreach (var elementRow in g)
        {
          ElementId elementTypeId = (ElementId)elementRow["TypeId"];
          var elementType = CollectorUtils.GetElement(_document, elementTypeId);
          fs = (FamilySymbol)elementType;
          f = fs.Family;
          break;
        }

        if (f == null)
        {
          continue;
        }

        switch (st)
        {
          // Example: with StorageType.Integer and parameterValue boxed as 1, every family whose
          // parameter reads 1 loses its rows, and each removal rebuilds the tree once.
          case StorageType.Double:
            double dParamValue = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(f, parameter);
            if (dParamValue == (double)parameterValue)
            {
              removeFamilyFormDataTable(f);
            }
            break;
          case StorageType.ElementId:
            break;
          case StorageType.Integer:
            int iParamValue = (int)ElementUtils.ParameterUtilsAc.GetParameterValue(f, parameter);
            if (iParamValue == (int) parameterValue)
            {
              removeFamilyFormDataTable(f);
            }
            break;
          case StorageType.String:
            string sParamValue = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(f, parameter);
            if (sParamValue == (string)parameterValue)
            {
              removeFamilyFormDataTable(f);
            }            
            break;
        }
      }
    }

    /// <summary>
    /// The inverse of the exclude filter: every family whose parameter does not equal
    /// parameterValue loses its rows, with the same boxing rule, and ElementId storage again
    /// removes nothing. Because each removal rebuilds the tree and resets its selection, the Revit
    /// selection is matched again at the end.
    /// </summary>
    public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(
      ElementId catId,
      BuiltInParameter parameter,
      StorageType st,
      object parameterValue)
    {
      var source = from myRow in _dataTable.AsEnumerable()
                   group myRow by myRow.Field<string>("FamilyName") into g
                   orderby g.Key
                   select g;
      foreach (var g in source)
      {
        FamilySymbol fs = null;
        Family f = null;

        foreach (var elementRow in g)
        {
          ElementId elementTypeId = (ElementId)elementRow["TypeId"];
          var elementType = CollectorUtils.GetElement(_document, elementTypeId);
          fs = (FamilySymbol)elementType;
          f = fs.Family;
          break;
        }

        if (f != null)
        {
          switch (st)
          {
            case StorageType.Double:
              double dParamValue = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(f, parameter);
              if (dParamValue != (double)parameterValue)
              {
                removeFamilyFormDataTable(f);
              }
              break;
            case StorageType.ElementId:
              break;
            case StorageType.Integer:
              int iParamValue = (int)ElementUtils.ParameterUtilsAc.GetParameterValue(f, parameter);
              if (iParamValue != (int)parameterValue)
              {
                removeFamilyFormDataTable(f);
              }
              break;
            case StorageType.String:
              string sParamValue = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(f, parameter);
              if (sParamValue != (string)parameterValue)
              {
                removeFamilyFormDataTable(f);
              }
              break;
          }
        }
        
      }
      ReselectLeavesForWindowsCase();
    }

    /// <summary>
    /// Reads the current Revit selection and, when it holds family instances and the tree is not
    /// empty, selects the first node of one of their types, falling back to the first root. With
    /// nothing selected in Revit nothing happens, so the tree keeps the selection its fill step
    /// left. Any exception is swallowed.
    /// </summary>
    private void ReselectLeavesForWindowsCase()
    {
      try
      {
        HashSet<int> intialElementsTypeId = null;

        List<Element> initialSelectedElements = null;
        initialSelectedElements = GetElementsFromSelection(initialSelectedElements);

        if (initialSelectedElements != null && initialSelectedElements.Count > 0)
        {
          intialElementsTypeId = GetElementsTypeIds(intialElementsTypeId, initialSelectedElements);          

          if (familyTree.Nodes.Count > 0)
          {
            if (intialElementsTypeId != null && intialElementsTypeId.Count > 0)
            {
              _nodeSelected = false;
              foreach (TreeNode node in familyTree.Nodes)
              {
                SetExpandedNode(node, intialElementsTypeId);
              }
              if (!_nodeSelected)
              {
                SelectFirstNode();
              }
            }
            else
            {
              SelectFirstNode();
            }
          }
        }
      }
      catch
      {

      }
    }

    /// <summary>
    /// The incoming set is ignored and replaced by a new one. It returns the distinct type ids of
    /// the FamilyInstance elements as ints, skips elements whose Symbol read throws, and returns
    /// null if the loop itself fails.
    /// </summary>
    private static HashSet<int> GetElementsTypeIds(HashSet<int> intialElementsTypeId, List<Element> initialSelectedElements)
    {
      try
      {
        intialElementsTypeId = new HashSet<int>();
        foreach (var item in initialSelectedElements)
        {
          if (item is FamilyInstance)
          {
            try
            {
              var symbol = (item as FamilyInstance).Symbol;
              if (symbol != null && symbol.Id != null && !intialElementsTypeId.Contains(symbol.Id.IntegerValue))
              {
                intialElementsTypeId.Add(symbol.Id.IntegerValue);
              }
            }
            catch
            {

            }
          }
        }
        return intialElementsTypeId;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Returns a new list of the selected FamilyInstance elements when the selection is not empty.
    /// Otherwise it returns the argument unchanged, which the caller passes as null. Any exception,
    /// such as when no UI application or active document is set, gives null.
    /// </summary>
    private List<Element> GetElementsFromSelection(List<Element> initialSelectedElements)
    {
      try
      {
        var selGlobIds = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
        if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && !CollectionUtils.IsNullOrEmptyIList(selGlobIds))
        {
          initialSelectedElements = new List<Element>();
          foreach (var ent in selGlobIds)
          {
            if (ent != null && ent is FamilyInstance)
            {
              initialSelectedElements.Add(ent);
            }
          }
        }
        return initialSelectedElements;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Matching rows are collected first and deleted afterwards, because deleting inside the
    /// foreach over Rows would change the collection being enumerated. AcceptChanges after Delete
    /// takes the rows out of Rows; otherwise they would stay as deleted rows, and reading their
    /// fields while fillTreeView regroups the table would throw. The tree is then rebuilt from
    /// _catId.
    /// </summary>
    private void removeFamilyFormDataTable(Family fam)
    {
      List<DataRow> deletedRowList = new List<DataRow>();
      foreach (DataRow dataRow in _dataTable.Rows)
      {
        if ((ElementId)dataRow["FamilyId"] == fam.Id)
        {
          deletedRowList.Add(dataRow);
          _dataTable.AcceptChanges();
        }
      }
      foreach (DataRow dataRow in deletedRowList)
        dataRow.Delete();
      _dataTable.AcceptChanges();
      fillTreeView(_catId);
    }

    /// <summary>
    /// Collects each windows family that has a type whose family's FRAME_TYPE_PARAM reads 4. The
    /// value is read from the family, not the type, so the first type of each group decides. The
    /// break keeps each family to a single entry.
    /// </summary>
    private List<Family> getSkylightFamilies()
    {
      FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
      IList<Element> categoryList = categoryCollector.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();

      var source = from e in categoryList
                   let fs = e as FamilySymbol
                   where fs != null
                   group fs by fs.Family.Name into g
                   orderby g.Key
                   select g;

      List<Family> families = new List<Family>();
      foreach (var s in source)
      {        
        foreach (FamilySymbol fSym in s)
        {
          int i = (int)ElementUtils.ParameterUtilsAc.GetParameterValue(fSym.Family, BuiltInParameter.FRAME_TYPE_PARAM);
          if (i == 4)
          {
            families.Add(fSym.Family);
            break;
          }          
        }        
      }

      return families; 
    }

    /// <summary>
    /// Appends a root for the category holding only the families whose FRAME_TYPE_PARAM reads 4,
    /// each with all its types. The tree is not cleared, and nothing is added when the category has
    /// no types or no such family.
    /// </summary>
    private void FillWithOneFamily(ElementId familyId)
    {
      FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
      IList<Autodesk.Revit.DB.Element> categoryList = categoryCollector.OfCategoryId(familyId).WhereElementIsElementType().ToElements();
      if (categoryList.Count == 0)
        return;
      var source = from e in categoryList
                   let fs = e as FamilySymbol
                   where fs != null
                   group fs by fs.Family.Name into g
                   orderby g.Key
                   select g;
      TreeNode root = new TreeNode(categoryList[0].Category.Name);
      root.Tag = new TreeNodeTagInfo(familyId, null, null);
      List<Family> families = new List<Family>();
      foreach (var s in source)
      {
        foreach (FamilySymbol fSym in s)
        {
          int i = (int)ElementUtils.ParameterUtilsAc.GetParameterValue(fSym.Family, BuiltInParameter.FRAME_TYPE_PARAM);
          if (i == 4)
          {
            families.Add(fSym.Family);
            break;
          }          
        }        
      }

      if (families.Count == 0)
      {
        return;
      }

      foreach (var f in families)
      {
        TreeNode fnode = new TreeNode(f.Name);
        foreach (FamilySymbol fSym in ElementInfoUtils.Symbols(f))
        {
          TreeNode childNode = new TreeNode(fSym.Name);
          TreeNodeTagInfo tag = new TreeNodeTagInfo(f.Id, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
          childNode.Tag = tag;
          fnode.Nodes.Add(childNode);
        }
        fnode.Tag = new TreeNodeTagInfo(null, f.Id, null);
        root.Nodes.Add(fnode);
      }

      familyTree.Nodes.Add(root);
    }

    /// <summary>
    /// Appends a root for the category without the families whose FRAME_TYPE_PARAM reads 4. Since
    /// the value is read from the family, the first type settles it: the loop stops and the family
    /// node with any children built so far is dropped. The tree is not cleared first.
    /// </summary>
    public void excludingSkylights(ElementId categoryId)
    {
      FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
      IList<Autodesk.Revit.DB.Element> categoryList = categoryCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
      if (categoryList.Count == 0)
        return;
      var source = from e in categoryList
                   let fs = e as FamilySymbol
                   where fs != null
                   group fs by fs.Family.Name into g
                   orderby g.Key
                   select g;
      TreeNode root = new TreeNode(categoryList[0].Category.Name);
      root.Tag = new TreeNodeTagInfo(categoryId, null, null);
      foreach (var s in source)
      {
        TreeNode fnode = new TreeNode(s.Key.ToString());
        FamilySymbol fs = null;
        bool skip = false;

        foreach (FamilySymbol fSym in s)
        {
          int i = (int)ElementUtils.ParameterUtilsAc.GetParameterValue(fSym.Family, BuiltInParameter.FRAME_TYPE_PARAM);
          if (i == 4)
          {
            skip = true;
            break;
          }

          TreeNode childNode = new TreeNode(fSym.Name);
          fs = fSym;
          TreeNodeTagInfo tag = new TreeNodeTagInfo(categoryId, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));          
          childNode.Tag = tag;
          fnode.Nodes.Add(childNode);          
        }

        if (!skip)
        {
          fnode.Tag = new TreeNodeTagInfo(categoryId, fs.Family.Id, null);
          root.Nodes.Add(fnode);
        }        
      }
      familyTree.Nodes.Add(root);
    }

    /// <summary>
    /// With showAll, appends a root for every category from FillCategories that has element types,
    /// and the categoryId argument is not used. Otherwise it appends one root for categoryId. In
    /// both cases families are sorted by name, previews are the types' own, and the tree is not
    /// cleared.
    /// </summary>
    public void FillWithFamilies(ElementId categoryId, bool showAll)
    {
      if (showAll)
      {
        HashSet<ElementId> displayableFamilies = new HashSet<ElementId>();
        // FillCategories assigns a new set through the ref parameter, so the empty set created
        // here is replaced.
        MCategoryBrowserControl1.FillCategories(this._document, ref displayableFamilies);

        foreach (ElementId elementId in displayableFamilies)
        {
          FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
          IList<Element> categoryList = categoryCollector.OfCategoryId(elementId).WhereElementIsElementType().ToElements();
          if (categoryList.Count == 0)
            continue;
          var source = from e in categoryList
                       let fs = e as FamilySymbol
                       where fs != null
                       group fs by fs.Family.Name into g
                       orderby g.Key
                       select g;
          TreeNode root = new TreeNode(categoryList[0].Category.Name);
          root.Tag = new TreeNodeTagInfo(elementId, null, null);
          foreach (var s in source)
          {
            TreeNode fnode = new TreeNode(s.Key.ToString());
            FamilySymbol fs = null;

            foreach (FamilySymbol fSym in s)
            {
              TreeNode childNode = new TreeNode(fSym.Name);
              fs = fSym;
              TreeNodeTagInfo tag = new TreeNodeTagInfo(elementId, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
              childNode.Tag = tag;
              fnode.Nodes.Add(childNode);
            }

            fnode.Tag = new TreeNodeTagInfo(elementId, fs.Family.Id, null);
            root.Nodes.Add(fnode);
          }
          familyTree.Nodes.Add(root);
        }
      }
      else
      {
        FilteredElementCollector categoryCollector = new FilteredElementCollector(_document);
        IList<Autodesk.Revit.DB.Element> categoryList = categoryCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
        if (categoryList.Count == 0)
          return;
        var source = from e in categoryList
                     let fs = e as FamilySymbol
                     where fs != null
                     group fs by fs.Family.Name into g
                     orderby g.Key
                     select g;
        TreeNode root = new TreeNode(categoryList[0].Category.Name);
        root.Tag = new TreeNodeTagInfo(categoryId, null, null);
        foreach (var s in source)
        {
          TreeNode fnode = new TreeNode(s.Key.ToString());
          FamilySymbol fs = null;

          foreach (FamilySymbol fSym in s)
          {
            TreeNode childNode = new TreeNode(fSym.Name);
            fs = fSym;
            TreeNodeTagInfo tag = new TreeNodeTagInfo(categoryId, fSym.Id, fSym.GetPreviewImage(new Size(128, 128)));
            childNode.Tag = tag;
            fnode.Nodes.Add(childNode);
          }

          fnode.Tag = new TreeNodeTagInfo(categoryId, fs.Family.Id, null);
          root.Nodes.Add(fnode);
        }
        familyTree.Nodes.Add(root);
      }
    }

    /// <summary>
    /// The node's depth chooses what is listed. A root at level 0 lists every type of every family
    /// under it. A family node at level 1 lists the types of its children. A type node at level 2
    /// lists only that type. Nodes without a tag, and deeper levels, leave the list as it was.
    /// </summary>
    private void familyTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
      TreeNodeTagInfo tag = (TreeNodeTagInfo)e.Node.Tag;
      if (tag == null)
        return;

      if (e.Node.Level == 0)
      {
        ListViewImages.Clear();
        ListViewImages.Scrollable = true;
        addCategoryImagesToListView(tag.CategoryId, e.Node);
        ListViewImages.Refresh();
      }
      if (e.Node.Level == 1)
      {
        ListViewImages.Clear();
        addTypeImagesToListView(tag.TypeId, e.Node);
      }
      if (e.Node.Level == 2)
      {
        ListViewImages.Clear();
        addCTypeImagesToListView(tag.TypeId);
      }
    }

    /// <summary>
    /// Walks the grandchildren of the root, which are the type nodes, and builds one item per
    /// FamilySymbol. A missing preview is replaced on the tag itself by a blank 128 by 128 bitmap
    /// and flagged NoImage, so later selections reuse the blank image. A child that throws is
    /// skipped. The first item is selected, which raises SelectedIndexChanged and sets
    /// selectedElementId.
    /// </summary>
    private void addCategoryImagesToListView(ElementId catId, TreeNode rootNode)
    {
      CheckIfDocumentIsNotNull();
      if (_document == null)
      {        
        ClearItems();
        return;
      }
      List<ListViewItem> items = new List<ListViewItem>();
      int n = 0;
      ListViewImages.View = System.Windows.Forms.View.LargeIcon;
      foreach (TreeNode child in rootNode.Nodes)
      {
        foreach (TreeNode child2 in child.Nodes)
        {
          try
          {            
            var tag = (TreeNodeTagInfo)child2.Tag;
            var element = CollectorUtils.GetElement(_document, tag.TypeId);
            if (element == null)
            {
              continue;
            }

            if (tag.PreviewImage == null)
            {
              tag.PreviewImage = new Bitmap(128, 128);
              tag.NoImage = true;
            }

            if (tag.TypeId != null)
            {
              var fs = element as FamilySymbol;
              if (fs != null)
              {
                ListViewItem item = new ListViewItem();
                ImageListImagesLarge.Images.Add(tag.TypeId.IntegerValue.ToString(), tag.PreviewImage);
                var t2 = fs;
                item.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(t2, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                
                // In assembly mode the text gains the type's size and, when a related type exists,
                // a second line with that type's family name and size. For example, sizes of
                // 900x1200 and 1000x1300 give "Type A / 900x1200" followed by a new line with the
                // related family name and " : 1000x1300".
                if (assemblys)
                {
                  string whText = " / " + getWxH(fs);
                  item.Text = item.Text + whText;
                  ElementId asId = GetAssemblyId(fs);
                  if (asId != null)
                  {
                    var ass = CollectorUtils.GetElement(_document, asId);
                    var assSymbol = ass as FamilySymbol;                    
                      item.Text = item.Text + "\n" + assSymbol.Family.Name + " : " + getWxH(assSymbol);

                  }
                }
                item.ImageKey = tag.TypeId.IntegerValue.ToString();
                if (fsTag)
                {                  
                  item.Tag = tag.TypeId;
                }
                else
                {                  
                  item.Tag = element.Id;
                }

                if (tag.NoImage)
                {
                  n++;
                }
                items.Add(item);
              }
            }
          }
          catch
          {
            
          }
          
        }
      }       
            
      if (items != null)
      {
        ListViewImages.Items.AddRange(items.ToArray());
      }

      // n counts items without a real preview. Only when every item lacks one does the view switch
      // to List, so five items with five blanks show as a list, while five items with three blanks
      // keep large icons. The non-short-circuit & gives the same result as && for these two bools.
      if (n > 0 & n == items.Count)
      {
        ListViewImages.View = System.Windows.Forms.View.List;
      }

      if (ListViewImages.Items.Count >= 1)
        ListViewImages.Items[0].Selected = true;
    }

    /// <summary>
    /// Calls a method on _document, and a call that throws, as it does when _document is null,
    /// leaves _document null. The list methods check _document right after and clear both tree and
    /// list in that case.
    /// </summary>
    private void CheckIfDocumentIsNotNull()
    {
      try
      {
        var inst = _document.GetHashCode();
      }
      catch
      {
        _document = null;
      }
    }

    
    /// <summary>
    /// Returns " / " followed by the related type's size text from FormatDefaultName, or an empty
    /// string when the type has no related type or that id is not a FamilySymbol.
    /// </summary>
    private string GetAssemblysWidthHeightAsString(FamilySymbol fs)
    {
      string whText = string.Empty;
      var assemb = GetAssemblyId(fs);
      if (assemb != null)
      {
        var assId = GetAssemblyId(fs);
        var ass = CollectorUtils.GetElement(_document, assId);
        if (ass is FamilySymbol)
        {
          var assSymbol = ass as FamilySymbol;
          var assText = FormatDefaultName(assSymbol);
          whText = " / " + assText;
        }
      }
      return whText;
    }

    /// <summary>
    /// Same item building as the category case, but over the direct children of the family node, so
    /// only that family's types appear. The elementId argument is not read. Each child is wrapped
    /// in its own try, so one failing type does not stop the rest.
    /// </summary>
    private void addTypeImagesToListView(ElementId elementId, TreeNode rootNode)
    {
      CheckIfDocumentIsNotNull();
      if (_document == null)
      {        
        ClearItems();
        return;
      }
      List<ListViewItem> items = new List<ListViewItem>();
      int n = 0;
      ListViewImages.View = System.Windows.Forms.View.LargeIcon;
      foreach (TreeNode child in rootNode.Nodes)
      {
        try
        {
          if (child != null)
          {
            var tag = (TreeNodeTagInfo)child.Tag;
            if (tag != null && tag.TypeId != null)
            {
              var element = CollectorUtils.GetElement(_document, tag.TypeId);
              if (element != null)
              {
                var fs = element as FamilySymbol;
                if (fs != null)
                {
                  if (tag.PreviewImage == null)
                  {
                    tag.PreviewImage = new Bitmap(128, 128);
                    tag.NoImage = true;
                  }

                  ListViewItem item = new ListViewItem();
                  ImageListImagesLarge.Images.Add(tag.TypeId.IntegerValue.ToString(), tag.PreviewImage);

                  item.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                  
                  if (assemblys)
                  {
                    string whText = " / " + getWxH(fs);
                    item.Text = item.Text + whText;
                    ElementId asId = GetAssemblyId(fs);
                    if(asId != null)
                    {
                      var ass = CollectorUtils.GetElement(_document, asId);
                      var assSymbol = ass as FamilySymbol;
                      item.Text = item.Text + "\n" + assSymbol.Family.Name + " : " + getWxH(assSymbol);

                    }                    
                  }                  
                  item.ImageKey = tag.TypeId.IntegerValue.ToString();
                  if (fsTag)
                  {                    
                    item.Tag = tag.TypeId;
                  }
                  else
                  {                    
                    item.Tag = element.Id;
                  }

                  if (tag.NoImage)
                  {
                    n++;
                  }

                  items.Add(item);
                }
              }              
            }            
          }
        }
        catch
        {
          
        }
        
      }

      if (items != null)
      {
        ListViewImages.Items.AddRange(items.ToArray());
      }

      if (n > 0 & n == items.Count)
      {
        ListViewImages.View = System.Windows.Forms.View.List;
      }

      if (ListViewImages.Items.Count >= 1)
        ListViewImages.Items[0].Selected = true;
    }

    /// <summary>
    /// Empties the tree and the list items but not the image lists or data tables. Errors are
    /// swallowed so it can run after the document is gone.
    /// </summary>
    public void ClearItems()
    {
      try
      {        
        if (familyTree != null && familyTree.Nodes != null)
        {
          familyTree.Nodes.Clear();
        }
        
        if (ListViewImages != null && ListViewImages.Items != null)
        {
          ListViewImages.Items.Clear();
        }
      }
      catch
      {
        
      }      
    }

    /// <summary>
    /// Expects a Family id and lists that family's types. On the onlyOne path only types whose Name
    /// equals oneElementName are added, and their Tag is set only when fsTag is true. Otherwise
    /// every type is added with its id as Tag. Missing previews become blank 128 by 128 bitmaps,
    /// and the first item is selected.
    /// </summary>
    private void addTypeImagesToListView(ElementId elementId)
    {
      CheckIfDocumentIsNotNull();
      if (_document == null)
      {        
        ClearItems();
        return;
      }      
      try
      {
        var element = CollectorUtils.GetElement(_document, elementId);
        if (element == null)
        {
          return;
        }
        Family fam = element as Family;
        if (fam == null)
        {
          return;
        }
        foreach (FamilySymbol fs in ElementInfoUtils.Symbols(fam))
        {
          if (fs == null)
          {
            continue;
          }
          if (onlyOne)
          {
            if (fs.Name == oneElementName)
            {
              var fsPrew = fs.GetPreviewImage(new Size(128, 128));
              if (fsPrew == null)
              {
                fsPrew = new Bitmap(128, 128);
              }
              ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), fsPrew);
              ListViewItem listViewItem = new ListViewItem();
              listViewItem.Name = fs.Name;
              listViewItem.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);
              listViewItem.ImageKey = fs.Id.IntegerValue.ToString();
              if (fsTag)
              {                
                listViewItem.Tag = fs.Id;                
              }
              ListViewImages.Items.Add(listViewItem);
            }
          }
          else
          {            
            var fsPrew = fs.GetPreviewImage(new Size(128, 128));
            if (fsPrew == null)
            {
              fsPrew = new Bitmap(128, 128);
            }
            ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), fsPrew);
            ListViewItem listViewItem = new ListViewItem();
            listViewItem.Name = fs.Name;
            listViewItem.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);
            listViewItem.ImageKey = fs.Id.IntegerValue.ToString();
            listViewItem.Tag = fs.Id;
            ListViewImages.Items.Add(listViewItem);
          }
        }
        if (ListViewImages.Items.Count >= 1)
          ListViewImages.Items[0].Selected = true;
      }
      catch { }
    }
    /// <summary>
    /// Lists the single given type. A missing preview becomes a blank bitmap and switches the view
    /// to List. The item gets a white-on-blue subitem, and UseItemStyleForSubItems false lets the
    /// subitem keep its own colors. The first item is then selected and focused, and the list takes
    /// focus, so the selection is visible and SelectedIndexChanged runs.
    /// </summary>
    private void addCTypeImagesToListView(ElementId elementId)
    {
      CheckIfDocumentIsNotNull();
      if (_document == null)
      {        
        ClearItems();
        return;        
      }
      
        Element element = CollectorUtils.GetElement(_document, elementId);
        ListViewImages.View = System.Windows.Forms.View.LargeIcon;
        bool tl = false;
        if (element != null)
        {
          FamilySymbol fs = element as FamilySymbol;
          if (fs != null)
          {
            try
            {
              var fsPrew = fs.GetPreviewImage(new Size(128, 128));
              if (fsPrew == null)
              {
                fsPrew = new Bitmap(128, 128);
                tl = true;
              }

              ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), fsPrew);
              ListViewItem listViewItem = new ListViewItem();
              listViewItem.Name = fs.Name;
              listViewItem.Text = (string)ElementUtils.ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);

              if (assemblys)
              {
                string whText = " / " + getWxH(fs);
                listViewItem.Text = listViewItem.Text + whText;
                ElementId asId = GetAssemblyId(fs);
                if (asId != null)
                {
                  var ass = CollectorUtils.GetElement(_document, asId);
                  var assSymbol = ass as FamilySymbol;
                  listViewItem.Text = listViewItem.Text + "\n" + assSymbol.Family.Name + " : " + getWxH(assSymbol);
                }
              }

              listViewItem.ImageKey = fs.Id.IntegerValue.ToString();
              if (fsTag)
              {                
                listViewItem.Tag = fs.Id;                
              }
              else
              {                
                listViewItem.Tag = element.Id;                
              }
              listViewItem.UseItemStyleForSubItems = false;
              listViewItem.SubItems.Add(new ListViewItem.ListViewSubItem(listViewItem, "subitem", System.Drawing.Color.White, System.Drawing.Color.Blue, listViewItem.Font));
              ListViewImages.Items.Add(listViewItem);
              if (tl)
              {
                ListViewImages.View = System.Windows.Forms.View.List;
              }
              
              ListViewImages.Items[0].Selected = true;
              ListViewImages.Items[0].Focused = true;
              ListViewImages.Focus();
            }
            catch { }
          }
        }    
    }

    /// <summary>
    /// MultiSelect is false, so at most one item is selected. The Tag is cast to ElementId and may
    /// be null for items built without a Tag.
    /// </summary>
    private void ListViewImages_SelectedIndexChanged_1(object sender, EventArgs e)
    {
      selectedElementId = null;
      if (ListViewImages.SelectedItems.Count == 1)
      {
        selectedElementId = (ElementId)ListViewImages.SelectedItems[0].Tag;
      }
    }

    private void selectAssemblyInListView(ElementId assemblyId)
    {
      
    }

    /// <summary>
    /// SplitContainer rejects distances outside the space its panels and minimum sizes allow.
    /// </summary>
    public void setSplitterDistance(int dist)
    {
      splitContainer1.SplitterDistance = dist;
    }

    public int getSplitterDistance()
    {
      return splitContainer1.SplitterDistance;
    }

    
    /// <summary>
    /// Only stores the handler in _handler; nothing else is wired here.
    /// </summary>
    public void okButtonCallback(EventHandler handler)
    {
      _handler = handler;
    }

    /// <summary>
    /// Adds the handler to ListViewImages' selection event. Each call adds another subscription, so
    /// calling twice runs the handler twice.
    /// </summary>
    public void selectedItemChangedCallBack(EventHandler handler)
    {
      ListViewImages.SelectedIndexChanged += handler;
    }

    /// <summary>
    /// Adds the handler to assemblyListView's selection event, the same event
    /// AssemblySelectionChangedCallback subscribes to.
    /// </summary>
    public void selectedItemAssemblyChangedCallBack(EventHandler handler)
    {
      assemblyListView.SelectedIndexChanged += handler;      
    }
        
    /// <summary>
    /// Wraps the EventHandler in a TreeViewEventHandler, so the host's handler receives the
    /// TreeViewEventArgs as plain EventArgs after familyTree_AfterSelect has run.
    /// </summary>
    public void treeAfterSelectCallBack(EventHandler handler)
    {
      familyTree.AfterSelect += new TreeViewEventHandler(handler);
    }
      

    public void AssemblySelectionChangedCallback(EventHandler handler)
    {
      assemblyListView.SelectedIndexChanged += handler;
    }
    
    /// <summary>
    /// Replaces familyHash through ref with the ids of a fixed list of built-in model categories,
    /// from duct terminals through windows, read from the document's category settings.
    /// FillWithFamilies then builds a root for each of them that has element types.
    /// </summary>
    private static void FillCategories(
      Document oDocument,
      ref HashSet<ElementId> familyHash)
    {
      Categories categories = oDocument.Settings.Categories;
      Category category = null;
      familyHash = new HashSet<ElementId>();      
      
      category = categories[BuiltInCategory.OST_DuctTerminal];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_BoundaryConditions];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_CableTrayFitting];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Casework];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Columns];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_CommunicationDevices];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_ConduitFitting];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_DataDevices];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Doors];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_DuctAccessory];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_DuctFitting];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_ElectricalEquipment];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_ElectricalFixtures];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Entourage];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_FireAlarmDevices];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Furniture];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_FurnitureSystems];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_GenericModel];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_LightingDevices];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_LightingFixtures];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Mass];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_MechanicalEquipment];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_NurseCallDevices];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Parking];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_PipeAccessory];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_PipeFitting];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Planting];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_PlumbingFixtures];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_SecurityDevices];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Site];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_SpecialityEquipment];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Sprinklers];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_StructuralColumns];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_StructConnections];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_StructuralFoundation];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_StructuralFraming];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_StructuralStiffener];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_TelephoneDevices];
      familyHash.Add(category.Id);
      category = categories[BuiltInCategory.OST_Windows];
      familyHash.Add(category.Id);
    }

    private void assemblyListView_SelectedIndexChanged(object sender, EventArgs e)
    {
      
    }

    /// <summary>
    /// Builds "width x height" text for a type. The width and height value strings are cut at their
    /// decimal separator by getWithoutEmptyDecimals, and the separator and the text around it come
    /// from the type name through findUnitNameAddin. For example, value strings "900.0" and
    /// "1200.0" with a type name "900 x 1200 mm" give first " ", separator "x" and second " mm", so
    /// the result is "900 x 1200 mm". A name without a match gives "900x1200".
    /// </summary>
    private string FormatDefaultName(FamilySymbol elementFs)
    {
      string first = string.Empty;
      string second = string.Empty;
      string separatorX = string.Empty;

      var double1 = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_WIDTH_PARAM).AsDouble();
      var double2 = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsDouble();
      var string1 = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
      var string2 = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();

      getWithoutEmptyDecimals(double1, double2, ref string1, ref string2);

      findUnitNameAddin(elementFs.Name, ref first, ref second, ref separatorX);
      string result = string.Empty;
      // With no separator found in the name, a plain "x" is used.
      if (separatorX == "")
        separatorX = "x";
      // A first part made only of spaces becomes a single space and is then put on both sides of
      // the separator. Any other first part loses its spaces and goes before the separator only,
      // so "mm " gives "900mmx1200".
      if (first.Length > 0)
      {
        first = first.Replace(" ", "");
        if(first == "")
        {
          first = " ";
        }
      }      

      if (first == " ")
      {
        result = string1 + first + separatorX + first + string2 + second;
      }
      else
      {
        result = string1 + first + separatorX + string2 + second;
      }      
      
      return result;
    }

    /// <summary>
    /// The pattern takes a number, a first group up to an x or X, optional spaces, a second number,
    /// and all remaining text as the second group. For "900 x 1200 mm" it gives first " ",
    /// separator "x" and second " mm". Each match overwrites the refs, so the last one wins, and
    /// with no match they keep their incoming values.
    /// </summary>
    public static void findUnitNameAddin(
      string input,
      ref string first,
      ref string second,
      ref string separatorX)
    {
      var pattern1 =
          @"(\d+)(?<first>(.*)(\s*))" +
          @"((?<separator>[xX]))(\s*)" +
          @"(\d+)(?<second>(.*)(\s*)(\w*))";

      var results = new Regex(pattern1).Matches(input);

      foreach (Match res in results)
      {
        first = res.Groups["first"].Value;
        second = res.Groups["second"].Value;
        separatorX = res.Groups["separator"].Value;
      }
    }

    #region comparedouble   

    /// <summary>
    /// Cuts both strings at their last comma when both contain one, or else at their last period
    /// when both contain one, whatever the digits after it: "900.5" becomes "900". When the two
    /// strings use different separators, such as "900,0" and "1200.0", both stay unchanged. The two
    /// double arguments do not affect the result, and null strings throw.
    /// </summary>
    public void getWithoutEmptyDecimals(double number1, double number2, ref string stringNumber1, ref string stringNumber2)
    {
      int indexofN1Rev;
      int indexofN2Rev;
      string n1String;
      string n2String;
      n1String = number1.ToString();
      n2String = number2.ToString();

      int n1Length = n1String.Length;
      int n2Length = n2String.Length;

      indexofN1Rev = n1String.Length;
      indexofN2Rev = n2String.Length;

      int n1LastDecimal = stringNumber1.LastIndexOf(",");
      int n2LastDecimal = stringNumber2.LastIndexOf(",");

      int n1LastDecimal2 = stringNumber1.LastIndexOf(".");
      int n2LastDecimal2 = stringNumber2.LastIndexOf(".");

      if (n1LastDecimal != -1 && n2LastDecimal != -1)
      {
        stringNumber1 = stringNumber1.Substring(0, n1LastDecimal);
        stringNumber2 = stringNumber2.Substring(0, n2LastDecimal);
      }
      else
      if (n1LastDecimal2 != -1 && n2LastDecimal2 != -1)
      {
        stringNumber1 = stringNumber1.Substring(0, n1LastDecimal2);
        stringNumber2 = stringNumber2.Substring(0, n2LastDecimal2);
      }
    }
    #endregion

    /// <summary>
    /// Builds "WxH" for an instance or a type. The values come from the element itself, falling
    /// back to its type when both read zero. The text comes from the element, falling back to the
    /// type when the element's width string reads "0.0" or "0,0". For a FamilySymbol argument both
    /// reads hit the same element. For example, an instance width string "0.0" with type strings
    /// "900.0" and "1200.0" gives "900x1200".
    /// </summary>
    public string getWxH(Element windowElement)
    {
      FamilySymbol elementFs = null;
      if (windowElement is FamilySymbol)
      {
        elementFs = windowElement as FamilySymbol;
      }
      if (windowElement is FamilyInstance)
      {
        var fi = windowElement as FamilyInstance;
        elementFs = fi.Symbol;
      }
      double width1 = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.FAMILY_WIDTH_PARAM);
      double height1 = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.FAMILY_HEIGHT_PARAM);
      double width2 = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(elementFs, BuiltInParameter.FAMILY_WIDTH_PARAM);
      double height2 = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(elementFs, BuiltInParameter.FAMILY_HEIGHT_PARAM);
      double useWidth;
      double useHeight;
      if (width1 == 0 && height1 == 0)
      {
        useWidth = width2;
        useHeight = height2;
      }
      else
      {
        useWidth = width1;
        useHeight = height1;
      }

      string rawWidth1String = ElementUtils.ParameterUtilsAc.GetParameter(windowElement, BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
      string rawHeight1String = ElementUtils.ParameterUtilsAc.GetParameter(windowElement, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();
      string rawWidth2String = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
      string rawHeight2String = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();
      string width1String;
      string height1String;
      string width2String;
      string height2String;

      if (rawWidth1String == "0.0" || rawWidth1String == "0,0")
      {
        width1String = rawWidth2String;
        height1String = rawHeight2String;
      }
      else
      {
        width1String = rawWidth1String;
        height1String = rawHeight1String;
      }

      this.getWithoutEmptyDecimals(useWidth, useHeight, ref width1String, ref height1String);
      return width1String + "x" + height1String;
    }

    /// <summary>
    /// Forwards the list view's drag start to DragDropEvent subscribers. Nothing happens when there
    /// are none.
    /// </summary>
    private void ListViewImages_ItemDrag(object sender, ItemDragEventArgs e)
    {
      if (DragDropEvent != null)
      {
        DragDropEvent(sender, e);
      }
    }

    /// <summary>
    /// Only affects Init calls made after it. The filtered Init and the include filter match the
    /// selection regardless.
    /// </summary>
    public void SetReselectLeavesForWindowsCase(bool p)
    {
      _reselectLeavesForWindowsCase = p;
    }
    
    /// <summary>
    /// Disposing components also disposes the two image lists created on it, which hold every
    /// preview bitmap added to them.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a split container with the tree in a fixed-width left panel, so resizing only
    /// changes the right side. The right side is a two-row table holding ListViewImages over
    /// assemblyListView, whose 0-pixel row keeps it hidden until AssemblyWindowVisible.
    /// ImageListImagesLarge starts with images from the control's resources, and assemblyListView
    /// uses 128 by 128 images.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BelveTra.Revit.Extentions.Common.Controls.MCategoryBrowserControl1));
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.familyTree = new System.Windows.Forms.TreeView();
      this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
      this.ListViewImages = new System.Windows.Forms.ListView();
      this.ImageListImagesLarge = new System.Windows.Forms.ImageList(this.components);
      this.assemblyListView = new System.Windows.Forms.ListView();
      this.imageListAssemblies = new System.Windows.Forms.ImageList(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.tableLayoutPanel3.SuspendLayout();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel2);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel3);
      this.splitContainer1.Size = new System.Drawing.Size(360, 447);
      this.splitContainer1.SplitterDistance = 220;
      this.splitContainer1.TabIndex = 40;
      // 
      // tableLayoutPanel2
      // 
      this.tableLayoutPanel2.ColumnCount = 1;
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel2.Controls.Add(this.familyTree, 0, 0);
      this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      this.tableLayoutPanel2.RowCount = 1;
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanel2.Size = new System.Drawing.Size(220, 447);
      this.tableLayoutPanel2.TabIndex = 0;
      // 
      // familyTree
      // 
      this.familyTree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.familyTree.Location = new System.Drawing.Point(3, 3);
      this.familyTree.Name = "familyTree";
      this.familyTree.Size = new System.Drawing.Size(214, 441);
      this.familyTree.TabIndex = 0;
      this.familyTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.familyTree_AfterSelect);
      // 
      // tableLayoutPanel3
      // 
      this.tableLayoutPanel3.ColumnCount = 1;
      this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel3.Controls.Add(this.ListViewImages, 0, 0);
      this.tableLayoutPanel3.Controls.Add(this.assemblyListView, 0, 1);
      this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel3.Name = "tableLayoutPanel3";
      this.tableLayoutPanel3.RowCount = 2;
      this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 0F));
      this.tableLayoutPanel3.Size = new System.Drawing.Size(136, 447);
      this.tableLayoutPanel3.TabIndex = 0;
      // 
      // ListViewImages
      // 
      this.ListViewImages.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ListViewImages.HideSelection = false;
      this.ListViewImages.LargeImageList = this.ImageListImagesLarge;
      this.ListViewImages.Location = new System.Drawing.Point(3, 3);
      this.ListViewImages.MultiSelect = false;
      this.ListViewImages.Name = "ListViewImages";
      this.ListViewImages.Size = new System.Drawing.Size(130, 441);
      this.ListViewImages.TabIndex = 3;
      this.ListViewImages.UseCompatibleStateImageBehavior = false;
      this.ListViewImages.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ListViewImages_ItemDrag);
      this.ListViewImages.SelectedIndexChanged += new System.EventHandler(this.ListViewImages_SelectedIndexChanged_1);
            // 
            // ImageListImagesLarge
            // 
            this.ImageListImagesLarge.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("ImageListImagesLarge.ImageStream");
      this.ImageListImagesLarge.TransparentColor = System.Drawing.Color.Transparent;
      this.ImageListImagesLarge.Images.SetKeyName(0, "Blue hills.jpg");
      this.ImageListImagesLarge.Images.SetKeyName(1, "Sunset.jpg");
      this.ImageListImagesLarge.Images.SetKeyName(2, "Water lilies.jpg");
      this.ImageListImagesLarge.Images.SetKeyName(3, "Winter.jpg");
      // 
      // assemblyListView
      // 
      this.assemblyListView.LargeImageList = this.imageListAssemblies;
      this.assemblyListView.Location = new System.Drawing.Point(3, 450);
      this.assemblyListView.Name = "assemblyListView";
      this.assemblyListView.Size = new System.Drawing.Size(0, 0);
      this.assemblyListView.TabIndex = 4;
      this.assemblyListView.UseCompatibleStateImageBehavior = false;
      this.assemblyListView.SelectedIndexChanged += new System.EventHandler(this.assemblyListView_SelectedIndexChanged);
      // 
      // imageListAssemblies
      // 
      this.imageListAssemblies.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      this.imageListAssemblies.ImageSize = new System.Drawing.Size(128, 128);
      this.imageListAssemblies.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // MCategoryBrowserControl1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.splitContainer1);
      this.Name = "MCategoryBrowserControl1";
      this.Size = new System.Drawing.Size(360, 447);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      this.tableLayoutPanel2.ResumeLayout(false);
      this.tableLayoutPanel3.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Container that owns the image lists and is disposed in Dispose.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
  }
}
