/*
 * Builds a tree of Revit element types and a large-icon preview list for one or more categories of
 * the active document, with an optional list of assembly candidates below the previews. Each Init
 * overload resets both DataTables, stores the UIApplication, and then fills the tables and the
 * tree from collectors, from a set of category ids or from explicit type ids. Every tree node
 * carries a TreeNodeTagInfo holding a category id, an id slot and a 128×128 preview. Selecting a
 * node fills ListViewImages from those tags, and selecting an item caches its Tag in
 * selectedElementId. Filter methods delete rows and rebuild the tree, and a reselect pass expands
 * and selects the nodes whose types match the current Revit selection.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.ElementExtentions;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class ElementTypeBrowserControl1 : UserControl
    {
        public static SearchRequestManager _searchRequest;
        /// <summary>
        /// Set by every Init overload. Every collector and GetElement call reaches the active
        /// document through it, so it must be set before any fill or tree-building method runs.
        /// </summary>
        private UIApplication _uiApp = null;
        /// <summary>
        /// Set of category ids given to the set-based Init overloads. fillTreeView() and
        /// fillTreeViewFilteredElementTypes iterate it, and SetFilteredElementTypes rebuilds the
        /// tree only when it is non-null.
        /// </summary>
        HashSet<ElementId> familyHash = null;
        /// <summary>
        /// Id taken from the Tag of the single selected preview item. It keeps its last value when
        /// the selection becomes empty.
        /// </summary>
        ElementId selectedElementId = null;
        List<int> _curtainWallIds;
        bool onlyOneFamily = false;
        bool onlySkylight = false;
        bool showAllFamilySymbols = false;
        /// <summary>
        /// With onlyOne true, the family overload of addTypeImagesToListView lists only symbols
        /// whose Name equals oneElementName. With onlyOne false it lists every symbol of the
        /// family.
        /// </summary>
        bool onlyOne = true;
        string oneElementName = "";
        /// <summary>
        /// Cleared by FamilyInstanceTag. It chooses which id a list item's Tag receives. In the
        /// family overload of addTypeImagesToListView, a false value leaves the item without any
        /// Tag.
        /// </summary>
        bool fsTag = true;
        /// <summary>
        /// When true, tree builders replace a window or door type's preview with the preview of the
        /// symbol its assembly parameter points to. changeTypeImagesWithAssemblies sets it, and the
        /// assembly Init overload forces it to true.
        /// </summary>
        bool changeImage = true;
        /// <summary>
        /// Set only by the assembly Init overload. When true, list labels get ' / WxH' and, if an
        /// assembly is found, a second line with the assembly family name and its size.
        /// </summary>
        bool assemblys = false;
        private System.Windows.Forms.Form _BIDForm;
        private EventHandler _handler;
        /// <summary>
        /// Category that removeFamilyFormDataTable passes to fillTreeView when it rebuilds the
        /// tree. Only the Init overloads that take a single category id set it.
        /// </summary>
        private ElementId _catId;
        /// <summary>
        /// _dataTable holds one row per type shown in the tree, and _dataTableAssemblies holds the
        /// candidate assembly types. InitDataTable replaces both with new instances.
        /// </summary>
        private DataTable _dataTable;
        private DataTable _dataTableAssemblies;
        /// <summary>
        /// When true, Init with a category set reselects tree nodes from the current Revit
        /// selection. SetReselectLeavesForWindowsCase has to change it before that Init call for
        /// the change to matter.
        /// </summary>
        private bool _reselectLeavesForWindowsCase = true;
        /// <summary>
        /// Raised with the list view as sender and its ItemDragEventArgs whenever an item drag
        /// starts in ListViewImages.
        /// </summary>
        public event EventHandler DragDropEvent;
        /// <summary>
        /// Shared by SetExpandedNode across a whole tree walk, so that only the first matching node
        /// becomes selected. Callers reset it to false before each walk.
        /// </summary>
        private bool _nodeSelected = false;

        /// <summary>
        /// InitializeComponent gives tableLayoutPanel3's second row an absolute height of 0 and
        /// gives assemblyListView a zero size, which keeps it out of view. This method swaps the
        /// row styles: the preview list keeps a fixed 210 pixels, and the docked assembly list
        /// takes the remaining height. With the 447-pixel initial height, that leaves roughly 237
        /// pixels for it.
        /// </summary>
        public void AssemblyWindowVisible()
        {
            assemblyListView.Dock = DockStyle.Fill;
            var newRowStyle1 = new RowStyle(SizeType.Absolute, 210);
            var newRowStyle2 = new RowStyle(SizeType.Percent, 100F);
            var rowStyle1 = tableLayoutPanel3.RowStyles[0];
            var rowStyle2 = tableLayoutPanel3.RowStyles[1];
            tableLayoutPanel3.RowStyles[0] = newRowStyle1;
            tableLayoutPanel3.RowStyles[1] = newRowStyle2;
            
            Refresh(); //вывод на экран добавленной строки assemblyListView
        }

        /// <summary>
        /// Returns the live table that the fill methods write into. Each Init creates a new table,
        /// so a reference read before Init does not see later rows. An assigned table must have the
        /// same column names, or the row assignments throw.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; }
        }

        public bool ShowAllFamilySymbols
        {
            get { return showAllFamilySymbols; }
            // Clears the preview list, then sets SelectedNode to null and back to the same node.
            // The round trip changes the selection twice, so AfterSelect fires again and refills
            // ListViewImages. If no node was selected, the list stays empty.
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

        public ElementTypeBrowserControl1()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Fills the table and the family-grouped tree for one category, then chooses which node to
        /// show. The initial elements come from the caller or, when the caller passes null, from
        /// the FamilyInstances in the current Revit selection. Their symbol ids decide which type
        /// nodes are expanded and selected, and the first root node is the fallback.
        /// </summary>
        public void Init(UIApplication uiApp, ElementId categoryId, List<Element> initialSelectedElements = null)
        {
            //initatial elementId for expanding nodes
            InitDataTable();
            HashSet<int> intialElementsTypeId = null;
            // The selection is read before uiApp is checked for null, and any exception in this
            // block is swallowed. The method then continues with whatever initialSelectedElements
            // holds, which may be the caller's value or null.
            try
            {                
                List<Element> currentSelectionElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                if (initialSelectedElements == null && uiApp != null
                    && uiApp != null
                    && uiApp.ActiveUIDocument != null
                    && !currentSelectionElements.IsNullOrEmptyIList())
                {
                    initialSelectedElements = new List<Element>();
                    foreach (Element initialElement in currentSelectionElements)
                    {
                        if (initialElement != null)
                        {
                            // Only family instances are kept, because only they have a Symbol
                            // whose id can be matched against the type nodes.
                            if (initialElement is FamilyInstance)
                            {
                                initialSelectedElements.Add(initialElement);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            if (initialSelectedElements != null && initialSelectedElements.Count > 0)
            {
                intialElementsTypeId = new HashSet<int>();
                foreach (Element initialElement in initialSelectedElements)
                {
                    if (initialElement is FamilyInstance)
                    {
                        try
                        {
                            FamilySymbol initialFamilySymbol = ((FamilyInstance)initialElement).Symbol;
                            // Type ids are stored as IntegerValue in a set, so several selected
                            // instances of one type give a single entry. For example, instances of
                            // types 501, 501 and 502 give {501, 502}. Failures for one element are
                            // skipped.
                            if (initialFamilySymbol != null && initialFamilySymbol.Id != null && !intialElementsTypeId.Contains(initialFamilySymbol.Id.IntegerValue))
                            {
                                intialElementsTypeId.Add(initialFamilySymbol.Id.IntegerValue);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            //end initatial elementId for expanding nodes
            _catId = categoryId;
            // _uiApp must be assigned before FillDataTable and fillTreeView, because both read the
            // active document through it.
            _uiApp = uiApp;
            FillDataTable(categoryId);
            // fillTreeView already selects the root node. The code below may then move the
            // selection to a matching type node.
            fillTreeView(categoryId);
            // initatial elementId for expanding nodes
            _nodeSelected = false;
            // Falls back to the root node when there is nothing to match, for example when the
            // selection held only non-family elements.
            if (initialSelectedElements == null || initialSelectedElements.Count == 0 || intialElementsTypeId == null || intialElementsTypeId.Count == 0)
            {
                SelectFirstNode();
            }
            else
            {
                if (familyTree.Nodes.Count > 0)
                {
                    // Every root is walked recursively. All matching nodes and their ancestors are
                    // expanded, and the first match in depth-first order becomes the selected
                    // node.
                    foreach (TreeNode fNode in familyTree.Nodes)
                    {
                        SetExpandedNode(fNode, intialElementsTypeId);
                    }
                    if (!_nodeSelected)
                    {
                        SelectFirstNode();
                    }
                }
            }
            //end intatial elementId for expanding nodes
        }

        /// <summary>
        /// Selects and expands the first root node, which fires AfterSelect and fills the preview
        /// list. On an empty tree it does nothing.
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
        /// Walks the tree depth-first in pre-order. It expands every node whose tag's TypeId is in
        /// the set, expands all of that node's ancestors up to the root, and selects only the first
        /// match, using _nodeSelected as the shared flag. Family nodes are tested as well, since
        /// their tag keeps the family id in the TypeId slot.
        /// </summary>
        private void SetExpandedNode(TreeNode node, HashSet<int> intialElementsTypeId)
        {
            if (node != null)
            {
                if (node.Tag != null)
                {
                    try
                    {
                        // Tags of another type become null through the as-cast and are skipped.
                        // Any exception while matching is swallowed, so the walk still goes on
                        // into the children.
                        TreeNodeTagInfo ti = node.Tag as TreeNodeTagInfo;
                        if (ti != null && ti.TypeId != null && intialElementsTypeId.Contains(ti.TypeId.IntegerValue))
                        {
                            node.Expand();
                            if (!_nodeSelected)
                            {
                                familyTree.SelectedNode = node;
                                _nodeSelected = true;
                            }
                            if (node.Parent != null)
                            {
                                // Climbs parent by parent until Parent is null, expanding each
                                // node on the way. For example, a type node under family F under
                                // category C expands F and then C.
                                bool parentExpand = true;
                                TreeNode tParent = node.Parent;
                                while (parentExpand)
                                {
                                    tParent.Expand();
                                    tParent = tParent.Parent;
                                    if (tParent == null)
                                    {
                                        parentExpand = false;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                foreach (TreeNode cNode in node.Nodes)
                {
                    SetExpandedNode(cNode, intialElementsTypeId);
                }
            }
        }


        /// <summary>
        /// Sets up assembly mode: it forces changeImage and assemblys on, fills the assembly
        /// candidate list, adds one row per family of the selected instances, and builds the tree
        /// from those rows. Each id in selectedElementsIds must belong to a FamilyInstance, because
        /// FillDataTableAssemblies casts to that type. No selection-based reselect runs here, so
        /// the root selection made by fillTreeView stays.
        /// </summary>
        public void Init(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds,
                         bool showAssembies)
        {
            changeImage = true;
            assemblys = true;
            InitDataTable();
            _catId = categoryId;
            _uiApp = uiApp;
            // The candidate list is filled before the selected rows. Both tables come from the
            // InitDataTable call just above.
            FillDataTableAssembliesForReplace(categoryId);
            FillDataTableAssemblies(categoryId, selectedElementsIds);
            fillTreeView(categoryId);
        }

        /// <summary>
        /// Builds one root node per category in familiesHash, each with family and type children,
        /// and fills _dataTable alongside. Categories without types get no node. The tree is then
        /// reselected from the current Revit selection, unless
        /// SetReselectLeavesForWindowsCase(false) was called first. _catId is not set on this path.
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
        /// Stores the application and the category set before calling SetFilteredElementTypes,
        /// which reads both. It then sorts the finished tree by node text at every level.
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> categoryHash, HashSet<ElementId> filteredElementTypes, bool filteredFamilies)
        {
            _uiApp = uiApp;
            familyHash = categoryHash;
            SetFilteredElementTypes(filteredElementTypes);
            this.familyTree.Sort();
        }

        /// <summary>
        /// Resets both tables and adds one row per id that resolves to an ElementType. When
        /// familyHash is set, it also rebuilds the tree as category → type. It can be called again
        /// to filter anew; without familyHash only the table changes, and the tree keeps its old
        /// nodes.
        /// </summary>
        public void SetFilteredElementTypes(HashSet<ElementId> filteredElementTypes)
        {
            InitDataTable();
            FillDataTableFromElementTypesIdList(filteredElementTypes);
            if (familyHash != null)
            {
                familyTree.Nodes.Clear();
                fillTreeViewFilteredElementTypes(filteredElementTypes);
            }
        }        

        /// <summary>
        /// Ids that do not resolve to an ElementType are skipped. FamilyID, FamilyName and
        /// InstanceID stay unset in these rows, unlike the rows that FillDataTable writes.
        /// </summary>
        private void FillDataTableFromElementTypesIdList(HashSet<ElementId> filteredElementTypes)
        {
            foreach (ElementId et in filteredElementTypes)
            {
                ElementId currentType = et;
                Element type = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, et);
                if (type is ElementType)
                {
                    ElementType elType = type as ElementType;
                    DataRow dr = DataTable.NewRow();
                    dr["CategoryID"] = elType.Category.Id;
                    dr["CategoryName"] = elType.Category.Name;
                    dr["TypeID"] = elType.Id;
                    dr["TypeName"] = elType.Name;
                    _dataTable.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Affects only trees built after the call. Nodes that already exist keep their preview.
        /// </summary>
        public void changeTypeImagesWithAssemblies(bool value)
        {
            changeImage = value;
        }

        /// <summary>
        /// Rebuilds the whole tree from _dataTable as one root for catId, with one child per
        /// FamilyName in ascending order and one grandchild per row. Each type node is tagged with
        /// the category, the type id and a 128×128 preview. Each family node stores its family id
        /// in the TypeId slot and has no image. The method ends by reselecting the root, so that
        /// AfterSelect refreshes the list.
        /// </summary>
        private void fillTreeView(ElementId catId)
        {
            // Each row is paired with itself. The grouping below then uses the FamilyName column
            // as the key and the rows as the elements.
            var newList = from row in _dataTable.AsEnumerable()
                          select new { fs = row, myRow = row };
            var aGroup = newList.GroupBy(a => a.myRow.Field<string>("FamilyName"), a => a.fs).OrderBy(g => g.Key);
            familyTree.Nodes.Clear();
            bool catName = false;
            // The root's text is taken from the category name of the first type looked up. It
            // stays empty when _dataTable has no rows.
            TreeNode catNode = new TreeNode();
            catNode.Tag = new TreeNodeTagInfo(catId, null, null);
            var ilist = aGroup.ToList();
            foreach (var group in ilist)
            {
                TreeNode fNode = new TreeNode(group.Key.ToString());
                FamilySymbol rListFs = null;
                foreach (DataRow row in group)
                {
                    TreeNode typeNode = new TreeNode(row["TypeName"].ToString());
                    ElementId typeId = (ElementId)row["TypeId"];

                    Element type = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, typeId);
                    if (!catName)
                    {
                        catNode.Text = type.Category.Name;
                        catName = true;
                    }
                    // The cast requires every row's type to be a FamilySymbol. Rows written by
                    // FillDataTable and FillDataTableAssemblies are always FamilySymbols.
                    rListFs = (FamilySymbol)type;
                    TreeNodeTagInfo tni = null;
                    //assemblys
                    if (changeImage)
                    {
                        ElementId aId = null;
                        // For the two category ids that the code marks as windows and doors, the
                        // type's own assembly parameter is tried first. Other categories go
                        // straight to the instance fallback.
                        if (catId.IntegerValue == -2000014) //Windows
                        {
                            aId = GetAssemblyId(type);
                        }
                        else if (catId.IntegerValue == -2000023) //Двери
                        {
                            aId = GetAssemblyId(type);
                        }

                        // Falls back to the InstanceID column, which only FillDataTableAssemblies
                        // fills. For other rows the cast of the unset value throws, the exception
                        // is swallowed, and aId stays null.
                        if (aId == null)
                        {
                            try
                            {
                                ElementId instanceId = (ElementId)row["InstanceId"];
                                if (instanceId != null)
                                {
                                    Element instance = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, instanceId);
                                    aId = GetAssemblyId(instance);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // An assembly id swaps in the preview of the symbol it points to. The cast
                        // requires that element to be a FamilySymbol.
                        if (aId != null)
                        {
                            Element aType = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, aId);
                            FamilySymbol fs = (FamilySymbol)aType;
                            tni = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"],
                                                  fs.GetPreviewImage(new System.Drawing.Size(128, 128)));

                        }
                        else
                        {                            
                            tni = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"],
                                                      rListFs.GetPreviewImage(new System.Drawing.Size(128, 128)));
                        }
                    }
                    else
                    {
                        tni = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"],
                                                      rListFs.GetPreviewImage(new System.Drawing.Size(128, 128)));
                    }

                    typeNode.Tag = tni;
                    fNode.Nodes.Add(typeNode);
                }
                // rListFs holds the last symbol of the group, so the family node's tag gets that
                // symbol's family id in the TypeId slot.
                TreeNodeTagInfo tniPlus = new TreeNodeTagInfo(catId, rListFs.Family.Id, null);

                fNode.Tag = tniPlus;
                catNode.Nodes.Add(fNode);
            }
            familyTree.Nodes.Add(catNode);
            if (familyTree.Nodes.Count > 0)
            {
                // Clearing the selection and then setting it makes AfterSelect fire even when the
                // root was already selected.
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = familyTree.Nodes[0];
                ListViewImages.Refresh();
            }
            else
            {
                ListViewImages.Clear();
            }
        }
        
        /// <summary>
        /// Reads the parameter named by WindowsAssemblyName.AssemblyParameterName from the element
        /// and from its type, then reconciles the two ElementId values. If only one is non-null,
        /// that one is returned. If both are set, the value is returned only when they compare
        /// equal with ==; otherwise the result is null. For a FamilySymbol, both reads hit the same
        /// element. For example, instance null and type 7001 gives 7001, while instance 7002 and
        /// type 7001 gives null.
        /// </summary>
        public ElementId GetAssemblyId(Element window)
        {
            // Дверь и окна
            ElementId aId = null;
            ElementId aId2 = null;
            if (window is FamilyInstance)
            {
                FamilyInstance fi = window as FamilyInstance;
                aId2 = (ElementId)ParameterUtilsAc.GetParameterValue(fi, WindowsAssemblyName.AssemblyParameterName);
                aId = (ElementId)ParameterUtilsAc.GetParameterValue(fi.Symbol, WindowsAssemblyName.AssemblyParameterName);
            }
            else if (window is FamilySymbol)
            {
                aId2 = (ElementId)ParameterUtilsAc.GetParameterValue(window, WindowsAssemblyName.AssemblyParameterName);
                aId = (ElementId)ParameterUtilsAc.GetParameterValue((FamilySymbol)window, WindowsAssemblyName.AssemblyParameterName);
            }

            if (aId != null && aId2 == null)
            {
                return aId;
            }

            else if (aId == null && aId2 != null)
            {
                return aId2;
            }
            else if (aId != null && aId2 != null)
            {
                if (aId == aId2)
                {
                    return aId2;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds category → type nodes, one root per category in familyHash that has at least one
        /// matching type. Roots are created only on the first match, so empty categories are left
        /// out. Each id is looked up once per category, so the cost grows with the number of
        /// categories times the number of ids. Any exception stops the build and is swallowed,
        /// which leaves the nodes added so far.
        /// </summary>
        private void fillTreeViewFilteredElementTypes(HashSet<ElementId> filteredElementTypes)
        {
            try
            {
                foreach (ElementId catElId in familyHash)
                {
                    TreeNode fNode = null;
                    foreach (ElementId et in filteredElementTypes)
                    {
                        Element type = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, et);
                        if (type is ElementType)
                        {
                            ElementType elType = type as ElementType;
                            if (elType.Category.Id == catElId)
                            {
                                if (fNode == null)
                                {
                                    fNode = new TreeNode(elType.Category.Name);
                                    fNode.Tag = new TreeNodeTagInfo(catElId, null, null);
                                }
                                TreeNode typeNode = new TreeNode(elType.Name);
                                ElementId typeId = elType.Id;
                                // On this path, type nodes carry the ElementType's own preview,
                                // and no assembly preview is swapped in.
                                typeNode.Tag = new TreeNodeTagInfo(catElId, typeId, elType.GetPreviewImage(new System.Drawing.Size(128, 128)));
                                fNode.Nodes.Add(typeNode);
                            }
                        }

                    }
                    if (fNode != null)
                    {
                        familyTree.Nodes.Add(fNode);
                    }
                }
                if (familyTree.Nodes.Count > 0)
                {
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
            }
        }

        /// <summary>
        /// Builds category → family → type nodes for each category in familyHash straight from a
        /// collector, without touching _dataTable. When changeImage is set, it applies the same
        /// assembly preview swap as fillTreeView(ElementId). It appends to the tree without
        /// clearing it and does not select any node.
        /// </summary>
        private void fillTreeView()
        {
            foreach (ElementId catId in familyHash)
            {
                FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> elements = col.OfCategoryId(catId).WhereElementIsElementType().ToElements();
                //семейства, не имеющие типов пропускаем
                if (elements.Count == 0)
                {
                    continue;
                }
                // Element types that are not FamilySymbols, such as system types, are dropped
                // here. elements[0] still names the category node, so a category with only such
                // types gets a node without children.
                var sorted = from e in elements
                             let fs = e as FamilySymbol
                             where fs != null
                             select new { fs = fs };
                var aGroup = sorted.GroupBy(a => a.fs.Family.Name, a => a.fs).OrderBy(g => g.Key);
                TreeNode fNode = new TreeNode(elements[0].Category.Name);
                fNode.Tag = new TreeNodeTagInfo(catId, null, null);
                foreach (var group in aGroup)
                {
                    TreeNode famNode = new TreeNode(group.Key.ToString());
                    FamilySymbol rListFs = null;
                    foreach (var row in group)
                    {
                        TreeNode typeNode = new TreeNode(row.Name);
                        rListFs = row;
                        ElementId typeId = row.Id;
                        TreeNodeTagInfo tni;
                        //assemblys
                        if (changeImage)
                        {
                            ElementId aId = null;
                            if (catId.IntegerValue == -2000014) //Windows
                            {
                                aId = GetAssemblyId(row);
                            }
                            else if (catId.IntegerValue == -2000023) //Двери
                            {
                                aId = GetAssemblyId(row);
                            }

                            if (aId != null)
                            {
                                Element aType = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, aId);
                                FamilySymbol fs = (FamilySymbol)aType;
                                tni = new TreeNodeTagInfo(catId, row.Id,
                                                      fs.GetPreviewImage(new System.Drawing.Size(128, 128)));

                            }
                            else
                            {
                                tni = new TreeNodeTagInfo(catId, row.Id,
                                                          row.GetPreviewImage(new System.Drawing.Size(128, 128)));
                            }
                        }
                        else
                        {
                            tni = new TreeNodeTagInfo(catId, row.Id,
                                                          row.GetPreviewImage(new System.Drawing.Size(128, 128)));
                        }
                        typeNode.Tag = tni;
                        famNode.Nodes.Add(typeNode);
                    }
                    // A group from GroupBy always holds at least one symbol, so rListFs is set
                    // before this line.
                    TreeNodeTagInfo tnif = new TreeNodeTagInfo(catId, rListFs.Family.Id, null);
                    famNode.Tag = tnif;
                    fNode.Nodes.Add(famNode);
                }
                familyTree.Nodes.Add(fNode);
            }
        }

        /// <summary>
        /// Adds one row per FamilySymbol type in the category, and InstanceID stays unset. Rows are
        /// appended, which is why Init calls InitDataTable first to start from an empty table.
        /// </summary>
        private void FillDataTable(ElementId categoryId)
        {
            FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elements = col.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
            foreach (Element el in elements)
            {
                if (!(el is FamilySymbol))
                {
                    continue;
                }
                FamilySymbol ffs = (FamilySymbol)el;
                DataRow dr = DataTable.NewRow();
                dr["CategoryID"] = ffs.Category.Id;
                dr["CategoryName"] = ffs.Category.Name;
                dr["FamilyID"] = ffs.Family.Id;
                dr["FamilyName"] = ffs.Family.Name;
                dr["TypeID"] = ffs.Id;
                dr["TypeName"] = ffs.Name;
                _dataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Adds one row per distinct family among the selected instances. The row holds the symbol
        /// of that family whose name matches the symbol of the family's first selected instance,
        /// together with that instance's id in InstanceID. For example, ids 101 (family A, type
        /// T1), 102 (A, T2) and 103 (B, T3) give the rows A/T1 with instance 101 and B/T3 with
        /// instance 103.
        /// </summary>
        private void FillDataTableAssemblies(ElementId categoryId, List<int> selectedElementsIds)
        {
            Dictionary<Family, string> symbolNameByFamily = new Dictionary<Family, string>();
            Dictionary<string, FamilyInstance> elementSelected = new Dictionary<string, FamilyInstance>();
            List<Family> families = new List<Family>();
            List<string> symbolNames = new List<string>();
            List<FamilyInstance> selectedInstances = new List<FamilyInstance>();

            foreach (var eId in selectedElementsIds)
            {
                Element el = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eId);
                // Each id must resolve to a FamilyInstance, or this cast throws.
                FamilyInstance selectedInstance = (FamilyInstance)el;
                // A further instance of an already added family is skipped, so its family keeps
                // the one entry of its first instance.
                if (families.Any(f => f.Id == selectedInstance.Symbol.Family.Id))
                {
                    continue;
                }
                selectedInstances.Add(selectedInstance);
                symbolNames.Add(selectedInstance.Symbol.Name);
                families.Add(selectedInstance.Symbol.Family);
                
                symbolNameByFamily.Add(selectedInstance.Symbol.Family, selectedInstance.Symbol.Name);
            }
            // count pairs the n-th dictionary entry with the n-th stored instance.
            // selectedInstances and symbolNameByFamily therefore have to be filled in the same
            // order and stay in step.
            int count = 0;
            foreach (var key in symbolNameByFamily)
            {
                FamilyInstance instance = selectedInstances[count];
                count += 1;
                // Scans the family's symbols for the matching name and stops at the first hit. A
                // family with no symbol of that name adds no row.
                foreach (FamilySymbol fs in key.Key.Symbols())
                {
                    if (fs.Name == key.Value)
                    {
                        DataRow dr = DataTable.NewRow();
                        dr["CategoryID"] = fs.Category.Id;
                        dr["CategoryName"] = fs.Category.Name;
                        dr["FamilyID"] = key.Key.Id;
                        dr["FamilyName"] = key.Key.Name;
                        dr["TypeID"] = fs.Id;
                        dr["TypeName"] = fs.Name;
                        dr["InstanceID"] = instance.Id;
                        _dataTable.Rows.Add(dr);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills _dataTableAssemblies and assemblyListView with every symbol of each family whose
        /// name contains the assembly name constant. Families come from both placed instances and
        /// types of OST_Windows, with duplicates removed by family id. Each symbol becomes a table
        /// row plus a large-icon item, keyed by its integer id and tagged with that id. categoryId
        /// only chooses the name fragment to match.
        /// </summary>
        private void FillDataTableAssembliesForReplace(ElementId categoryId)
        {
            string wnamePrefix = "";
            string dnamePrefix = "";
            // For both the windows id and the doors id, the fragment is
            // WindowsAssemblyName.AssemblyNameConst.
            if (categoryId.IntegerValue == -2000014) //Windows
            {
                wnamePrefix = WindowsAssemblyName.AssemblyNameConst;
                dnamePrefix = WindowsAssemblyName.AssemblyNameConst;
            }
            else if (categoryId.IntegerValue == -2000023) //Двери
            {
                wnamePrefix = WindowsAssemblyName.AssemblyNameConst;
                dnamePrefix = WindowsAssemblyName.AssemblyNameConst;
            }

            FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elements = col.OfCategory(BuiltInCategory.OST_Windows).ToElements();

            Dictionary<ElementId, Family> familiesById = new Dictionary<ElementId, Family>();
            foreach (Element el in elements)
            {
                if (el is FamilyInstance)
                {
                    FamilyInstance fs = (FamilyInstance)el;
                    if (isPrefixInStartOfFamilyName(fs.Symbol.Family.Name, dnamePrefix))
                    {
                        
                        // The check on the dictionary keys keeps one entry per family, however
                        // many of its instances and types are collected.
                        if (!familiesById.Keys.Contains(fs.Symbol.Family.Id))
                        {
                            familiesById.Add(fs.Symbol.Family.Id, fs.Symbol.Family);
                        }
                    }
                }
                else if (el is FamilySymbol)
                {
                    FamilySymbol fs = (FamilySymbol)el;
                    if (isPrefixInStartOfFamilyName(fs.Family.Name, dnamePrefix))
                    {
                        if (!familiesById.Keys.Contains(fs.Family.Id))
                        {
                            familiesById.Add(fs.Family.Id, fs.Family);                           
                        }
                    }
                }                
            }

            foreach (KeyValuePair<ElementId, Family> currentFamily in familiesById)
            {
                foreach (FamilySymbol fs in currentFamily.Value.Symbols())
                {
                    DataRow dr = _dataTableAssemblies.NewRow();
                    dr["CategoryID"] = fs.Category.Id;
                    dr["CategoryName"] = fs.Category.Name;
                    dr["FamilyID"] = currentFamily.Key;
                    dr["FamilyName"] = currentFamily.Value.Name;
                    dr["TypeID"] = fs.Id;

                    dr["TypeName"] = fs.Name;
                    _dataTableAssemblies.Rows.Add(dr);

                    // A missing preview is replaced by a blank 128×128 bitmap, so every item has
                    // an image under its key.
                    ListViewItem item = new ListViewItem();
                    Bitmap img = fs.GetPreviewImage(new System.Drawing.Size(128, 128));
                    if (img == null)
                    {
                        img = new Bitmap(128, 128);
                    }

                    // The image key is the symbol's integer id as text; for example, 4521 becomes
                    // '4521'. item.ImageKey uses the same string to find the image.
                    imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), img);
                    Element eType = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, fs.Id);
                    FamilySymbol fsType = (FamilySymbol)eType;
                    // The label comes from the ALL_MODEL_TYPE_NAME parameter of the symbol, looked
                    // up again by its id.
                    item.Text = (string)ParameterUtilsAc.GetParameterValue(fsType, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                    item.ImageKey = fs.Id.IntegerValue.ToString();
                    item.Tag = fs.Id;
                    assemblyListView.Items.Add(item);
                }

            }
            assemblyListView.Refresh();
        }

        /// <summary>
        /// Replaces the assembly candidates with those from filteredFamilies. It first clears the
        /// table, the image list and the list view. It then adds every symbol of each Family id and
        /// the single symbol of each FamilySymbol id, skipping ids of any other kind. Items use the
        /// same key, label and Tag scheme as FillDataTableAssembliesForReplace.
        /// </summary>
        public void FillDataTableAssembliesForReplaceFiltered(HashSet<ElementId> filteredFamilies)
        {
            List<Document> docs = _uiApp.ActiveUIDocument.Document.GetAllDocuments();
            FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elements = col.OfCategory(BuiltInCategory.OST_Windows).ToElements();

            _dataTableAssemblies.Clear();
            imageListAssemblies.Images.Clear();
            // ListView.Clear removes columns as well as items.
            assemblyListView.Clear();

            foreach (ElementId f in filteredFamilies)
            {
                Element ef = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, f);
                if (ef is Family)
                {
                    Family fam = ef as Family;
                    foreach (FamilySymbol fs in fam.Symbols())
                    {
                        DataRow dr = _dataTableAssemblies.NewRow();
                        dr["CategoryID"] = fs.Category.Id;
                        dr["CategoryName"] = fs.Category.Name;
                        dr["FamilyID"] = fam.Id;
                        dr["FamilyName"] = fam.Name;
                        dr["TypeID"] = fs.Id;
                        dr["TypeName"] = fs.Name;
                        _dataTableAssemblies.Rows.Add(dr);

                        ListViewItem item = new ListViewItem();
                        System.Drawing.Bitmap img = fs.GetPreviewImage(new System.Drawing.Size(128, 128));
                        if (img == null)
                        {
                            img = new Bitmap(128, 128);
                        }
                        imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), img);
                        item.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);                        
                        item.ImageKey = fs.Id.IntegerValue.ToString();
                        item.Tag = fs.Id;
                        assemblyListView.Items.Add(item);
                    }
                }
                else if (ef is FamilySymbol)
                {
                    FamilySymbol fs = ef as FamilySymbol;
                    DataRow dr = _dataTableAssemblies.NewRow();
                    dr["CategoryID"] = fs.Category.Id;
                    dr["CategoryName"] = fs.Category.Name;
                    dr["FamilyID"] = fs.Family.Id;
                    dr["FamilyName"] = fs.Family.Name;
                    dr["TypeID"] = fs.Id;
                    dr["TypeName"] = fs.Name;
                    _dataTableAssemblies.Rows.Add(dr);

                    ListViewItem item = new ListViewItem();
                    System.Drawing.Bitmap img = fs.GetPreviewImage(new System.Drawing.Size(128, 128));
                    if (img == null)
                    {
                        img = new Bitmap(128, 128);
                    }
                    imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), img);
                    item.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                    item.ImageKey = fs.Id.IntegerValue.ToString();
                    item.Tag = fs.Id;
                    assemblyListView.Items.Add(item);
                }
            }

            assemblyListView.Refresh();
        }

        /// <summary>
        /// Returns name.Contains(prefix), an ordinal, case-sensitive test for prefix anywhere in
        /// name, not only at its start. For example, the name 'W-AB-01' with the prefix 'AB' gives
        /// true.
        /// </summary>
        public bool isPrefixInStartOfFamilyName(string name, string prefix)
        {
            return name.Contains(prefix);
        }

        /// <summary>
        /// Clears the tree, then, for each category id with at least one element type, builds a
        /// category → family → type branch and appends one table row per FamilySymbol. Tree and
        /// table come from the same collector result, so they list the same types. Previews here
        /// are always the types' own, with no assembly swap.
        /// </summary>
        private void FillDataTable(HashSet<ElementId> familiesHash)
        {
            familyTree.Nodes.Clear();
            foreach (ElementId categoryId in familiesHash)
            {
                FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> elements = col.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
                //семейства, не имеющие типов пропускаем
                if (elements.Count == 0)
                {
                    continue;
                }
                var sorted = from e in elements
                             let fse = e as FamilySymbol
                             where fse != null
                             select new { fse = fse };

                
                var gr = sorted.GroupBy(a => a.fse.Family.Name, a => a.fse).OrderBy(g => g.Key);

                // elements[0] exists here because empty categories were skipped above. It may be a
                // non-family type, which still has a category name.
                TreeNode fNode = new TreeNode(elements[0].Category.Name);
                fNode.Tag = new TreeNodeTagInfo(categoryId, null, null);
                foreach (var group in gr)
                {
                    TreeNode famNode = new TreeNode(group.Key.ToString());
                    FamilySymbol rListFs = null;
                    foreach (var row in group)
                    {
                        TreeNode typeNode = new TreeNode(row.Name);
                        rListFs = row;
                        TreeNodeTagInfo tni = new TreeNodeTagInfo(categoryId, row.Id,
                                                      row.GetPreviewImage(new System.Drawing.Size(128, 128)));
                        typeNode.Tag = tni;
                        famNode.Nodes.Add(typeNode);
                    }
                    famNode.Tag = new TreeNodeTagInfo(categoryId, rListFs.Family.Id, null);
                    fNode.Nodes.Add(famNode);
                }
                familyTree.Nodes.Add(fNode);

                foreach (Element el in elements)
                {
                    if (!(el is FamilySymbol))
                    {
                        continue;
                    }
                    FamilySymbol fs = (FamilySymbol)el;
                    DataRow dr = DataTable.NewRow();
                    dr["CategoryID"] = fs.Category.Id;
                    dr["CategoryName"] = fs.Category.Name;
                    dr["FamilyID"] = fs.Family.Id;
                    dr["FamilyName"] = fs.Family.Name;
                    dr["TypeID"] = fs.Id;
                    dr["TypeName"] = fs.Name;
                    _dataTable.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Switches list items to the alternative Tag choice. No member here sets fsTag back to
        /// true.
        /// </summary>
        public void FamilyInstanceTag()
        {
            fsTag = false;
        }

        /// <summary>
        /// Creates new tables instead of clearing the old ones, so every Init starts empty. A table
        /// obtained earlier through DataTable keeps its old rows. The assembly table has no
        /// InstanceID column.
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
            // InstanceID is filled only by FillDataTableAssemblies. fillTreeView reads it as the
            // fallback source of an assembly id.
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
        /// Removes every family whose family-level parameter equals parameterValue, both from
        /// _dataTable and, through removeFamilyFormDataTable, from the tree. The family is found
        /// from the first row of each FamilyName group, and st chooses the cast used for the
        /// comparison. ElementId storage is left unfiltered. parameterValue must have the matching
        /// CLR type (double, int or string), or the cast throws.
        /// </summary>
        public void ExcludeCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            var newList = from row in _dataTable.AsEnumerable()
                          select new { fs = row, myRow = row };
            var aGroup = newList.GroupBy(a => a.myRow.Field<string>("FamilyName"), a => a.fs).OrderBy(g => g.Key);
            foreach (var group in aGroup)
            {
                Family f = null;
                foreach (DataRow row in group)
                {
                    // Only the group's first row is looked up; its symbol's family stands for the
                    // whole group.
                    ElementId typeId = (ElementId)row["TypeId"];
                    Element type = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, typeId);
                    FamilySymbol fs = (FamilySymbol)type;
                    f = fs.Family;
                    break;
                }
                if (f != null)
                {
                    switch (st)
                    {
                        // Doubles are compared for exact equality, so 1.0 matches only a stored
                        // value of exactly 1.0.
                        case StorageType.Double:
                            double dValue = (double)ParameterUtilsAc.GetParameterValue(f, parameter);
                            if (dValue == (double)parameterValue)
                            {
                                // Each removal rebuilds the whole tree. The loop continues over
                                // groups that OrderBy buffered before the first iteration, so rows
                                // deleted here do not disturb the enumeration.
                                removeFamilyFormDataTable(f);
                            }
                            break;
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            int iValue = (int)ParameterUtilsAc.GetParameterValue(f, parameter);
                            if (iValue == (int)parameterValue)
                            {
                                removeFamilyFormDataTable(f);
                            }
                            break;
                        case StorageType.String:
                            string strValue = (string)ParameterUtilsAc.GetParameterValue(f, parameter);
                            if (strValue == (string)parameterValue)
                            {
                                removeFamilyFormDataTable(f);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Works the opposite way to ExcludeCategoryFamilyHavingBuiltinParameter: it keeps only
        /// families whose parameter equals parameterValue and removes the rest. It then reselects
        /// nodes from the current Revit selection, because each removal rebuilt the tree and moved
        /// the selection back to the root.
        /// </summary>
        public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            var newList = from row in _dataTable.AsEnumerable()
                          select new { fs = row, myRow = row };
            var aGroup = newList.GroupBy(a => a.myRow.Field<string>("FamilyName"), a => a.fs).OrderBy(g => g.Key);
            foreach (var group in aGroup)
            {
                Family f = null;
                foreach (DataRow row in group)
                {
                    ElementId typeId = (ElementId)row["TypeId"];
                    Element type = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, typeId);
                    FamilySymbol fs = (FamilySymbol)type;
                    f = fs.Family;
                    break;
                }
                if (f != null)
                {
                    switch (st)
                    {
                        case StorageType.Double:
                            double dValue = (double)ParameterUtilsAc.GetParameterValue(f, parameter);
                            if (dValue != (double)parameterValue)
                            {
                                removeFamilyFormDataTable(f);
                            }
                            break;
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            int iValue = (int)ParameterUtilsAc.GetParameterValue(f, parameter);
                            if (iValue != (int)parameterValue)
                            {
                                removeFamilyFormDataTable(f);
                            }
                            break;
                        case StorageType.String:
                            string strValue = (string)ParameterUtilsAc.GetParameterValue(f, parameter);
                            if (strValue != (string)parameterValue)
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
        /// Reads the current Revit selection, collects the type ids of its instances, and expands
        /// and selects the matching tree nodes, falling back to the first root. With an empty
        /// selection or an empty tree it leaves the current tree selection as it is. Any exception
        /// is swallowed.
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
                            // Resets _nodeSelected so that a node selected during an earlier walk
                            // does not stop this walk from selecting one.
                            _nodeSelected = false;
                            foreach (TreeNode fNode in familyTree.Nodes)
                            {
                                SetExpandedNode(fNode, intialElementsTypeId);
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
        /// Ignores the incoming set and returns a new one holding the IntegerValue of each
        /// FamilyInstance's symbol id. Failures for single elements are skipped, and a failure of
        /// the whole loop returns null.
        /// </summary>
        private static HashSet<int> GetElementsTypeIds(HashSet<int> intialElementsTypeId, List<Element> initialSelectedElements)
        {
            try
            {
                intialElementsTypeId = new HashSet<int>();
                foreach (Element initialElement in initialSelectedElements)
                {
                    if (initialElement is FamilyInstance)
                    {
                        try
                        {
                            FamilySymbol initialFamilySymbol = ((FamilyInstance)initialElement).Symbol;
                            if (initialFamilySymbol != null && initialFamilySymbol.Id != null && !intialElementsTypeId.Contains(initialFamilySymbol.Id.IntegerValue))
                            {
                                intialElementsTypeId.Add(initialFamilySymbol.Id.IntegerValue);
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
        /// Returns a new list of the FamilyInstances in the active selection. With no selection it
        /// returns the argument unchanged. On any exception, for example while _uiApp is still
        /// null, it returns null.
        /// </summary>
        private List<Element> GetElementsFromSelection(List<Element> initialSelectedElements)
        {
            try
            {
                List<Element> currentSelectionElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
                if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && !currentSelectionElements.IsNullOrEmptyIList())
                {
                    initialSelectedElements = new List<Element>();
                    foreach (Element initialElement in currentSelectionElements)
                    {
                        if (initialElement != null)
                        {
                            if (initialElement is FamilyInstance)
                            {
                                initialSelectedElements.Add(initialElement);
                            }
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
        /// Collects the family's rows first and deletes them in a second loop, because deleting
        /// while enumerating _dataTable.Rows would change the collection being enumerated.
        /// AcceptChanges then commits the deletions, so the rebuild sees only the remaining rows.
        /// fillTreeView(_catId) rebuilds the tree and reselects the root.
        /// </summary>
        private void removeFamilyFormDataTable(Family fam)
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in _dataTable.Rows)
            {
                if ((ElementId)row["FamilyId"] == fam.Id)
                {
                    rows.Add(row);
                    _dataTable.AcceptChanges();
                }
            }
            foreach (DataRow dr in rows)
            {
                dr.Delete();
            }
            _dataTable.AcceptChanges();
            fillTreeView(_catId);
        }

        /// <summary>
        /// Returns, in family-name order, each window family whose WINDOW_TYPE_ID family parameter
        /// equals 4. Each family is listed once, because the inner loop stops at the first symbol
        /// whose family matches. The parameter value must read back as an int, or the cast throws.
        /// </summary>
        private List<Family> getSkylightFamilies()
        {
            FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elements = col.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();

            var sorted = from e in elements
                         let fse = e as FamilySymbol
                         where fse != null
                         select new { fs = fse };

            var gr = sorted.GroupBy(a => a.fs.Family.Name, a => a.fs).OrderBy(g => g.Key);
            
            List<Family> families = new List<Family>();
            int iValue;
            foreach (var cgroup in gr)
            {
                foreach (FamilySymbol row in cgroup)
                {
                    iValue = (int)ParameterUtilsAc.GetParameterValue(row.Family, BuiltInParameter.WINDOW_TYPE_ID);
                    if (iValue == 4)
                    {
                        families.Add(row.Family);
                      
                        break;
                    }
                }
            }
            return families;            
        }

        /// <summary>
        /// Appends one node for the category passed as familyId, holding only families whose
        /// WINDOW_TYPE_ID parameter is 4, each with all of its symbols. Nothing is added when no
        /// family qualifies. The tags here differ from the other builders: type nodes carry the
        /// family id in the category slot, and family nodes carry a null category with the family
        /// id.
        /// </summary>
        private void FillWithOneFamily(ElementId familyId)
        {
            FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elements = col.OfCategoryId(familyId).WhereElementIsElementType().ToElements();
            //семейства, не имеющие типов пропускаем
            if (elements.Count == 0)
            {
                return;
            }
            var sorted = from e in elements
                         let fe = e as FamilySymbol
                         where fe != null
                         select new { fwo = fe };

            
            var gr = sorted.GroupBy(a => a.fwo.Family.Name, a => a.fwo).OrderBy(g => g.Key);
            TreeNode fNode = new TreeNode(elements[0].Category.Name);
            fNode.Tag = new TreeNodeTagInfo(familyId, null, null);
            int iValue;
            List<Family> families = new List<Family>();
            foreach (var cgroup in gr)
            {
                foreach (FamilySymbol row in cgroup)
                {
                    iValue = (int)ParameterUtilsAc.GetParameterValue(row.Family, BuiltInParameter.WINDOW_TYPE_ID);
                    if (iValue == 4)
                    {
                        families.Add(row.Family);

                        break;
                    }                   
                }
            }
            if (families.Count != 0)
            {
                foreach (Family f in families)
                {                   
                    TreeNode famNode = new TreeNode(f.Name);
                    foreach (FamilySymbol row in f.Symbols())
                    {
   
                        TreeNode typeNode = new TreeNode(row.Name);
                        TreeNodeTagInfo tni = new TreeNodeTagInfo(f.Id, row.Id,
                                                      row.GetPreviewImage(new System.Drawing.Size(128, 128)));
                        typeNode.Tag = tni;
                        famNode.Nodes.Add(typeNode);                      
                    }

                    famNode.Tag = new TreeNodeTagInfo(null, f.Id, null);
                    fNode.Nodes.Add(famNode);
                }
                familyTree.Nodes.Add(fNode);
            }
        }


        /// <summary>
        /// Appends a category → family → type branch that leaves out every family whose
        /// WINDOW_TYPE_ID parameter is 4. When a symbol reports 4, the loop stops and the family
        /// node is dropped, along with any type nodes already built for it. The category node is
        /// appended even if every family was dropped, and the tree is not cleared first.
        /// </summary>
        public void excludingSkylights(ElementId categoryId)
        {
            FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> elements = col.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
            //семейства, не имеющие типов пропускаем
            if (elements.Count == 0)
            {
                return;
            }
            var sorted = from e in elements
                         let fes = e as FamilySymbol
                         where fes != null
                         select new { fes = fes };

            
            var gr = sorted.GroupBy(a => a.fes.Family.Name, a => a.fes).OrderBy(g => g.Key);


            TreeNode fNode = new TreeNode(elements[0].Category.Name);
            fNode.Tag = new TreeNodeTagInfo(categoryId, null, null);
            foreach (var group in gr)
            {
                TreeNode famNode = new TreeNode(group.Key.ToString());
                FamilySymbol familySymbol = null;
                bool isSkylight = false;
                int iValue;
                foreach (FamilySymbol row in group)
                {
                    iValue = (int)ParameterUtilsAc.GetParameterValue(row.Family, BuiltInParameter.WINDOW_TYPE_ID);
                    if (iValue == 4)
                    {
                        isSkylight = true;
                        break;
                    }
                    else
                    {
                        TreeNode typeNode = new TreeNode(row.Name);
                        familySymbol = row;
                        TreeNodeTagInfo tni = new TreeNodeTagInfo(categoryId, row.Id,
                                                      row.GetPreviewImage(new System.Drawing.Size(128, 128)));
                        typeNode.Tag = tni;
                        famNode.Nodes.Add(typeNode);
                    }
                    
                }
                // familySymbol is set whenever isSkylight is false, because the loop then visited
                // at least one symbol through the else branch.
                if (!isSkylight)
                {
                    famNode.Tag = new TreeNodeTagInfo(categoryId, familySymbol.Family.Id, null);
                    fNode.Nodes.Add(famNode);
                }                
            } 
            familyTree.Nodes.Add(fNode);
        }

        /// <summary>
        /// With showAll, builds a branch for each category in the fixed list from FillCategories;
        /// otherwise it builds one for categoryId only. Both paths append category → family → type
        /// nodes with the types' own previews, without clearing the tree or selecting a node. The
        /// local familyHash shadows the field, so the field keeps its value.
        /// </summary>
        public void FillWithFamilies(ElementId categoryId, bool showAll)
        {
            if (showAll)
            {
                HashSet<ElementId> familyHash = new HashSet<ElementId>();
                FillCategories(_uiApp.ActiveUIDocument.Document, ref familyHash);

                foreach (ElementId catId in familyHash)
                {
                    FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                    IList<Element> elements = col.OfCategoryId(catId).WhereElementIsElementType().ToElements();
                    //семейства, не имеющие типов пропускаем
                    if (elements.Count == 0)
                    {
                        continue;
                    }
                    var sorted = from e in elements
                                 let fe = e as FamilySymbol
                                 where fe != null
                                 select new { fs = fe };


                    var aGroup = sorted.GroupBy(a => a.fs.Family.Name, a => a.fs).OrderBy(g => g.Key);


                    TreeNode fNode = new TreeNode(elements[0].Category.Name);
                    fNode.Tag = new TreeNodeTagInfo(catId, null, null);
                    foreach (var group in aGroup)
                    {
                        TreeNode famNode = new TreeNode(group.Key.ToString());
                        FamilySymbol rListFs = null;
                        foreach (var row in group)
                        {
                            TreeNode typeNode = new TreeNode(row.Name);
                            rListFs = row;
                            TreeNodeTagInfo tni = new TreeNodeTagInfo(catId, row.Id,
                                                          row.GetPreviewImage(new System.Drawing.Size(128, 128)));
                            typeNode.Tag = tni;
                            famNode.Nodes.Add(typeNode);                            
                        }
                        famNode.Tag = new TreeNodeTagInfo(catId, rListFs.Family.Id, null);
                        fNode.Nodes.Add(famNode);
                    }
                    familyTree.Nodes.Add(fNode);
                }
            }
            else
            {
                FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
                IList<Element> elements = col.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
                //семейства, не имеющие типов пропускаем
                if (elements.Count == 0)
                {
                    return;
                }
                var sorted = from e in elements
                             let fxe = e as FamilySymbol
                             where fxe != null
                             select new { fs = fxe };


                var aGroup = sorted.GroupBy(a => a.fs.Family.Name, a => a.fs).OrderBy(g => g.Key);
               
                TreeNode fNode = new TreeNode(elements[0].Category.Name);
                fNode.Tag = new TreeNodeTagInfo(categoryId, null, null);
                foreach (var group in aGroup)
                {
                    TreeNode famNode = new TreeNode(group.Key.ToString());
                    FamilySymbol rListFs = null;
                    foreach (var row in group)
                    {
                        TreeNode typeNode = new TreeNode(row.Name);
                        rListFs = row;
                        TreeNodeTagInfo tni = new TreeNodeTagInfo(categoryId, row.Id,
                                                      row.GetPreviewImage(new System.Drawing.Size(128, 128)));
                        typeNode.Tag = tni;
                        famNode.Nodes.Add(typeNode);
                    }
                    famNode.Tag = new TreeNodeTagInfo(categoryId, rListFs.Family.Id, null);
                    fNode.Nodes.Add(famNode);
                }
                familyTree.Nodes.Add(fNode);
            }
        }

        /// <summary>
        /// Fills the preview list according to the depth of the selected node. A root lists one
        /// item per child node, a level-1 node lists itself, and a level-2 node lists its type. A
        /// node with a null tag leaves the list as it is, and the hard cast throws for a tag of
        /// another class.
        /// </summary>
        private void familyTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNodeTagInfo tagInfo = (TreeNodeTagInfo)e.Node.Tag;
            if (tagInfo == null)
            {
                return;
            }
            if (e.Node.Level == 0)
            {
                ListViewImages.Clear();
                ListViewImages.Scrollable = true;
                addCategoryImagesToListView(tagInfo.CategoryId, e.Node);
                ListViewImages.Refresh();
            }
            if (e.Node.Level == 1)
            {
                ListViewImages.Clear();
                addTypeImagesToListView(tagInfo.TypeId, e.Node);
            }
            if (e.Node.Level == 2)
            {
                ListViewImages.Clear();
                addCTypeImagesToListView(tagInfo.TypeId);
            }
        }

        /// <summary>
        /// Adds one list item per child of rootNode and treats each child's TypeId as an element
        /// type id. A missing preview is replaced by a blank 128×128 bitmap and written back into
        /// the tag, so later visits reuse it.
        /// </summary>
        private void addCategoryImagesToListView(ElementId catId, TreeNode rootNode)
        {
            List<ListViewItem> items = new List<ListViewItem>();
            foreach (TreeNode node in rootNode.Nodes)
            {
                TreeNodeTagInfo tni = (TreeNodeTagInfo)node.Tag;
                if (tni.PreviewImage == null)
                {
                    tni.PreviewImage = new Bitmap(128, 128);
                }

                ListViewItem item = new ListViewItem();
                // Images are keyed by the type's integer id as text, and the item's ImageKey uses
                // the same key.
                ImageListImagesLarge.Images.Add(tni.TypeId.IntegerValue.ToString(), tni.PreviewImage);
                Element type = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, tni.TypeId);
                ElementType et = (ElementType)type;
                item.Text = (string)ParameterUtilsAc.GetParameterValue(et, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                // In assembly mode the label becomes 'type name / WxH'. When GetAssemblyId finds
                // an assembly, a second line 'assembly family : WxH' is added, for example 'W1 /
                // 900x1200' followed by 'Frame : 880x1180'.
                if (assemblys)
                {
                    string wxh = " / " + getWxH(et);
                    item.Text += wxh;
                    ElementId aId = GetAssemblyId(et);
                    if (aId != null)
                    {
                        Element aType = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, aId);
                        FamilySymbol fs = (FamilySymbol)aType;
                        item.Text += "\n" + fs.Family.Name + " : " + getWxH(fs);
                    }
                }
                item.ImageKey = tni.TypeId.IntegerValue.ToString();
                // Both branches store the same id: tni.TypeId from the tag, or the Id of the
                // element looked up by it.
                if (fsTag)
                {
                    item.Tag = tni.TypeId;
                }
                else
                {
                    item.Tag = type.Id;
                }
                items.Add(item);
            }
            if (items != null)
            {
                ListViewImages.Items.AddRange(items.ToArray());
            }
            // Selecting the first item fires SelectedIndexChanged, so selectedElementId takes the
            // first item's Tag after every refill that adds items.
            if (ListViewImages.Items.Count >= 1)
            {
                ListViewImages.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Returns ' / ' followed by FormatDefaultName of the assembly symbol. It returns an empty
        /// string when the type has no assembly or the id does not resolve to a FamilySymbol.
        /// </summary>
        private string GetAssemblysWidthHeightAsString(FamilySymbol fs)
        {
            string wxh2 = string.Empty;
            ElementId aId = GetAssemblyId(fs);
            if (aId != null)
            {
                ElementId aType = GetAssemblyId(fs);
                Element aType2 = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, aType);
                if (aType2 is FamilySymbol)
                {
                    FamilySymbol fs2 = (FamilySymbol)aType2;
                    string wxh = FormatDefaultName(fs2);
                    wxh2 = " / " + wxh;
                }
            }
            return wxh2;
        }

        /// <summary>
        /// Lists only the given node itself, treating its tag the way addCategoryImagesToListView
        /// treats one child. The same blank-bitmap, label and Tag rules apply.
        /// </summary>
        private void addTypeImagesToListView(ElementId elementId, TreeNode rootNode)
        {
            List<ListViewItem> items = new List<ListViewItem>();
            TreeNode node = rootNode;
            TreeNodeTagInfo tni = (TreeNodeTagInfo)node.Tag;
            if (tni.PreviewImage == null)
            {
                tni.PreviewImage = new Bitmap(128, 128);
            }

            ListViewItem item = new ListViewItem();
            ImageListImagesLarge.Images.Add(tni.TypeId.IntegerValue.ToString(), tni.PreviewImage);
            Element type = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, tni.TypeId);
            ElementType et = (ElementType)type;
            item.Text = (string)ParameterUtilsAc.GetParameterValue(et, BuiltInParameter.ALL_MODEL_TYPE_NAME);
            if (assemblys)
            {
                string wxh = " / " + getWxH(et);
                item.Text += wxh;
                ElementId aId = GetAssemblyId(et);

                if (aId != null)
                {
                    Element aType = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, aId);
                    FamilySymbol fs = (FamilySymbol)aType;
                    item.Text += "\n" + fs.Family.Name + " : " + getWxH(fs);
                }
            }
            item.ImageKey = tni.TypeId.IntegerValue.ToString();
            if (fsTag)
            {
                item.Tag = tni.TypeId;
            }
            else
            {
                item.Tag = type.Id;
            }
            items.Add(item);
            if (items != null)
            {
                ListViewImages.Items.AddRange(items.ToArray());
            }
            if (ListViewImages.Items.Count >= 1)
            {
                ListViewImages.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Lists the symbols of the Family with the given id. With onlyOne set, only symbols named
        /// oneElementName are shown; otherwise all of them are. Blank 128×128 bitmaps stand in for
        /// missing previews, and the first item is selected if any was added.
        /// </summary>
        private void addTypeImagesToListView(ElementId elementId)
        {
            Element elementFamily = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elementId);
            Family family = (Family)elementFamily;
            foreach (FamilySymbol ft in family.Symbols())
            {
                if (onlyOne)
                {
                    if (ft.Name == oneElementName)
                    {
                        System.Drawing.Bitmap img = ft.GetPreviewImage(new System.Drawing.Size(128, 128));
                        if (img == null)
                        {
                            img = new Bitmap(128, 128);
                        }

                        ImageListImagesLarge.Images.Add(ft.Id.IntegerValue.ToString(), img);                       

                        ListViewItem item = new ListViewItem();
                        item.Name = ft.Name;
                        item.Text = (string)ParameterUtilsAc.GetParameterValue(ft, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                        item.ImageKey = ft.Id.IntegerValue.ToString();
                        // When fsTag is false this item gets no Tag, so selecting it sets
                        // selectedElementId to null.
                        if (fsTag)
                        {
                            item.Tag = ft.Id;                           
                        }

                        ListViewImages.Items.Add(item);
                    
                    }
                }
                else
                {
                    System.Drawing.Bitmap img = ft.GetPreviewImage(new System.Drawing.Size(128, 128));
                    if (img == null)
                    {
                        img = new Bitmap(128, 128);
                    }
                    ImageListImagesLarge.Images.Add(ft.Id.IntegerValue.ToString(), img);
                    ListViewItem item = new ListViewItem();
                    item.Name = ft.Name;
                    item.Text = (string)ParameterUtilsAc.GetParameterValue(ft, BuiltInParameter.ALL_MODEL_TYPE_NAME);
                    item.ImageKey = ft.Id.IntegerValue.ToString();
                    item.Tag = ft.Id;
                    ListViewImages.Items.Add(item);
                }
            }
            if (ListViewImages.Items.Count >= 1)
            {
                ListViewImages.Items[0].Selected = true;
            }
        }

        /// <summary>
        /// Shows one item for the type with the given id, adding the size text in assembly mode. It
        /// then selects and focuses that item and moves keyboard focus to the list. The id must
        /// resolve to an ElementType, or the cast throws.
        /// </summary>
        private void addCTypeImagesToListView(ElementId elementId)
        {
            Element elementFamily = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, elementId);
            ElementType type = (ElementType)elementFamily;
            System.Drawing.Bitmap img = type.GetPreviewImage(new System.Drawing.Size(128, 128));
            if (img == null)
            {
                img = new Bitmap(128, 128);
            }
            ImageListImagesLarge.Images.Add(type.Id.IntegerValue.ToString(), img);
            ListViewItem item = new ListViewItem();
            item.Name = type.Name;
            item.Text = (string)ParameterUtilsAc.GetParameterValue(type, BuiltInParameter.ALL_MODEL_TYPE_NAME);
            if (assemblys)
            {
                string wxh = " / " + getWxH(type);
                item.Text += wxh;

                ElementId aId = GetAssemblyId(type);
                if (aId != null)
                {
                    Element aType = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, aId);
                    FamilySymbol fs = (FamilySymbol)aType;
                    item.Text += "\n" + fs.Family.Name + " : " + getWxH(fs);
                }
            }

            item.ImageKey = type.Id.IntegerValue.ToString();
            if (fsTag)
            {
                item.Tag = type.Id;
            }
            else
            {
                // elementFamily is the same element as type, so both branches store the same id.
                item.Tag = elementFamily.Id;
            }
            // UseItemStyleForSubItems must be false for the sub-item's own white-on-blue colours
            // to take effect.
            item.UseItemStyleForSubItems = false;
            item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "subitem", System.Drawing.Color.White, System.Drawing.Color.Blue, item.Font));

            ListViewImages.Items.Add(item);
            // Items[0] is the item just added, because familyTree_AfterSelect clears the list
            // before calling this method.
            ListViewImages.Items[0].Selected = true;
            ListViewImages.Items[0].Focused = true;
            ListViewImages.Focus();
        }

        /// <summary>
        /// Updates selectedElementId only when exactly one item is selected. With MultiSelect off,
        /// a selection change that passes through zero selected items leaves the previous id in
        /// place.
        /// </summary>
        private void ListViewImages_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            if (ListViewImages.SelectedItems.Count == 1)
            {
                selectedElementId = (ElementId)ListViewImages.SelectedItems[0].Tag;
            }
        }

        private void selectAssemblyInListView(ElementId assemblyId)
        {
        }

        public void setSplitterDistance(int dist)
        {
            // SplitterDistance is the width in pixels of the left panel, which holds the tree.
            // InitializeComponent sets it to 220 and keeps that panel's size fixed on resize.
            splitContainer1.SplitterDistance = dist;
        }

        public int getSplitterDistance()
        {
            return splitContainer1.SplitterDistance;
        }

        /// <summary>
        /// Stores a single handler, and a later call replaces the earlier one.
        /// </summary>
        public void okButtonCallback(EventHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Each call adds another subscription directly to the list view event, and nothing here
        /// removes it.
        /// </summary>
        public void selectedItemChangedCallBack(EventHandler handler)
        {
            ListViewImages.SelectedIndexChanged += handler;
        }

        /// <summary>
        /// This method and AssemblySelectionChangedCallback both subscribe to the same
        /// assemblyListView event. Calling both with one handler runs it twice per change.
        /// </summary>
        public void selectedItemAssemblyChangedCallBack(EventHandler handler)
        {
            assemblyListView.SelectedIndexChanged += handler;
        }

        /// <summary>
        /// Wraps the EventHandler in a TreeViewEventHandler, so the handler receives
        /// TreeViewEventArgs typed as EventArgs. It runs after familyTree_AfterSelect, which
        /// InitializeComponent subscribed first.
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
        /// Replaces the referenced set with a new one holding the ids of a fixed list of model
        /// categories, looked up in the document's category settings. Whatever set the caller
        /// passed in is discarded.
        /// </summary>
        private static void FillCategories(Autodesk.Revit.DB.Document oDocument,
                                           ref HashSet<ElementId> familyHash)
        {
            Categories categories = oDocument.Settings.Categories;
            Category oCategory = null;
            familyHash = new HashSet<ElementId>();

            oCategory = categories[BuiltInCategory.OST_DuctTerminal];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_AnalyticalNodes];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_CableTrayFitting];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Casework];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Columns];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_CommunicationDevices];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_ConduitFitting];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_DataDevices];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Doors];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_DuctAccessory];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_DuctFitting];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_ElectricalEquipment];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_ElectricalFixtures];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Entourage];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_FireAlarmDevices];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Furniture];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_FurnitureSystems];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_GenericModel];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_LightingDevices];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_LightingFixtures];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Mass];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_MechanicalEquipment];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_NurseCallDevices];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Parking];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_PipeAccessory];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_PipeFitting];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Planting];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_PlumbingFixtures];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_SecurityDevices];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Site];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_SpecialityEquipment];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Sprinklers];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_StructuralColumns];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_StructConnections];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_StructuralFoundation];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_StructuralFraming];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_StructuralStiffener];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_TelephoneDevices];
            familyHash.Add(oCategory.Id);
            oCategory = categories[BuiltInCategory.OST_Windows];  //окна
            familyHash.Add(oCategory.Id);
        }

        private void assemblyListView_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a size label from the type's width and height value strings, cut at the decimal
        /// separator, plus the unit text and separator found in the type name. With values '900'
        /// and '2100', the name '900 x 2100' gives first ' ' and second '', and the result is '900
        /// x 2100'. The name '900mm x 2100mm' gives the unit 'mm ', whose space is removed, and the
        /// result is '900mmx2100mm'.
        /// </summary>
        private string FormatDefaultName(FamilySymbol elementFs)
        {
            string wUnit = string.Empty;
            string hUnit = string.Empty;
            string separator = string.Empty;
            double wDouble = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_WIDTH).AsDouble();
            double hDouble = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_HEIGHT).AsDouble();
            string wString = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_WIDTH).AsValueString();
            string hString = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_HEIGHT).AsValueString();
            getWithoutEmptyDecimals(wDouble, hDouble, ref wString, ref hString);
            findUnitNameAddin(elementFs.Name, ref wUnit, ref hUnit, ref separator);
            string name = string.Empty;
            // When the regex finds no match, the separator defaults to 'x'. A type named
            // 'Standard' with values '900' and '2100' therefore gives '900x2100'.
            if (separator == "")
            {
                separator = "x";
            }
            if (wUnit.Length > 0)
            {
                wUnit = wUnit.Replace(" ", "");
                if (wUnit == "")
                {
                    wUnit = " ";
                }
            }
            // A unit made only of spaces was collapsed to one space above, and that space is then
            // placed on both sides of the separator.
            if (wUnit == " ")
            {
                name = wString + wUnit + separator + wUnit + hString + hUnit;
            }
            else
            {
                name = wString + wUnit + separator + hString + hUnit;
            }
            return name;
        }

        /// <summary>
        /// Matches digits, any text, an x or X, optional spaces, digits and trailing text. It
        /// writes the text after the first number, the separator and the text after the second
        /// number into the ref arguments. Because the first text group is greedy, the last
        /// separator before a number wins; for example, '60x90x120' gives first 'x90', separator
        /// 'x' and second ''. With several matches the last one is kept, and with none the
        /// arguments keep their values.
        /// </summary>
        public static void findUnitNameAddin(string input, ref string first, ref string second, ref string separatorX)
        {
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex(@"(\d+)(?<first>(.*)(\s*))((?<separator>[xX]))(\s*)(\d+)(?<second>(.*)(\s*)(\w*))");
            System.Text.RegularExpressions.MatchCollection matches = regex.Matches(input);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                first = match.Groups["first"].Value;
                second = match.Groups["second"].Value;
                separatorX = match.Groups["separator"].Value;
            }
        }

        /// <summary>
        /// Cuts both strings at their last comma when both contain one, and otherwise at their last
        /// dot when both contain one. If only one of the two strings has the separator, both stay
        /// unchanged. The cut drops everything from the separator onward, so '900,0' and '2100,0'
        /// become '900' and '2100'.
        /// </summary>
        public void getWithoutEmptyDecimals(double number1, double number2, ref string stringNumber1, ref string stringNumber2)
        {
            string number1i = number1.ToString();
            string number2i = number2.ToString();
            int number1Length = number1i.Length;
            int number2Length = number2i.Length;
            int stringNumber1Length = number1i.Length;
            int stringNumber2Length = number2i.Length;

            number1Length = stringNumber1.LastIndexOf(",");
            number2Length = stringNumber2.LastIndexOf(",");
            stringNumber1Length = stringNumber1.LastIndexOf(".");
            stringNumber2Length = stringNumber2.LastIndexOf(".");

            if (number1Length != -1 && number2Length != -1)
            {
                stringNumber1 = stringNumber1.Substring(0, number1Length);
                stringNumber2 = stringNumber2.Substring(0, number2Length);
            }
            else if (stringNumber1Length != -1 && stringNumber2Length != -1)
            {
                stringNumber1 = stringNumber1.Substring(0, stringNumber1Length);
                stringNumber2 = stringNumber2.Substring(0, stringNumber2Length);
            }
        }

        /// <summary>
        /// Returns 'width x height' for a window instance or type. It prefers the element's own
        /// GENERIC_WIDTH and GENERIC_HEIGHT and falls back to its symbol's values when the
        /// element's values read as zero. For a FamilySymbol, both sources are the same element.
        /// The text is cut at the decimal separator, so '900,0' and '1200,0' give '900x1200'.
        /// </summary>
        public string getWxH(Element windowElement)
        {
            FamilySymbol elementFs = null;
            if (windowElement is FamilySymbol)
            {
                elementFs = (FamilySymbol)windowElement;
            }
            if (windowElement is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)windowElement;
                elementFs = fi.Symbol;
            }
            // Both parameters must read back as doubles, or these casts throw.
            double wDouble1 = (double)ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.GENERIC_WIDTH);
            double hDouble1 = (double)ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.GENERIC_HEIGHT);
            double wDouble2 = (double)ParameterUtilsAc.GetParameterValue(elementFs, BuiltInParameter.GENERIC_WIDTH);
            double hDouble2 = (double)ParameterUtilsAc.GetParameterValue(elementFs, BuiltInParameter.GENERIC_HEIGHT);
            double wDouble;
            double hDouble;
            // The numeric fallback needs both instance values to be 0, while the text fallback
            // below tests only the width string against '0.0' and '0,0'.
            if (wDouble1 == 0 && hDouble1 == 0)
            {
                wDouble = wDouble2;
                hDouble = hDouble2;
            }
            else
            {
                wDouble = wDouble1;
                hDouble = hDouble1;
            }
            string wString = ParameterUtilsAc.GetParameter(windowElement, BuiltInParameter.GENERIC_WIDTH).AsValueString();
            string hString = ParameterUtilsAc.GetParameter(windowElement, BuiltInParameter.GENERIC_HEIGHT).AsValueString();
            string wString2 = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_WIDTH).AsValueString();
            string hString2 = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_HEIGHT).AsValueString();
            string wString_, hString_;
            if (wString == "0.0" || wString == "0,0")
            {
                wString_ = wString2;
                hString_ = hString2;
            }
            else
            {
                wString_ = wString;
                hString_ = hString;
            }
            getWithoutEmptyDecimals(wDouble, hDouble, ref wString_, ref hString_);
            return wString_ + "x" + hString_;
        }

        /// <summary>
        /// Forwards the drag start to DragDropEvent subscribers, with the list view as sender.
        /// Without subscribers, a drag does nothing here.
        /// </summary>
        private void ListViewImages_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (DragDropEvent != null)
            {
                DragDropEvent(sender, e);
            }
        }

        /// <summary>
        /// Affects only later calls of the Init overload that takes a category set.
        /// IncludeOnlyCategoryFamilyHavingBuiltinParameter reselects regardless of this flag.
        /// </summary>
        public void SetReselectLeavesForWindowsCase(bool p)
        {
            _reselectLeavesForWindowsCase = p;
        }
    }
}
