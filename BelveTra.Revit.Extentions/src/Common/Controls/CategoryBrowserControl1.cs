/*
 * Browses Revit family types as a tree with a preview pane: category roots, family nodes under
 * them and type nodes as leaves. Each Init overload stores the UI application, rebuilds the
 * element DataTable of type rows and builds the tree, either from those rows or straight from the
 * document. It then selects the tree nodes whose types match the currently selected family
 * instances. Selecting a tree node fills the large-icon list with 128 by 128 previews, and for
 * windows and doors a linked assembly type's preview can take the place of the type's own. The
 * parameter filters delete rows from the table and rebuild the tree. Host forms react through the
 * callback registration methods and the drag event.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Windows.Forms;
using System;
using System.Linq;
using System.Data;

using BelveTra.Revit.Extentions.Forms;
using BelveTra.ElementUtils;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class CategoryBrowserControl1 : UserControl
    {
        /// <summary>
        /// Static, so one value is shared by every instance of the control rather than held per
        /// control.
        /// </summary>
        public static SearchRequestManager _searchRequest;

        /// <summary>
        /// Set by every Init overload before any fill. Every document lookup goes through
        /// _uiApp.ActiveUIDocument.Document, so no fill, filter or selection handler can run before
        /// an Init.
        /// </summary>
        UIApplication _uiApp;
        /// <summary>
        /// Holds the id set passed to the HashSet Init overloads. fillTreeViewFiltered walks it as
        /// category ids, and SetFilteredFamilies uses its presence to choose the filtered rebuild
        /// when _catId is null.
        /// </summary>
        HashSet<ElementId> familyHash;
        /// <summary>
        /// Written by ListViewImages_SelectedIndexChanged_1 from the tag of the single selected
        /// preview item.
        /// </summary>
        ElementId selectedElementId;

        bool onlyOneFamily = false;

        bool onlySkylight = false;

        bool showAllFamilySymbols = false;

        List<int> _curtainWallIds;


        /// <summary>
        /// When true, addTypeImagesToListView(ElementId) shows only the family type whose name
        /// equals oneElementName. When false it shows every type of the family.
        /// </summary>
        bool onlyOne = true;

        string oneElementName = "";

        Form _BIDForm;

        EventHandler _handler;

        /// <summary>
        /// Cleared by FamilyInstanceTag. While true, preview items carry the type id taken from the
        /// tree tag. While false they carry the id of the element looked up for the item, and the
        /// onlyOne path of addTypeImagesToListView(ElementId) leaves the item tag unset.
        /// </summary>
        bool fsTag = true;

        /// <summary>
        /// When true, window and door type nodes take their preview from the assembly type named by
        /// the assembly parameter instead of from the type itself. The assembly Init overload
        /// forces it on before building the tree.
        /// </summary>
        bool changeImage = true;

        /// <summary>
        /// Category of the last single-category Init. removeFamilyFormDataTable and
        /// SetFilteredFamilies rebuild the tree from it, so it must be set before those run.
        /// </summary>
        ElementId _catId;

        /// <summary>
        /// Set only by the assembly Init overload. It makes every preview caption carry a
        /// width-by-height suffix, plus the linked assembly family's name and size when the type
        /// names an assembly.
        /// </summary>
        bool assemblys = false;

        /// <summary> Flag to reselect the tree nodes matching the current selection after initialization</summary>
        private bool _reselectLeavesForWindowsCase = true;

        ///<summary> Set when a node matching the selected element's type was selected in the tree</summary>
        bool _nodeSelected = false;

        /// <summary>
        /// Raised from ListViewImages_ItemDrag with the ListView as sender and the original
        /// ItemDragEventArgs, so a subscriber can read which preview item is being dragged.
        /// </summary>
        [Description("Family dragged from tree.")]
        public event EventHandler DragDropEvent;
        #region Form designer
        /// <summary>
        /// Holds one row per family type, with category, family and type ids and names and an
        /// optional instance id. fillTreeView and the parameter filters read it, and InitDataTable
        /// replaces it on each Init.
        /// </summary>
        DataTable _dataTable;

        /// <summary>
        /// Has the same columns without InstanceID and holds the assembly candidate types that are
        /// also listed in assemblyListView.
        /// </summary>
        DataTable _dataTableAssemblies;

        /// <summary>
        /// In the designer layout the preview list fills row 0 at 100 percent, while the assembly
        /// list sits in an absolute row of height 0. Swapping the two row styles gives the previews
        /// a fixed 210 pixels and hands the remaining height to the assembly list.
        /// </summary>
        public void AssemblyWindowVisible()
        {
            // Docking is needed because the designer gave this list a fixed size of 0 by 0, which
            // would keep it invisible even once its row has space.
            assemblyListView.Dock = DockStyle.Fill;
            RowStyle newStyle = new RowStyle(SizeType.Absolute, 210);
            RowStyle layoutRow = new RowStyle(SizeType.Percent, 100f);

            RowStyle styletD = tableLayoutPanel3.RowStyles[0];
            RowStyle styletsa = tableLayoutPanel3.RowStyles[1];

            tableLayoutPanel3.RowStyles[0] = newStyle;
            tableLayoutPanel3.RowStyles[1] = layoutRow;
            this.Refresh();
        }

        /// <summary>
        /// Setting this replaces the table reference, but every Init overload calls InitDataTable
        /// first, so a table set before Init is discarded. The fill methods write through both this
        /// property and the field, which name the same table.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; }
        }


        /// <summary> Get or set the flag for displaying all family types</summary>
        public bool ShowAllFamilySymbols
        {
            get { return showAllFamilySymbols; }
            set
            {
                showAllFamilySymbols = value;
                ListViewImages.Clear();
                // Clearing SelectedNode and then setting it back makes the TreeView raise
                // AfterSelect again for the same node, so familyTree_AfterSelect refills the
                // previews that were just cleared.
                TreeNode node = familyTree.SelectedNode;
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = node;
                ListViewImages.Refresh();
            }
        }
        #endregion // Properties

        #region Construction

        // Constructor
        public CategoryBrowserControl1()
        {
            // Only builds the child controls. The control holds no data until one of the Init
            // overloads runs.
            InitializeComponent();
        }
        #endregion // Construction

        #region Initialization

        /// <summary> Initialize the control for a single category
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="categoryId"></param>
        /// <param name="initialSelectedElements"></param>
        public void Init(UIApplication uiApp, ElementId categoryId,
            List<Element> initialSelectedElements = null)
        {
            // Creates empty tables before filling, so rows from an earlier Init are dropped along
            // with the old tables.
            InitDataTable();

            HashSet<int> intialElementsTypeId = null;

            // Any exception while reading the current Revit selection is swallowed. The control
            // still builds and then falls back to selecting the first root.
            try
            {
                List<Element> selectedElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                // Runs only when the caller passed no list. The current selection is narrowed to
                // FamilyInstance elements, since only instances have a type that can be matched
                // against tree nodes.
                if (initialSelectedElements == null && uiApp != null
                    && uiApp?.ActiveUIDocument != null && !selectedElements.IsNullOrEmptyIList())
                {
                    initialSelectedElements = new List<Element>();

                    foreach (var initial in selectedElements)
                    {
                        if ((initial != null) && (initial is FamilyInstance))
                        {
                            initialSelectedElements.Add(initial);
                        }
                    }
                }
            }
            catch
            {
            }

            // Reduces the instances to distinct type ids stored as integers. Two selected
            // instances of the same type give one entry, and an instance whose Symbol read throws
            // is skipped.
            if (initialSelectedElements != null && initialSelectedElements.Count > 0)
            {
                intialElementsTypeId = new HashSet<int>();
                foreach (Element el in initialSelectedElements)
                {
                    if (el is FamilyInstance)
                    {
                        try
                        {
                            FamilySymbol fs = (el as FamilyInstance).Symbol;
                            if (fs != null && fs.Id != null && !intialElementsTypeId.Contains(fs.Id.IntegerValue))
                            {
                                intialElementsTypeId.Add(fs.Id.IntegerValue);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // _uiApp must be set before FillDataTable, which reads the active document through it.
            _catId = categoryId;
            _uiApp = uiApp;
            FillDataTable(categoryId);

            // fillTreeView reads the rows just added and selects the root node, which fills the
            // previews once before any preselection below replaces the selection.
            fillTreeView(categoryId);

            // Reset so that SetExpandedNode selects only the first matching type node of this run.
            _nodeSelected = false;
            if (initialSelectedElements != null && initialSelectedElements.Count != 0 
                && intialElementsTypeId != null && intialElementsTypeId.Count != 0)
            {
                // Walks every root depth-first, and if no type node matches, the first root is
                // selected and expanded instead. Example: with selected instances of types 101 and
                // 205, both type nodes and their ancestors are expanded, but only the node met
                // first becomes selected.
                if (familyTree.Nodes.Count > 0)
                {
                    foreach (TreeNode nn in familyTree.Nodes)
                    {
                        SetExpandedNode(nn, intialElementsTypeId);
                    }
                    if (!_nodeSelected)
                    {
                        SelectFirstNode();
                    }
                }
            }
            else
            {
                SelectFirstNode();
            }
        }

        // Call this method when nothing to Expand
        private void SelectFirstNode()
        {
            // Selecting the root raises AfterSelect, which lists every type preview of that
            // category. With an empty tree nothing happens.
            if (familyTree.Nodes.Count > 0)
            {
                familyTree.SelectedNode = familyTree.Nodes[0];
                familyTree.SelectedNode.Expand();
            }
        }

        /// <summary> Expands the nodes whose type id matches one of the given ids
        /// The first matching node gets selected</summary>
        private void SetExpandedNode(TreeNode node, HashSet<int> intialElementsTypeId)
        {
            if (node != null)
            {
                if (node.Tag != null)
                {
                    try
                    {
                        // A node whose Tag is not a TreeNodeTagInfo is skipped, but its children
                        // are still visited.
                        TreeNodeTagInfo nodeTagInfo = node.Tag as TreeNodeTagInfo;
                        if (nodeTagInfo != null)
                        {
                            // This case corresponds to family symbol (type of an element identified, really)
                            if (nodeTagInfo.TypeId != null && intialElementsTypeId.Contains(nodeTagInfo.TypeId.IntegerValue))
                            {
                                node.Expand();

                                // _nodeSelected is shared with the caller, so only the first match
                                // across all roots is selected. Later matches are only expanded.
                                if (!_nodeSelected)
                                {
                                    familyTree.SelectedNode = node;
                                    _nodeSelected = true;
                                }

                                // Expands every ancestor up to the root so the matched node is
                                // visible. The loop ends once Parent becomes null.
                                if (node.Parent != null)
                                {
                                    // Expand upper nodes
                                    bool parentsLeft = true;
                                    TreeNode parentNode = node.Parent;
                                    while (parentsLeft)
                                    {
                                        parentNode.Expand();
                                        parentNode = parentNode.Parent;
                                        if (parentNode == null)
                                        {
                                            parentsLeft = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Children are visited whether this node matched or its tag read failed, so every
                // level of the tree is searched.
                foreach (TreeNode childNd in node.Nodes)
                {
                    SetExpandedNode(childNd, intialElementsTypeId);
                }
            }
        }

        /// <summary>
        /// Sets assemblys and changeImage before filling, because fillTreeView reads changeImage
        /// when it tags nodes and the preview handlers read assemblys. Unlike the other
        /// single-category Init, no node is chosen from the selection beyond the root that
        /// fillTreeView selects.
        /// </summary>
        public void Init(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, bool showAssembies)
        {
            changeImage = true;
            assemblys = true;
            InitDataTable();
            _catId = categoryId;
            _uiApp = uiApp;
            // Fills _dataTableAssemblies and assemblyListView with candidate assembly types and
            // leaves _dataTable untouched.
            FillDataTableAssembliesForReplace(categoryId);
            // Adds one row per selected instance, carrying its InstanceID. fillTreeView can then
            // fall back to the instance's own assembly parameter when the type names no assembly.
            FillDataTableAssemblies(categoryId, selectedElementsIds);
            fillTreeView(categoryId);
        }
        /// <summary>
        /// A call with exactly these two arguments binds here rather than to the overload with the
        /// optional placement list, because C# prefers the candidate that needs no default
        /// arguments. The ids are category ids, and _catId keeps whatever value it had before.
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash)
        {
            InitDataTable();
            familyHash = familiesHash;
            _uiApp = uiApp;
            FillDataTable(familiesHash);
            if (_reselectLeavesForWindowsCase)
            {
                ReselectLeavesForWindowsCase();
            }
        }

        /// <summary>
        /// Works like the two-argument overload but hides families whose placement type is not in
        /// placementTypes. That filter applies only to the tree; the data table still receives
        /// every type of each category.
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash, List<FamilyPlacementType> placementTypes = null)
        {
            InitDataTable();
            familyHash = familiesHash;
            _uiApp = uiApp;
            FillDataTable(familiesHash, placementTypes);
            if (_reselectLeavesForWindowsCase)
            {
                ReselectLeavesForWindowsCase();
            }
        }

        /// <summary> Initialize with a filtered set of families or family types</summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash, bool filteredFamilies)
        {
            // _uiApp and familyHash must be set before SetFilteredFamilies, which reads the
            // document and checks familyHash to choose the rebuild path. Unlike the other HashSet
            // overloads, the reselection here runs regardless of _reselectLeavesForWindowsCase.
            _uiApp = uiApp;
            familyHash = familiesHash;

            SetFilteredFamilies(familiesHash);
            ReselectLeavesForWindowsCase();
        }

        /// <summary> Fill the tree with the given families or family types</summary>
        public void SetFilteredFamilies(HashSet<ElementId> filteredFamilies)
        {
            // The table is rebuilt from the given ids alone. The tree then comes either from the
            // table for the remembered category, or, with no category, from fillTreeViewFiltered
            // grouped over familyHash. With neither set, the table changes but the tree stays as
            // it was.
            InitDataTable();
            FillDataTableFromFamilyIdList(filteredFamilies);
            if (_catId != null)
            {
                fillTreeView(_catId);
            }
            else if (familyHash != null)
            {
                familyTree.Nodes.Clear();

                fillTreeViewFiltered(filteredFamilies);
            }
        }

        private void FillDataTableFromFamilyIdList(HashSet<ElementId> filteredFamilies)
        {
            // A family id expands to one row per type of the family, a type id gives one row, and
            // any other element kind is skipped. InstanceID is left DBNull on these rows.
            foreach (ElementId id in filteredFamilies)
            {
                ElementId eId = id;
                Element el = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, id);
                if (el is Family)
                {
                    Family f = el as Family;
                    foreach (FamilySymbol fs in f.Symbols())
                    {
                        DataRow drow = DataTable.NewRow();
                        drow["CategoryID"] = fs.Category.Id;
                        drow["CategoryName"] = fs.Category.Name;
                        drow["FamilyID"] = fs.Family.Id;
                        drow["FamilyName"] = fs.Family.Name;
                        drow["TypeID"] = fs.Id;
                        drow["TypeName"] = fs.Name;
                        _dataTable.Rows.Add(drow);
                    }
                }
                else if (el is FamilySymbol)
                {
                    FamilySymbol fs = el as FamilySymbol;
                    DataRow drow = DataTable.NewRow();
                    drow["CategoryID"] = fs.Category.Id;
                    drow["CategoryName"] = fs.Category.Name;
                    drow["FamilyID"] = fs.Family.Id;
                    drow["FamilyName"] = fs.Family.Name;
                    drow["TypeID"] = fs.Id;
                    drow["TypeName"] = fs.Name;
                    _dataTable.Rows.Add(drow);
                }
            }
        }

        /// <summary>
        /// Affects only trees built after the call. The assembly Init overload turns it back on.
        /// </summary>
        public void changeTypeImagesWithAssemblies(bool value)
        {
            changeImage = value;
        }

        /// <summary> Fills the tree view from the data table rows of the given category
        /// </summary>
        /// 
        /// <param name="catId">Category element id</param>
        /// 
        private void fillTreeView(ElementId catId)
        {
            // Rows are grouped by family name and the groups sorted by that name, so families
            // appear alphabetically under the root. Within a family, types keep their table order.
            var matchingRows = from myRow in _dataTable.AsEnumerable()
                               let fs = myRow
                               group myRow by myRow.Field<string>("FamilyName")
                                into g
                               orderby g.Key
                               select g;

            familyTree.Nodes.Clear();
            bool rootNamed = false;
            // The root is created and added even when the table is empty. It is named only from
            // the category of the first type met, so with no rows its text stays unset.
            var rootNode = new TreeNode();
            rootNode.Tag = new TreeNodeTagInfo(catId, null, null);

            foreach (var me in matchingRows)
            {
                // Create the child node
                var myNode = new TreeNode(me.Key.ToString());

                // Create the grandchilds
                FamilySymbol fs = null;
                foreach (DataRow row in me)
                {
                    var TypeTreeNode = new TreeNode(row["TypeName"].ToString());
                    // The column was added as TypeID. The DataRow indexer still finds it because
                    // DataColumnCollection falls back to a case-insensitive name match.
                    ElementId eTypeId = (ElementId)row["TypeId"];
                    Element eType = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eTypeId);

                    if (!rootNamed)
                    {
                        rootNode.Text = eType.Category.Name;
                        rootNamed = true;
                    }
                    fs = eType as FamilySymbol;

                    TreeNodeTagInfo tag = null;

                    // For windows and doors the type's assembly parameter is tried first. Other
                    // categories go straight to the instance fallback below.
                    if (changeImage)
                    {
                        // Search for the assembly image
                        ElementId assemblyId = null;
                        if (catId.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        {
                            assemblyId = GetAssemblyId(eType);
                        }
                        else if (catId.IntegerValue == (int)BuiltInCategory.OST_Doors)
                        {
                            assemblyId = GetAssemblyId(eType);
                        }

                        // try to find assembly based on the instance id's type
                        if (assemblyId == null)
                        {
                            // Only rows from FillDataTableAssemblies carry an InstanceID. The
                            // DBNull check skips the other rows, and any lookup error is
                            // swallowed, leaving the type's own preview.
                            try
                            {
                                if (!(row["InstanceId"] is DBNull))
                                {
                                    ElementId instanceId = (ElementId)row["InstanceId"];
                                    if (instanceId != null)
                                    {
                                        Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, instanceId);
                                        assemblyId = GetAssemblyId(element);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Create tag info
                        if (assemblyId != null)
                        {
                            Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
                            FamilySymbol fsAsm = element as FamilySymbol;
                            // Uses the assembly type's preview in place of this type's own
                            // preview, so both the tree tag and the later list item show the
                            // assembly picture.
                            tag = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"], fsAsm.GetPreviewImage(new Size(128, 128)));
                        }
                        else
                        {
                            tag = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"], fs.GetPreviewImage(new Size(128, 128)));
                        }
                    }
                    else
                    {
                        tag = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"], fs.GetPreviewImage(new Size(128, 128)));
                    }

                    TypeTreeNode.Tag = tag;
                    myNode.Nodes.Add(TypeTreeNode);
                }

                // The family node is tagged with the family id of the group's last type, in the
                // slot that familyTree_AfterSelect reads as TypeId. The family-level listing
                // itself reads only the child nodes' tags.
                myNode.Tag = new TreeNodeTagInfo(catId, fs.Family.Id, null);

                // add child element to root node
                rootNode.Nodes.Add(myNode);
            }
            // add root node to tree view
            familyTree.Nodes.Add(rootNode);

            // select the first element in the tree view 
            if (familyTree.Nodes.Count != 0)
            {
                // Nulling first forces AfterSelect to fire even if the root object was already
                // selected, so the preview list is rebuilt for the new tree.
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = familyTree.Nodes[0];
                ListViewImages.Refresh();
            }
            else
            {
                ListViewImages.Clear();
            }
        }

        /// <summary> Try to get assembly element id from family instance or family symbol</summary>
        /// 
        /// <param name="window"></param>
        /// 
        /// <returns></returns>
        ///
        public ElementId GetAssemblyId(Element window)
        {
            // Reads the assembly parameter on the element and on its type, and returns an id only
            // when exactly one of them is set or both compare equal. Example: instance value 900
            // with type value null returns 900; 900 on both returns 900; 900 and 901 return null,
            // and so do two nulls. For a FamilySymbol both reads hit the same symbol.
            ElementId familyIdOne = null;
            ElementId familyIdTwo = null;
            if (window is FamilyInstance)
            {
                FamilyInstance familyInstance = window as FamilyInstance;
                // A null parameter value casts to a null id. Any value that is not an ElementId
                // makes the cast throw InvalidCastException.
                familyIdOne = (ElementId)familyInstance.GetParameterValue(WindowsAssemblyName.AssemblyParameterName);
                familyIdTwo = (ElementId)familyInstance.Symbol.GetParameterValue(WindowsAssemblyName.AssemblyParameterName);
            }
            else if (window is FamilySymbol)
            {
                familyIdOne = (ElementId)window.GetParameterValue(WindowsAssemblyName.AssemblyParameterName);
                familyIdTwo = (ElementId)((FamilySymbol)window).GetParameterValue(WindowsAssemblyName.AssemblyParameterName);
            }
            if (familyIdOne != null && familyIdTwo == null)
            {
                return familyIdOne;
            }
            else if (familyIdOne == null && familyIdTwo != null)
            {
                return familyIdTwo;
            }
            else if ((familyIdOne != null && familyIdTwo != null))
            {
                if (familyIdOne == familyIdTwo)
                {
                    return familyIdTwo;
                }
            }
            return null;
        }

        private void fillTreeViewFiltered(HashSet<ElementId> filteredFamilies)
        {
            // Any exception ends the build silently and leaves whatever nodes were already added.
            try
            {
                var matchingRows = from e in filteredFamilies
                                   let fs = (CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, e) as FamilySymbol)
                                   where fs != null
                                   group fs by fs.Category.Name
                                   into g
                                   orderby g.Key
                                   select g;
                // Groups the type ids by category name and, inside each category, by family name.
                // Only the branch that handles type ids uses this grouping.
                var matchingRows1 = from e in filteredFamilies
                                    let fs = (CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, e) as FamilySymbol)
                                    where fs != null
                                    group fs by fs.Category.Name
                                    into g
                                    select new { category = g.Key, SubGroups = from h in g group h by h.Family.Name };


                bool outSelect = false;
                // familyHash is read as category ids. For each one, the family ids in
                // filteredFamilies that belong to that category are gathered under one root node,
                // which is created on the first match.
                foreach (ElementId categoryId in familyHash)
                {
                    TreeNode rootNode = null;

                    foreach (ElementId familyId in filteredFamilies)
                    {
                        Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, familyId);
                        if (element is Family)
                        {
                            Family family = element as Family;

                            // Families of other categories are skipped here and picked up in the
                            // pass for their own category.
                            if (family.FamilyCategory.Id == categoryId)
                            {
                                if (rootNode == null)
                                {
                                    rootNode = new TreeNode(family.FamilyCategory.Name);
                                    rootNode.Tag = new TreeNodeTagInfo(categoryId, null, null);
                                }
                                var myNode = new TreeNode(family.Name);
                                foreach (FamilySymbol fs in family.Symbols())
                                {
                                    var TypeTreeNode = new TreeNode(fs.Name);
                                    TreeNodeTagInfo tag;
                                    if (changeImage)
                                    {
                                        ElementId assemblyId = null;
                                        if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Windows)
                                        {
                                            assemblyId = GetAssemblyId(fs);
                                        }
                                        else if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Doors)
                                        {
                                            assemblyId = GetAssemblyId(fs);
                                        }
                                        // Create assembly tag info
                                        if (assemblyId != null)
                                        {
                                            Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
                                            FamilySymbol fsAsm = assemblyElement as FamilySymbol;
                                            tag = new TreeNodeTagInfo(categoryId, fs.Id, fsAsm.GetPreviewImage(new Size(128, 128)));
                                        }
                                        else
                                        {
                                            tag = new TreeNodeTagInfo(categoryId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                        }
                                    }
                                    else
                                    {
                                        tag = new TreeNodeTagInfo(categoryId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                    }
                                    TypeTreeNode.Tag = tag;
                                    myNode.Nodes.Add(TypeTreeNode);
                                }
                                myNode.Tag = new TreeNodeTagInfo(categoryId, family.Id, null);

                                rootNode.Nodes.Add(myNode);
                            }
                        }
                        else if (element is FamilySymbol)
                        {
                            // At the first type id, the whole tree is built from the grouped query
                            // for every category at once. outSelect then stops both loops, so the
                            // per-category pass does not add anything more.
                            foreach (var b in matchingRows1)
                            {
                                rootNode = null;

                                foreach (var c in b.SubGroups)
                                {
                                    TreeNode myNode = null;

                                    FamilySymbol fsy = null;
                                    foreach (FamilySymbol fs in c)
                                    {
                                        if (rootNode == null)
                                        {
                                            rootNode = new TreeNode(fs.Category.Name);
                                            rootNode.Tag = new TreeNodeTagInfo(fs.Category.Id, null, null);
                                        }
                                        if (myNode == null)
                                        {
                                            myNode = new TreeNode(c.Key.ToString());
                                        }
                                        var TypeTreeNode = new TreeNode(fs.Name);

                                        fsy = fs;
                                        TreeNodeTagInfo tag;
                                        if (changeImage)
                                        {
                                            ElementId assemblyId = null;
                                            if (fsy.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                                            {
                                                assemblyId = GetAssemblyId(fs);
                                            }
                                            else if (fsy.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                                            {
                                                assemblyId = GetAssemblyId(fs);
                                            }
                                            // Create assembly tag info
                                            if (assemblyId != null)
                                            {
                                                Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
                                                FamilySymbol fsAsm = assemblyElement as FamilySymbol;
                                                tag = new TreeNodeTagInfo(categoryId, fs.Id, fsAsm.GetPreviewImage(new Size(128, 128)));
                                            }
                                            else
                                            {
                                                tag = new TreeNodeTagInfo(fs.Category.Id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                            }
                                        }
                                        else
                                        {
                                            tag = new TreeNodeTagInfo(fs.Category.Id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                        }
                                        TypeTreeNode.Tag = tag;
                                        myNode.Nodes.Add(TypeTreeNode);
                                        myNode.Tag = new TreeNodeTagInfo(fs.Category.Id, fsy.Family.Id, null);
                                    }
                                    if (myNode != null && myNode.Nodes.Count > 0)
                                    {
                                        rootNode.Nodes.Add(myNode);
                                    }
                                }
                                // A category root is added only after it has received at least one
                                // family node.
                                if (rootNode != null && rootNode.Nodes.Count > 0)
                                {
                                    familyTree.Nodes.Add(rootNode);
                                }
                            }
                            outSelect = true;
                            break;
                        }
                    }
                    if (outSelect)
                    {
                        break;
                    }
                    // A category with no matching family leaves rootNode null and adds nothing.
                    if (rootNode != null)
                    {
                        familyTree.Nodes.Add(rootNode);
                    }
                }

                // select the first element in the tree view
                if (familyTree.Nodes.Count != 0)
                {
                    // Selecting the first root fills the preview list through AfterSelect. With no
                    // roots the list is cleared instead.
                    familyTree.SelectedNode = null;
                    familyTree.SelectedNode = familyTree.Nodes[0];
                    ListViewImages.Refresh();
                }
                else
                {
                    ListViewImages.Clear();
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Builds one root per category id in familyHash straight from the document, without the
        /// data table. It appends to the existing nodes without clearing them.
        /// </summary>
        private void fillTreeView()
        {
            // create all the categories into a tree view
            foreach (ElementId id in familyHash)
            {
                FilteredElementCollector elementSymbols = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> typesOfElementCategories = elementSymbols.OfCategoryId(id).WhereElementIsElementType().ToElements();

                // Categories that have no element types are skipped, so they get no empty root.
                if (typesOfElementCategories.Count == 0)
                {
                    continue;
                }

                var matchingRows = from e in typesOfElementCategories
                                   let fs = e as FamilySymbol
                                   where fs != null
                                   group fs by fs.Family.Name
                                   into g
                                   orderby g.Key
                                   select g;

                // Add root
                var rootNode = new TreeNode(typesOfElementCategories[0].Category.Name);
                rootNode.Tag = new TreeNodeTagInfo(id, null, null);

                // add all types of elements of a category into category node
                foreach (var me in matchingRows)
                {
                    // Create the child node
                    var myNode = new TreeNode(me.Key.ToString());

                    // Create the grandchilds
                    FamilySymbol fs = null;
                    foreach (var row in me)
                    {
                        var TypeTreeNode = new TreeNode(row.Name);
                        fs = row;
                        TreeNodeTagInfo tag;
                        if (changeImage)
                        {
                            ElementId assemblyId = null;
                            if (id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            {
                                assemblyId = GetAssemblyId(row);
                            }
                            else if (id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                            {
                                assemblyId = GetAssemblyId(row);
                            }
                            // Create assembly tag info
                            if (assemblyId != null)
                            {
                                Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
                                FamilySymbol fsAsm = element as FamilySymbol;
                                tag = new TreeNodeTagInfo(id, row.Id, fsAsm.GetPreviewImage(new Size(128, 128)));
                            }
                            else
                            {
                                tag = new TreeNodeTagInfo(id, row.Id, row.GetPreviewImage(new Size(128, 128)));
                            }
                        }
                        else
                        {
                            tag = new TreeNodeTagInfo(id, row.Id, row.GetPreviewImage(new Size(128, 128)));
                        }
                        TypeTreeNode.Tag = tag;
                        myNode.Nodes.Add(TypeTreeNode);
                    }
                    // The family node takes the family id of the group's last type. Every type in
                    // a group comes from a family of that name.
                    myNode.Tag = new TreeNodeTagInfo(id, fs.Family.Id, null);

                    // add child element to root node
                    rootNode.Nodes.Add(myNode);
                }
                // add root node to tree view
                familyTree.Nodes.Add(rootNode);
            }
        }

        /// <summary>
        /// Collects every element type of the category and keeps only the FamilySymbol ones, so
        /// system types in the category add no rows. The tree is not touched here; fillTreeView
        /// builds it from these rows afterwards.
        /// </summary>
        private void FillDataTable(ElementId categoryId)
        {
            FilteredElementCollector elements = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elementFsList = elements.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();

            foreach (Element element in elementFsList)
            {
                if (element is FamilySymbol)
                {
                    FamilySymbol eType = (FamilySymbol)element;
                    DataRow row = DataTable.NewRow();
                    row["CategoryID"] = eType.Category.Id;
                    row["CategoryName"] = eType.Category.Name;
                    row["FamilyID"] = eType.Family.Id;
                    row["FamilyName"] = eType.Family.Name;
                    row["TypeID"] = eType.Id;
                    row["TypeName"] = eType.Name;
                    _dataTable.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Every selected id must name a FamilyInstance, because the cast throws otherwise. Each
        /// selected instance gives its own row, so several instances may share a family.
        /// </summary>
        private void FillDataTableAssemblies(ElementId categoryId, List<int> selectedElementsIds)
        {
            Dictionary<string, FamilyInstance> elementSelected = new Dictionary<string, FamilyInstance>();

            List<Family> windowFams = new List<Family>();
            List<string> windowFamNames = new List<string>();
            List<FamilyInstance> windowFamInstance = new List<FamilyInstance>();

            // Each integer id is resolved in the active document. The direct cast then requires
            // that it names a family instance.
            foreach (int subComponentId in selectedElementsIds)
            {
                Element window = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, subComponentId);
                FamilyInstance fi = (FamilyInstance)window;
                windowFamInstance.Add(fi);
                windowFamNames.Add(fi.Symbol.Name);
                windowFams.Add(fi.Symbol.Family);
            }
            foreach (FamilyInstance window in windowFamInstance)
            {
                // Looks for the family's type whose name equals the instance's type name and stops
                // at the first hit, so each instance adds at most one row.
                KeyValuePair<Family, string> pair_1 = new KeyValuePair<Family, string>(window.Symbol.Family, window.Symbol.Name);
                foreach (FamilySymbol fs in pair_1.Key.Symbols())
                {
                    if (fs.Name == pair_1.Value)
                    {
                        DataRow row = DataTable.NewRow();
                        row["CategoryID"] = fs.Category.Id;
                        row["CategoryName"] = fs.Category.Name;
                        row["FamilyID"] = pair_1.Key.Id;
                        row["FamilyName"] = pair_1.Key.Name;
                        row["TypeID"] = fs.Id;
                        row["TypeName"] = fs.Name;
                        // The instance id lets fillTreeView fall back to the instance's own
                        // assembly parameter.
                        row["InstanceID"] = window.Id;
                        _dataTable.Rows.Add(row);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only families whose name contains the assembly name constant, gathered from the
        /// windows category. The dictionary holds each family once even when many instances and
        /// types point at it. Each type of those families becomes a row in _dataTableAssemblies and
        /// an item in assemblyListView.
        /// </summary>
        private void FillDataTableAssembliesForReplace(ElementId categoryId)
        {
            var wallsPrefix = "";
            var prefix = "";
            // Windows and doors both use WindowsAssemblyName.AssemblyNameConst as the family-name
            // filter.
            if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
                wallsPrefix = WindowsAssemblyName.AssemblyNameConst;
                prefix = WindowsAssemblyName.AssemblyNameConst;
            }
            else if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                wallsPrefix = WindowsAssemblyName.AssemblyNameConst;
                prefix = WindowsAssemblyName.AssemblyNameConst;
            }

            FilteredElementCollector elements = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);

            // No element-type filter is applied, so instances and types both come back. The two
            // branches below read the family from either kind.
            IList<Element> elementIdList = elements.OfCategory(BuiltInCategory.OST_Windows).ToElements();

            // collect the assembly families
            Dictionary<ElementId, Family> all_windowFams = new Dictionary<ElementId, Family>();
            foreach (Element element in elementIdList)
            {
                if (element is FamilyInstance)
                {
                    FamilyInstance window = (FamilyInstance)element;
                    if (isPrefixInStartOfFamilyName(window.Symbol.Family.Name, prefix))
                    {
                        if (!all_windowFams.Keys.Contains(window.Symbol.Family.Id))
                        {
                            all_windowFams.Add(window.Symbol.Family.Id, window.Symbol.Family);
                        }
                    }
                }
                else if (element is FamilySymbol)
                {
                    FamilySymbol window = (FamilySymbol)element;
                    if (isPrefixInStartOfFamilyName(window.Family.Name, prefix))
                    {
                        if (!all_windowFams.Keys.Contains(window.Family.Id))
                        {
                            all_windowFams.Add(window.Family.Id, window.Family);
                        }
                    }
                }
            }

            foreach (KeyValuePair<ElementId, Family> pair_1 in all_windowFams)
            {
                foreach (FamilySymbol fs in pair_1.Value.Symbols())
                {
                    DataRow row = _dataTableAssemblies.NewRow();
                    row["CategoryID"] = fs.Category.Id;
                    row["CategoryName"] = fs.Category.Name;
                    row["FamilyID"] = pair_1.Key;
                    row["FamilyName"] = pair_1.Value.Name;
                    row["TypeID"] = fs.Id;
                    row["TypeName"] = fs.Name;
                    _dataTableAssemblies.Rows.Add(row);

                    ListViewItem item = new ListViewItem();
                    Bitmap fsViewPic = fs.GetPreviewImage(new Size(128, 128));
                    // Substitutes a blank 128 by 128 bitmap when the type has no preview, so every
                    // item has an image under its key.
                    if (fsViewPic == null)
                    {
                        fsViewPic = new Bitmap(128, 128);
                    }
                    // The image key is the type id's integer written as text, and item.ImageKey
                    // uses the same string so the large-icon view can pair them. item.Tag keeps
                    // the ElementId for selection handlers.
                    imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), fsViewPic);
                    Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, fs.Id);
                    FamilySymbol fsAsm = element as FamilySymbol;
                    item.Text = (string)fsAsm.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
                    item.ImageKey = fs.Id.IntegerValue.ToString();
                    item.Tag = fs.Id;
                    assemblyListView.Items.Add(item);
                }
            }
            assemblyListView.Refresh();
        }

        public void FillDataTableAssembliesForReplaceFiltered(HashSet<ElementId> filteredFamilies)
        {
            List<Document> allDocuments = _uiApp.ActiveUIDocument.Document.GetAllDocuments();
            FilteredElementCollector elements = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);

            IList<Element> elementIdList = elements.OfCategory(BuiltInCategory.OST_Windows).ToElements();

            // Clears the table, the image list and the list view first, so each call replaces the
            // assembly choices instead of appending to them.
            _dataTableAssemblies.Clear();
            imageListAssemblies.Images.Clear();
            assemblyListView.Clear();
            foreach (ElementId famid in filteredFamilies)
            {
                Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, famid);
                // A family id expands to all of its types, a type id adds a single item, and any
                // other element kind is skipped.
                if (element is Family)
                {
                    Family family = element as Family;
                    foreach (FamilySymbol fs in family.Symbols())
                    {

                        DataRow row = _dataTableAssemblies.NewRow();
                        row["CategoryID"] = fs.Category.Id;
                        row["CategoryName"] = fs.Category.Name;
                        row["FamilyID"] = family.Id;
                        row["FamilyName"] = family.Name;
                        row["TypeID"] = fs.Id;
                        row["TypeName"] = fs.Name;
                        _dataTableAssemblies.Rows.Add(row);

                        ListViewItem item = new ListViewItem();
                        Bitmap fsViewPic = fs.GetPreviewImage(new Size(128, 128));
                        if (fsViewPic == null)
                        {
                            fsViewPic = new Bitmap(128, 128);
                        }
                        imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), fsViewPic);
                        // The caption comes from the type's name parameter, and the image key
                        // again matches the key under which the preview was stored.
                        item.Text = (string)fs.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
                        item.ImageKey = fs.Id.IntegerValue.ToString();
                        item.Tag = fs.Id;
                        assemblyListView.Items.Add(item);
                    }
                }
                else if (element is FamilySymbol)
                {
                    FamilySymbol window = element as FamilySymbol;

                    DataRow row = _dataTableAssemblies.NewRow();
                    row["CategoryID"] = window.Category.Id;
                    row["CategoryName"] = window.Category.Name;
                    row["FamilyID"] = window.Family.Id;
                    row["FamilyName"] = window.Family.Name;
                    row["TypeID"] = window.Id;
                    row["TypeName"] = window.Name;
                    _dataTableAssemblies.Rows.Add(row);

                    ListViewItem item = new ListViewItem();
                    Bitmap fsViewPic = window.GetPreviewImage(new Size(128, 128));
                    if (fsViewPic == null)
                    {
                        fsViewPic = new Bitmap(128, 128);
                    }
                    imageListAssemblies.Images.Add(window.Id.IntegerValue.ToString(), fsViewPic);
                    item.Text = (string)window.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
                    item.ImageKey = window.Id.IntegerValue.ToString();
                    item.Tag = window.Id;
                    assemblyListView.Items.Add(item);
                }
            }

            assemblyListView.Refresh();
        }

        /// <summary>
        /// Returns true when prefix occurs anywhere in name, not only at its start. The test is
        /// case-sensitive, as string.Contains is.
        /// </summary>
        public bool isPrefixInStartOfFamilyName(string name, string prefix)
        {
            return name.Contains(prefix);
        }

        /// <summary>
        /// Clears the tree, then for each category id builds the root, family and type nodes
        /// directly from the document and appends that category's types to the data table. A
        /// category without element types gets neither a root nor rows. Type tags here always use
        /// the type's own preview, whatever changeImage is set to.
        /// </summary>
        private void FillDataTable(HashSet<ElementId> familiesHash)
        {

            familyTree.Nodes.Clear();

            foreach (ElementId id in familiesHash)
            {
                FilteredElementCollector elementSymbols = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> typesOfElementCategories = elementSymbols.OfCategoryId(id).WhereElementIsElementType().ToElements();

                if (typesOfElementCategories.Count == 0)
                {
                    continue;
                }

                var matchingRows = from e in typesOfElementCategories
                                   let fs = e as FamilySymbol
                                   where fs != null
                                   group fs by fs.Family.Name
                                    into g
                                   orderby g.Key
                                   select g;


                // Add root
                var rootNode = new TreeNode(typesOfElementCategories[0].Category.Name);
                rootNode.Tag = new TreeNodeTagInfo(id, null, null);

                foreach (var me in matchingRows)
                {
                    // Create the child node
                    var myNode = new TreeNode(me.Key.ToString());

                    // Create the grandchilds
                    FamilySymbol fs = null;
                    foreach (var row in me)
                    {
                        var TypeTreeNode = new TreeNode(row.Name);
                        fs = row;

                        {
                            var tag = new TreeNodeTagInfo(id, row.Id, row.GetPreviewImage(new Size(128, 128)));
                            TypeTreeNode.Tag = tag;
                        }

                        myNode.Nodes.Add(TypeTreeNode);
                    }

                    // The family node carries the family id of the group's last type.
                    myNode.Tag = new TreeNodeTagInfo(id, fs.Family.Id, null);

                    // add child element to root node
                    rootNode.Nodes.Add(myNode);
                }
                // add root node to tree view
                familyTree.Nodes.Add(rootNode);

                // The table is filled after the tree with every FamilySymbol of the category, so
                // filters that later rebuild from the table see the same types.
                foreach (Element element in typesOfElementCategories)
                {
                    if (!(element is FamilySymbol))
                    {
                        continue;
                    }
                    FamilySymbol eType = (FamilySymbol)element;
                    DataRow row = this.DataTable.NewRow();
                    row["CategoryID"] = eType.Category.Id;
                    row["CategoryName"] = eType.Category.Name;
                    row["FamilyID"] = eType.Family.Id;
                    row["FamilyName"] = eType.Family.Name;
                    row["TypeID"] = eType.Id;
                    row["TypeName"] = eType.Name;
                    _dataTable.Rows.Add(row);
                }
            }

        }

        /// <summary>
        /// Works like the overload above, except that the tree query keeps only families whose
        /// FamilyPlacementType is in placementTypes. A category in which no family passes still
        /// gets an empty root, and the table rows below ignore the filter.
        /// </summary>
        private void FillDataTable(HashSet<ElementId> familiesHash, List<FamilyPlacementType> placementTypes)
        {
            familyTree.Nodes.Clear();

            foreach (ElementId id in familiesHash)
            {
                FilteredElementCollector elementSymbols = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> typesOfElementCategories = elementSymbols.OfCategoryId(id).WhereElementIsElementType().ToElements();

                if (typesOfElementCategories.Count == 0)
                {
                    continue;
                }

                var matchingRows = from e in typesOfElementCategories
                                   let fs = e as FamilySymbol
                                   where fs != null
                                   where placementTypes.Contains(fs.Family.FamilyPlacementType)
                                   group fs by fs.Family.Name
                                    into g
                                   orderby g.Key
                                   select g;

                // Add root
                var rootNode = new TreeNode(typesOfElementCategories[0].Category.Name);
                rootNode.Tag = new TreeNodeTagInfo(id, null, null);

                foreach (var me in matchingRows)
                {
                    // Create the child node
                    var myNode = new TreeNode(me.Key.ToString());

                    // Create the grandchilds
                    FamilySymbol fs = null;
                    foreach (var row in me)
                    {
                        var TypeTreeNode = new TreeNode(row.Name);
                        fs = row;

                        {
                            var tag = new TreeNodeTagInfo(id, row.Id, row.GetPreviewImage(new Size(128, 128)));
                            TypeTreeNode.Tag = tag;
                        }

                        myNode.Nodes.Add(TypeTreeNode);
                    }

                    myNode.Tag = new TreeNodeTagInfo(id, fs.Family.Id, null);

                    // add child element to root node
                    rootNode.Nodes.Add(myNode);
                }
                // add root node to tree view
                familyTree.Nodes.Add(rootNode);

                foreach (Element element in typesOfElementCategories)
                {
                    if (!(element is FamilySymbol))
                    {
                        continue;
                    }
                    FamilySymbol eType = (FamilySymbol)element;
                    DataRow row = this.DataTable.NewRow();
                    row["CategoryID"] = eType.Category.Id;
                    row["CategoryName"] = eType.Category.Name;
                    row["FamilyID"] = eType.Family.Id;
                    row["FamilyName"] = eType.Family.Name;
                    row["TypeID"] = eType.Id;
                    row["TypeName"] = eType.Name;
                    _dataTable.Rows.Add(row);
                }
            }
        }
        #endregion

        #region Data
        /// <summary>
        /// A one-way switch; nothing in the control sets fsTag back to true.
        /// </summary>
        public void FamilyInstanceTag()
        {
            fsTag = false;
        }
        // Creates the element and assembly data tables
        private void InitDataTable()
        {
            // Both tables are recreated, so any DataTable reference obtained earlier keeps
            // pointing at the old instance. The id columns hold ElementId objects, which is why
            // the readers cast row values back to ElementId.
            _dataTable = new DataTable("Elements");
            _dataTable.Columns.Add("CategoryID", typeof(ElementId));
            _dataTable.Columns.Add("CategoryName", typeof(String));
            _dataTable.Columns.Add("FamilyID", typeof(ElementId));
            _dataTable.Columns.Add("FamilyName", typeof(String));
            _dataTable.Columns.Add("TypeID", typeof(ElementId));
            _dataTable.Columns.Add("TypeName", typeof(String));
            _dataTable.Columns.Add("InstanceID", typeof(ElementId));

            // This table has no InstanceID column, because the assembly tables are filled by type
            // only.
            _dataTableAssemblies = new DataTable("Elements");
            _dataTableAssemblies.Columns.Add("CategoryID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add("CategoryName", typeof(String));
            _dataTableAssemblies.Columns.Add("FamilyID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add("FamilyName", typeof(String));
            _dataTableAssemblies.Columns.Add("TypeID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add("TypeName", typeof(String));
        }

        /// <summary>
        /// For each family in the table, resolves the family from its first row and removes all of
        /// its rows when the family parameter equals parameterValue. parameterValue must box
        /// exactly the type that matches st (double, int or string), or the unboxing cast throws
        /// InvalidCastException. ElementId storage is accepted but leaves the table unchanged.
        /// </summary>
        public void ExcludeCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            // orderby buffers every group before the loop body runs, so rows that
            // removeFamilyFormDataTable deletes during the loop do not disturb this enumeration.
            var matchingRows = from myRow in _dataTable.AsEnumerable()
                               let fs = myRow
                               group myRow by myRow.Field<string>("FamilyName")
                                into g
                               orderby g.Key
                               select g;

            foreach (var me in matchingRows)
            {
                FamilySymbol eType;
                Family fam = null;
                // Only the first row is needed, since every row of a group names a family of the
                // same name.
                foreach (DataRow row in me)
                {
                    ElementId eTypeId = (ElementId)row["TypeId"];
                    Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eTypeId);
                    eType = element as FamilySymbol;
                    fam = eType.Family;
                    break;
                }
                if (fam != null)
                {
                    switch (st)
                    {
                        case StorageType.Double:
                            double prmValue = (double)fam.GetParameterValue(parameter);
                            // Uses exact double equality, so a stored 0.9999 does not match a
                            // parameterValue of 1.0.
                            if (prmValue == (double)parameterValue)
                            {
                                // Each removal rebuilds the whole tree, so removing three families
                                // rebuilds it three times.
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            int hostValue = (int)fam.GetParameterValue(parameter);
                            if (hostValue == (int)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.String:
                            string value = (string)fam.GetParameterValue(parameter);
                            if (value == (string)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the exclude filter: it keeps only families whose parameter equals parameterValue
        /// and removes the rest, under the same casting rules. Afterwards it reapplies the
        /// selection-based expansion, because every removal reset the tree to its root.
        /// </summary>
        public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            var matchingRows = from myRow in _dataTable.AsEnumerable()
                               let fs = myRow
                               group myRow by myRow.Field<string>("FamilyName")
                                into g
                               orderby g.Key
                               select g;

            foreach (var me in matchingRows)
            {
                FamilySymbol eType;
                Family fam = null;
                foreach (DataRow row in me)
                {
                    ElementId eTypeId = (ElementId)row["TypeId"];
                    Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eTypeId);
                    eType = element as FamilySymbol;
                    fam = eType.Family;
                    break;
                }
                if (fam != null)
                {
                    switch (st)
                    {
                        case StorageType.Double:
                            double prmValue = (double)fam.GetParameterValue(parameter);
                            if (prmValue != (double)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            int hostValue = (int)fam.GetParameterValue(parameter);
                            if (hostValue != (int)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.String:
                            string value = (string)fam.GetParameterValue(parameter);
                            if (value != (string)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            ReselectLeavesForWindowsCase();
        }
        #endregion

        /// <summary>
        /// Reads the current Revit selection again, narrows it to type ids and expands the matching
        /// type nodes just as Init does. With no selected instances nothing changes. With instances
        /// but no usable ids, or no matching node, the first root is selected. Every exception is
        /// swallowed.
        /// </summary>
        private void ReselectLeavesForWindowsCase()
        {
            try
            {
                HashSet<int> initialElementIds = null;
                List<Element> initialSelectedElements = null;
                initialSelectedElements = GetElementsFromSelection(initialSelectedElements);
                if (initialSelectedElements != null && initialSelectedElements.Count > 0)
                {
                    initialElementIds = GetElementsTypeIds(initialElementIds, initialSelectedElements);
                    if (familyTree.Nodes.Count > 0)
                    {
                        if (initialElementIds != null && initialElementIds.Count > 0)
                        {
                            // Reset so that only the first matching node across all roots becomes
                            // selected.
                            _nodeSelected = false;
                            foreach (TreeNode nn in familyTree.Nodes)
                            {
                                SetExpandedNode(nn, initialElementIds);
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

        /// <summary> Converts list of elements to the HashSet of their type id's </summary>
        //
        private static HashSet<int> GetElementsTypeIds(HashSet<int> intialElementsTypeId, List<Element> initialSelectedElements)
        {
            // The incoming set is ignored and replaced with a new one. Instances whose Symbol read
            // throws are skipped, and an outer failure returns null. Example: three instances of
            // types 12, 12 and 30 give {12, 30}.
            try
            {
                intialElementsTypeId = new HashSet<int>();
                foreach (Element el in initialSelectedElements)
                {
                    if (el is FamilyInstance)
                    {
                        try
                        {
                            FamilySymbol fs = (el as FamilyInstance).Symbol;
                            if (fs != null && fs.Id != null && !intialElementsTypeId.Contains(fs.Id.IntegerValue))
                            {
                                intialElementsTypeId.Add(fs.Id.IntegerValue);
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

        private List<Element> GetElementsFromSelection(List<Element> initialSelectedElements)
        {
            try
            {
                // Returns the argument unchanged, usually null, when nothing is selected.
                // Otherwise it returns a new list of the selected FamilyInstance elements, which
                // is empty if none of them are instances. Any exception returns null.
                List<Element> selectedElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
                if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && !selectedElements.IsNullOrEmptyIList())
                {
                    initialSelectedElements = new List<Element>();

                    foreach (var initial in selectedElements)
                    {
                        if ((initial != null) && (initial is FamilyInstance))
                        {
                            initialSelectedElements.Add(initial);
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

        private void removeFamilyFormDataTable(Family fam)
        {
            // Rows are collected first and deleted afterwards, because deleting while enumerating
            // Rows would change the collection under the loop.
            List<DataRow> removeList = new List<DataRow>();
            foreach (DataRow row in _dataTable.Rows)
            {
                // FamilyId finds the FamilyID column through the case-insensitive column lookup.
                if ((ElementId)row["FamilyId"] == fam.Id)
                {
                    removeList.Add(row);
                    _dataTable.AcceptChanges();
                }
            }
            foreach (DataRow row in removeList)
            {
                row.Delete();
            }
            // Accepting changes removes the rows marked deleted. fillTreeView reads fields of
            // every row, and reading a row in the Deleted state throws
            // DeletedRowInaccessibleException.
            _dataTable.AcceptChanges();
            // Rebuilds from _catId, which only the single-category Init overloads set.
            fillTreeView(_catId);
        }

        /// <summary>
        /// Returns each windows-category family whose ANALYTICAL_OPENING_PLACEMENT_TYPE family
        /// parameter equals 4, once per family name and in alphabetical order. The cast expects the
        /// parameter value to be an int.
        /// </summary>
        List<Family> getSkylightFamilies()
        {
            FilteredElementCollector elements_Tag = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elementIdList_Tag = elements_Tag.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();

            var matchingRows_Tag = from e in elementIdList_Tag
                                   let fs = e as FamilySymbol
                                   where fs != null
                                   group fs by fs.Family.Name
                                    into g
                                   orderby g.Key
                                   select g;

            List<Family> ffams = new List<Family>();
            foreach (var me in matchingRows_Tag)
            {
                int ff;
                foreach (FamilySymbol fs in me)
                {
                    // The value is read from the family, so every type in a group gives the same
                    // answer. The break adds the family only once.
                    ff = (int)fs.Family.GetParameterValue(BuiltInParameter.ANALYTICAL_OPENING_PLACEMENT_TYPE);
                    if (ff == 4)
                    {
                        ffams.Add(fs.Family);
                        break;
                    }
                }
            }

            return ffams;
        }

        private void FillWithOneFamily(ElementId familyId)
        {
            {
                // familyId is used as a category id for the collector and as the root's tag. Only
                // families whose placement parameter equals 4 become nodes, and the root is
                // appended only when at least one does. The tree is not cleared first.
                FilteredElementCollector elementSymbols = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> typesOfElementCategories = elementSymbols.OfCategoryId(familyId).WhereElementIsElementType().ToElements();

                if (typesOfElementCategories.Count == 0)
                {
                    return;
                }

                var matchingRows = from e in typesOfElementCategories
                                   let fs = e as FamilySymbol
                                   where fs != null
                                   group fs by fs.Family.Name
                                    into g
                                   orderby g.Key
                                   select g;


                // Add root
                var rootNode = new TreeNode(typesOfElementCategories[0].Category.Name);
                rootNode.Tag = new TreeNodeTagInfo(familyId, null, null);
                List<Family> ffams = new List<Family>();
                foreach (var me in matchingRows)
                {
                    int ff;
                    foreach (FamilySymbol fs in me)
                    {
                        ff = (int)fs.Family.GetParameterValue(BuiltInParameter.ANALYTICAL_OPENING_PLACEMENT_TYPE);
                        if (ff == 4)
                        {
                            ffams.Add(fs.Family);
                            break;
                        }
                    }
                }

                if (ffams.Count != 0)
                {
                    foreach (Family f in ffams)
                    {
                        var myNode = new TreeNode(f.Name);
                        foreach (FamilySymbol fs in f.Symbols())
                        {
                            var TypeTreeNode = new TreeNode(fs.Name);
                            // Type tags carry the family id in their first slot, and family nodes
                            // carry null there, unlike the trees built per category.
                            var tag = new TreeNodeTagInfo(f.Id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                            TypeTreeNode.Tag = tag;
                            myNode.Nodes.Add(TypeTreeNode);
                        }
                        myNode.Tag = new TreeNodeTagInfo(null, f.Id, null);

                        rootNode.Nodes.Add(myNode);
                    }

                    // add root node to tree view
                    familyTree.Nodes.Add(rootNode);
                }
            }
        }
        public void excludingSkylights(ElementId categoryId)
        {
            // Builds one root for the category, leaving out every family whose placement parameter
            // equals 4. The root is appended without clearing the roots already present.
            FilteredElementCollector elementSymbols = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> typesOfElementCategories = elementSymbols.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();

            if (typesOfElementCategories.Count == 0)
            {
                return;
            }

            var matchingRows = from e in typesOfElementCategories
                               let fs = e as FamilySymbol
                               where fs != null
                               group fs by fs.Family.Name
                                into g
                               orderby g.Key
                               select g;


            // Add root
            var rootNode = new TreeNode(typesOfElementCategories[0].Category.Name);
            rootNode.Tag = new TreeNodeTagInfo(categoryId, null, null);

            foreach (var me in matchingRows)
            {
                // Create the child node
                var myNode = new TreeNode(me.Key.ToString());
                FamilySymbol fo = null;
                bool skylight = false;
                // Create the grandchilds

                int ff;
                foreach (FamilySymbol fs in me)
                {
                    ff = (int)fs.Family.GetParameterValue(BuiltInParameter.ANALYTICAL_OPENING_PLACEMENT_TYPE);
                    // The check runs per type, but the value comes from the family, so the first
                    // type already decides. Nodes made before the break are discarded together
                    // with myNode.
                    if (ff == 4)
                    {
                        skylight = true;
                        break;

                    }
                    var TypeTreeNode = new TreeNode(fs.Name);
                    fo = fs;
                    var tag = new TreeNodeTagInfo(categoryId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                    TypeTreeNode.Tag = tag;
                    myNode.Nodes.Add(TypeTreeNode);

                }
                if (!skylight)
                {
                    // fo is the last type added. A family that passes the check has at least one
                    // type, since its group is not empty.
                    myNode.Tag = new TreeNodeTagInfo(categoryId, fo.Family.Id, null);

                    // add child element to root node
                    rootNode.Nodes.Add(myNode);
                }

            }
            // add root node to tree view
            familyTree.Nodes.Add(rootNode);
        }

        public void FillWithFamilies(ElementId categoryId, bool showAll)
        {
            // With showAll, builds one root per FillCategories category that has element types;
            // otherwise it builds one root for categoryId. In both cases the roots are appended to
            // the existing tree, and the type tags use each type's own preview, ignoring
            // changeImage.
            if (showAll)
            {
                HashSet<ElementId> hashCats = new HashSet<ElementId>();
                // FillCategories replaces hashCats with its own new set through the ref parameter.
                FillCategories(_uiApp.ActiveUIDocument.Document, ref hashCats);

                foreach (ElementId id in hashCats)
                {
                    FilteredElementCollector elementSymbols = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                    IList<Element> typesOfElementCategories = elementSymbols.OfCategoryId(id).WhereElementIsElementType().ToElements();

                    if (typesOfElementCategories.Count == 0)
                    {
                        continue;
                    }

                    var matchingRows = from e in typesOfElementCategories
                                       let fs = e as FamilySymbol
                                       where fs != null
                                       group fs by fs.Family.Name
                                        into g
                                       orderby g.Key
                                       select g;

                    // Add root
                    var rootNode = new TreeNode(typesOfElementCategories[0].Category.Name);
                    rootNode.Tag = new TreeNodeTagInfo(id, null, null);

                    foreach (var me in matchingRows)
                    {
                        // Create the child node
                        var myNode = new TreeNode(me.Key.ToString());

                        // Create the grandchilds
                        FamilySymbol fe = null;
                        foreach (var fs in me)
                        {
                            var TypeTreeNode = new TreeNode(fs.Name);
                            fe = fs;
                            var tag = new TreeNodeTagInfo(id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                            TypeTreeNode.Tag = tag;
                            myNode.Nodes.Add(TypeTreeNode);
                        }

                        myNode.Tag = new TreeNodeTagInfo(id, fe.Family.Id, null);

                        rootNode.Nodes.Add(myNode);
                    }
                    // add root node to tree view
                    familyTree.Nodes.Add(rootNode);
                }
            }
            else
            {
                // Only 1 Category 
                FilteredElementCollector elementSymbols = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> typesOfElementCategories = elementSymbols.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();

                if (typesOfElementCategories.Count == 0)
                {
                    return;
                }

                var matchingRows = from e in typesOfElementCategories
                                   let fs = e as FamilySymbol
                                   where fs != null
                                   group fs by fs.Family.Name
                                    into g
                                   orderby g.Key
                                   select g;


                // Add root
                var rootNode = new TreeNode(typesOfElementCategories[0].Category.Name);
                rootNode.Tag = new TreeNodeTagInfo(categoryId, null, null);

                foreach (var me in matchingRows)
                {
                    // Create the child node
                    var myNode = new TreeNode(me.Key.ToString());

                    // Create the grandchilds
                    FamilySymbol fe = null;
                    foreach (var fs in me)
                    {
                        var TypeTreeNode = new TreeNode(fs.Name);
                        fe = fs;
                        var tag = new TreeNodeTagInfo(categoryId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                        TypeTreeNode.Tag = tag;
                        myNode.Nodes.Add(TypeTreeNode);
                    }

                    myNode.Tag = new TreeNodeTagInfo(categoryId, fe.Family.Id, null);

                    rootNode.Nodes.Add(myNode);
                }
                // add root node to tree view
                familyTree.Nodes.Add(rootNode);
            }
        }
        #region Events
        private void familyTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The node level chooses the listing: level 0 is a category root and shows every type
            // under it, level 1 is a family and shows its types, and level 2 is a single type.
            // Untagged nodes are ignored, and the cast throws if a Tag holds any other type.
            TreeNodeTagInfo teg = (TreeNodeTagInfo)e.Node.Tag;
            if (teg == null)
            {
                return;
            }
            if (e.Node.Level == 0)
            {
                ListViewImages.Clear();
                ListViewImages.Scrollable = true;
                addCategoryImagesToListView(teg.CategoryId, e.Node);
                ListViewImages.Refresh();
            }

            if (e.Node.Level == 1)
            {
                ListViewImages.Clear();
                // On family nodes teg.TypeId holds the family id. The listing itself works from
                // the node's child tags.
                addTypeImagesToListView(teg.TypeId, e.Node);
            }

            if (e.Node.Level == 2)
            {
                ListViewImages.Clear();
                addCTypeImagesToListView(teg.TypeId);
            }

        }

        /// <summary> Adds all type images to ListView controls ImageList </summary>
        /// 
        /// <param name="catId"> Category element id </param>
        /// 
        /// <param name="rootNode"> Category tree node </param>
        private void addCategoryImagesToListView(ElementId catId, TreeNode rootNode)
        {
            List<ListViewItem> items = new List<ListViewItem>();

            foreach (TreeNode group in rootNode.Nodes)
            {
                foreach (TreeNode typeNode in group.Nodes)
                {
                    TreeNodeTagInfo tagInfo = (TreeNodeTagInfo)typeNode.Tag;
                    // Stores the blank bitmap back into the tag, so this type shows the same
                    // placeholder now and on every later selection.
                    if (tagInfo.PreviewImage == null)
                    {
                        tagInfo.PreviewImage = new Bitmap(128, 128);
                    }
                    var item = new ListViewItem();

                    // The image and the item share the key made from the type id's integer, which
                    // is how the large-icon view pairs them.
                    ImageListImagesLarge.Images.Add(tagInfo.TypeId.IntegerValue.ToString(), tagInfo.PreviewImage);
                    Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, tagInfo.TypeId);
                    FamilySymbol fs = element as FamilySymbol;
                    item.Text = (string)fs.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
                    if (assemblys)
                    {
                        // In assembly mode the caption becomes the type name, a slash separator
                        // and the type's width-by-height. On a new line follow the assembly family
                        // name and its size, for example name / 1200x900, then assembly family :
                        // 1200x1400.
                        string name2nd_1 = " / " + getWxH(fs);
                        item.Text += name2nd_1;

                        ElementId assemblyId = GetAssemblyId(fs);
                        if (assemblyId != null)
                        {
                            Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
                            FamilySymbol fsAsm = assemblyElement as FamilySymbol;
                            item.Text += "\n" + fsAsm.Family.Name + " : " + getWxH(fsAsm);
                        }
                    }
                    item.ImageKey = tagInfo.TypeId.IntegerValue.ToString();
                    if (fsTag)
                    {
                        item.Tag = tagInfo.TypeId;
                    }
                    else
                    {
                        item.Tag = element.Id;
                    }
                    items.Add(item);
                }
            }

            if (items != null)
            {
                this.ListViewImages.Items.AddRange(items.ToArray());
            }
            if (this.ListViewImages.Items.Count >= 1)
            {
                // Selecting the first item raises SelectedIndexChanged, so the selection handler
                // and any subscribers run for it at once.
                this.ListViewImages.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Returns a slash separator followed by the assembly type's size text from
        /// FormatDefaultName. It returns an empty string when no assembly id resolves or the
        /// assembly element is not a FamilySymbol.
        /// </summary>
        private string GetAssemblysWidthHeightAsString(FamilySymbol fs)
        {
            string getAssemblysWidthHeightAsString = string.Empty;
            ElementId assemblyId = GetAssemblyId(fs);
            if (assemblyId != null)
            {
                ElementId assemblyElementId = GetAssemblyId(fs);
                Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyElementId);
                if (assemblyElement is FamilySymbol)
                {
                    FamilySymbol fsAsm = assemblyElement as FamilySymbol;
                    string result = FormatDefaultName(fsAsm);
                    getAssemblysWidthHeightAsString = " / " + result;
                }
            }
            return getAssemblysWidthHeightAsString;
        }

        /// <summary> Adds all type images of the currently selected family to the image display</summary>
        /// 
        /// <param name="elementId"> element id of the currently selected family </param>
        ///
        /// <param name="rootNode"> family tree node </param>

        private void addTypeImagesToListView(ElementId elementId, TreeNode rootNode)
        {
            List<ListViewItem> items = new List<ListViewItem>();

            // Each child tag supplies the type id and the preview. Captions and item tags follow
            // the same rules as in the category listing.
            foreach (TreeNode typeNode in rootNode.Nodes)
            {
                TreeNodeTagInfo typeTagInfo = (TreeNodeTagInfo)typeNode.Tag;
                if (typeTagInfo.PreviewImage == null)
                {
                    typeTagInfo.PreviewImage = new Bitmap(128, 128);
                }
                var item = new ListViewItem();

                ImageListImagesLarge.Images.Add(typeTagInfo.TypeId.IntegerValue.ToString(), typeTagInfo.PreviewImage);
                Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, typeTagInfo.TypeId);
                FamilySymbol fs = element as FamilySymbol;
                item.Text = (string)fs.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
                if (assemblys)
                {
                    string name2nd_1 = " / " + getWxH(fs);
                    item.Text += name2nd_1;

                    ElementId assemblyId = GetAssemblyId(fs);
                    if (assemblyId != null)
                    {
                        Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
                        FamilySymbol fsAsm = assemblyElement as FamilySymbol;
                        item.Text += "\n" + fsAsm.Family.Name + " : " + getWxH(fsAsm);
                    }
                }
                item.ImageKey = typeTagInfo.TypeId.IntegerValue.ToString();
                if (fsTag)
                {
                    item.Tag = typeTagInfo.TypeId;
                }
                else
                {
                    item.Tag = element.Id;
                }
                items.Add(item);
            }

            if (items != null)
            {
                this.ListViewImages.Items.AddRange(items.ToArray());
            }
            if (this.ListViewImages.Items.Count >= 1)
            {
                this.ListViewImages.Items[0].Selected = true;
            }
        }

        private void addTypeImagesToListView(ElementId elementId)
        {
            // The direct cast requires that elementId names a Family. With onlyOne set, only the
            // types whose name equals oneElementName are listed, and they are tagged only while
            // fsTag is true. Otherwise every type of the family is listed and tagged with its id.
            Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elementId);
            Family fam = (Family)element;

            if (onlyOne)	// add one family element in the tree
            {
                foreach (FamilySymbol fs in fam.Symbols())
                {
                    if (fs.Name == oneElementName)
                    {
                        // GetPreviewImage can return null, and the blank 128 by 128 bitmap keeps
                        // the item's image key valid.
                        Bitmap bmp = fs.GetPreviewImage(new Size(128, 128));
                        if (bmp == null)
                        {
                            bmp = new Bitmap(128, 128);
                        }
                        ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), bmp);
                        ListViewItem item = new ListViewItem();
                        item.Name = fs.Name;
                        item.Text = (string)fs.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
                        item.ImageKey = fs.Id.IntegerValue.ToString();
                        if (fsTag)
                        {
                            item.Tag = fs.Id;
                        }

                        ListViewImages.Items.Add(item);
                    }
                }
            }
            else
            {
                foreach (FamilySymbol fs in fam.Symbols())
                {
                    Bitmap bmp = fs.GetPreviewImage(new Size(128, 128));
                    if (bmp == null)
                    {
                        bmp = new Bitmap(128, 128);
                    }
                    ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), bmp);
                    ListViewItem item = new ListViewItem();
                    item.Name = fs.Name;
                    item.Text = (string)fs.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
                    item.ImageKey = fs.Id.IntegerValue.ToString();
                    item.Tag = fs.Id;
                    ListViewImages.Items.Add(item);
                }

            }

            if (this.ListViewImages.Items.Count >= 1)
            {
                this.ListViewImages.Items[0].Selected = true;
            }
        }

        private void addCTypeImagesToListView(ElementId elementId)
        {
            Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elementId);
            // The direct cast requires that the id names a FamilySymbol.
            FamilySymbol fs = (FamilySymbol)element;

            Bitmap bmp = fs.GetPreviewImage(new Size(128, 128));
            if (bmp == null)
            {
                bmp = new Bitmap(128, 128);
            }
            ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), bmp);
            ListViewItem item = new ListViewItem();
            item.Name = fs.Name;
            item.Text = (string)fs.GetParameterValue(BuiltInParameter.SYMBOL_NAME_PARAM);
            if (assemblys)
            {
                string name2nd_1 = " / " + getWxH(fs);
                item.Text += name2nd_1;

                ElementId assemblyId = GetAssemblyId(fs);
                if (assemblyId != null)
                {
                    Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
                    FamilySymbol fsAsm = assemblyElement as FamilySymbol;
                    item.Text += "\n" + fsAsm.Family.Name + " : " + getWxH(fsAsm);
                }
            }
            item.ImageKey = fs.Id.IntegerValue.ToString();
            if (fsTag)
            {
                item.Tag = fs.Id;
            }
            else
            {
                item.Tag = element.Id;
            }
            item.UseItemStyleForSubItems = false;
            // The white-on-blue colours apply only because UseItemStyleForSubItems is false. In
            // the large-icon view sub-items are not drawn.
            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "subitem", Color.White, Color.Blue, item.Font));
            ListViewImages.Items.Add(item);
            // Selecting and focusing the only item fires SelectedIndexChanged and moves keyboard
            // focus to the list.
            ListViewImages.Items[0].Selected = true;
            ListViewImages.Items[0].Focused = true;
            ListViewImages.Focus();
        }
        #endregion

        #region GET_INFO

        private void ListViewImages_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            // MultiSelect is off, so a count of 1 means a real selection. A count of 0, seen while
            // the selection changes or the list is cleared, is ignored. The item Tag must hold the
            // ElementId of a family type.
            if (this.ListViewImages.SelectedItems.Count == 1)
            {
                selectedElementId = (ElementId)this.ListViewImages.SelectedItems[0].Tag;
                Element element = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, selectedElementId);
                FamilySymbol fs = element as FamilySymbol;
                // Reads a parameter named assembly on the type and passes the resulting id to
                // selectAssemblyInListView.
                ElementId assemblyId = (ElementId)fs.GetParameterValue("assembly");
                selectAssemblyInListView(assemblyId);
            }

        }

        private void selectAssemblyInListView(ElementId assemblyId)
        {

        }

        #endregion

        public void setSplitterDistance(int dist)
        {
            // Panel1 is the fixed panel, so this width is kept when the control resizes. A host
            // can save it with getSplitterDistance and restore it here.
            this.splitContainer1.SplitterDistance = dist;
        }

        public int getSplitterDistance()
        {
            return this.splitContainer1.SplitterDistance;
        }

        #region CALLBACKS

        public void okButtonCallback(EventHandler handler)
        {
            _handler = handler;
        }

        public void selectedItemChangedCallBack(EventHandler handler)
        {
            // Each call adds another subscription, so registering the same handler twice makes it
            // run twice per change.
            ListViewImages.SelectedIndexChanged += handler;
        }

        public void selectedItemAssemblyChangedCallBack(EventHandler handler)
        {
            // Subscribes to the same assemblyListView event as AssemblySelectionChangedCallback
            // does.
            this.assemblyListView.SelectedIndexChanged += handler;
        }


        public void treeAfterSelectCallBack(EventHandler handler)
        {
            // Wraps the EventHandler in a TreeViewEventHandler, which delegate parameter
            // contravariance allows, and the handler receives the TreeViewEventArgs typed as
            // EventArgs. Removing it later would need this same wrapper instance.
            familyTree.AfterSelect += new TreeViewEventHandler(handler);
        }

        public void AssemblySelectionChangedCallback(EventHandler handler)
        {
            assemblyListView.SelectedIndexChanged += handler;
        }
        #endregion

        private static void FillCategories(Document oDocument, ref HashSet<ElementId> familyHash)
        {
            // The ref parameter is replaced with a new set, so whatever the caller passed is
            // discarded. Each id comes from the document's category settings, and the set feeds
            // FillWithFamilies when showAll is true.
            Categories categories = oDocument.Settings.Categories;
            Category cat = null;
            familyHash = new HashSet<ElementId>();
            cat = categories.get_Item(BuiltInCategory.OST_DuctTerminal);
            familyHash.Add(cat.Id);
            cat = categories.get_Item((BuiltInCategory)(-2005301));
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_CableTrayFitting);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Casework);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Columns);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_CommunicationDevices);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_ConduitFitting);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_DataDevices);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Doors);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_DuctAccessory);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_DuctFitting);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_ElectricalEquipment);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_ElectricalFixtures);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Entourage);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_FireAlarmDevices);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Furniture);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_FurnitureSystems);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_GenericModel);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_LightingDevices);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_LightingFixtures);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Mass);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_MechanicalEquipment);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_NurseCallDevices);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Parking);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_PipeAccessory);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_PipeFitting);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Planting);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_PlumbingFixtures);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_SecurityDevices);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Site);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_SpecialityEquipment);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Sprinklers);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_StructuralColumns);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_StructConnections);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_StructuralFoundation);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_StructuralFraming);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_StructuralStiffener);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_TelephoneDevices);
            familyHash.Add(cat.Id);
            cat = categories.get_Item(BuiltInCategory.OST_Windows);
            familyHash.Add(cat.Id);
        }

        private void assemblyListView_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private string FormatDefaultName(FamilySymbol elementFs)
        {
            // Builds a size caption from the type's width and height value strings, copying the
            // decoration around the separator from the type name. Example: for type name 900 x
            // 1200 mm with value strings 900.0 and 1200.0, first is a space, the separator is x
            // and second is " mm", so the result is 900 x 1200 mm.
            string first = String.Empty;
            string second = String.Empty;
            string middle = String.Empty;

            double width = (double)elementFs.GetParameter(BuiltInParameter.FURNITURE_WIDTH).AsDouble();
            double height = (double)elementFs.GetParameter(BuiltInParameter.FURNITURE_HEIGHT).AsDouble();
            string widthStr = elementFs.GetParameter(BuiltInParameter.FURNITURE_WIDTH).AsValueString();
            string heightStr = elementFs.GetParameter(BuiltInParameter.FURNITURE_HEIGHT).AsValueString();

            getWithoutEmptyDecimals(width, height, ref widthStr, ref heightStr);
            findUnitNameAddin(elementFs.Name, ref first, ref second, ref middle);

            string result = String.Empty;

            // When the type name gives no separator, x is used.
            if(middle == "")
            {
                middle = "x";
            }
            if (first.Length > 0)
            {
                // Text before the separator that is only whitespace collapses to a single space,
                // which is then placed on both sides of the separator. Any other text has its
                // spaces removed and goes only before the separator. Example: for 2'x2' first is
                // ', which gives width'xheight'.
                first = first.Replace(" ", "");
                if (first == "")
                {
                    first = " ";
                }
            }
            if (first == " ")
            {
                result = widthStr + first + middle + first + heightStr + second;
            }
            else
            {
                result = widthStr + first  + middle + heightStr + second;
            }

            return result;
        }

        /// <summary> Splits a type name such as 2'x2' into the text around the separator and the separator itself</summary>
        public static void findUnitNameAddin(string input, ref string first, ref string second, ref string separatorX)
        {
            // The greedy first group runs up to the last x or X that is followed by digits. Only
            // the last match's groups are kept, and with no match the ref values stay as passed.
            // Example: 900 x 1200 mm gives first as a space, separator x and second as " mm".
            System.Text.RegularExpressions.Regex rxinput = new System.Text.RegularExpressions.Regex("(\\d+)(?<first>(.*)(\\s*))((?<separator>[xX]))(\\s*)(\\d+)(?<second>(.*)(\\s*)(\\w*))");
            System.Text.RegularExpressions.MatchCollection matches2 = rxinput.Matches(input);

            foreach (System.Text.RegularExpressions.Match _Match2 in matches2)
            {
                first = _Match2.Groups["first"].Value;
                second = _Match2.Groups["second"].Value;
                separatorX = _Match2.Groups["separator"].Value;
            }
        }

        // width and height string representation parameters from element parameters
        public void getWithoutEmptyDecimals(double number1, double number2, ref string stringNumber1, ref string stringNumber2)
        {
            string elementValueStr1 = number1.ToString();
            string elementValueStr2 = number2.ToString();
            int stopInd = elementValueStr1.Length;
            int stopInd2 = elementValueStr2.Length;
            int firstCount = elementValueStr1.Length;
            int secondCount = elementValueStr2.Length;
            // Cuts both strings at their last comma when both contain one, otherwise at their last
            // period when both contain one, and otherwise leaves them as they are. Example: 1200.0
            // and 900.0 become 1200 and 900, but if only one of the two strings has a period,
            // neither is changed.
            stopInd = stringNumber1.LastIndexOf(",");
            stopInd2 = stringNumber2.LastIndexOf(",");
            firstCount = stringNumber1.LastIndexOf(".");
            secondCount = stringNumber2.LastIndexOf(".");
            if ((stopInd != -1) && (stopInd2 != -1))
            {
                stringNumber1 = stringNumber1.Substring(0, stopInd);
                stringNumber2 = stringNumber2.Substring(0, stopInd2);
            }
            else if ((firstCount != -1) && (secondCount != -1))
            {
                stringNumber1 = stringNumber1.Substring(0, firstCount);
                stringNumber2 = stringNumber2.Substring(0, secondCount);
            }
        }

        public string getWxH(Element windowElement)
        {
            // Takes the size from the element itself and falls back to its type's values when the
            // element reports zero for both width and height. Example: an instance with width and
            // height 0 shows its type's size, while a type passed in reads both sets of values
            // from itself.
            FamilySymbol fs = null;

            if (windowElement is FamilySymbol)
            {
                fs = (FamilySymbol)windowElement;
            }
            // The element must be a FamilySymbol or a FamilyInstance, so that fs is set before the
            // type reads below.
            if (windowElement is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)windowElement;
                fs = fi.Symbol;
            }

            double width = (double)windowElement.GetParameterValue(BuiltInParameter.FURNITURE_WIDTH);
            double height = (double)windowElement.GetParameterValue(BuiltInParameter.FURNITURE_HEIGHT);
            double widthType = (double)fs.GetParameterValue(BuiltInParameter.FURNITURE_WIDTH);
            double heightType = (double)fs.GetParameterValue(BuiltInParameter.FURNITURE_HEIGHT);

            double w, h;
            if ((width == 0) && (height == 0))
            {
                w = widthType;
                h = heightType;
            }
            else
            {
                w = width;
                h = height;
            }
            string strw = windowElement.GetParameter(BuiltInParameter.FURNITURE_WIDTH).AsValueString();
            string strh = windowElement.GetParameter(BuiltInParameter.FURNITURE_HEIGHT).AsValueString();

            string strwType = fs.GetParameter(BuiltInParameter.FURNITURE_WIDTH).AsValueString();
            string strhType = fs.GetParameter(BuiltInParameter.FURNITURE_HEIGHT).AsValueString();

            string sw, sh;
            // The text fallback is chosen separately from the numeric one, by matching the width
            // text against 0.0 or 0,0 so that both decimal separators are covered.
            if ((strw == "0.0") || (strw == "0,0"))
            {
                sw = strwType;
                sh = strhType;
            }
            else
            {
                sw = strw;
                sh = strh;
            }

            getWithoutEmptyDecimals(w, h, ref sw, ref sh);

            // The result is width, x and height, for example 1200x900 once the trailing decimals
            // are cut.
            return sw + "x" + sh;
        }
        private void ListViewImages_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Forwards the drag only when a subscriber exists.
            if (DragDropEvent != null)
                DragDropEvent(sender, e);
        }

        public void SetReselectLeavesForWindowsCase(bool p)
        {
            // Must be called before the HashSet Init overloads to take effect; the
            // filtered-families Init reselects regardless of this flag.
            _reselectLeavesForWindowsCase = p;
        }
    }
}
