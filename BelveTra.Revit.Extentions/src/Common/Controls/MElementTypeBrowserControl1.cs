/*
 * WinForms user control that shows Revit element types as a category, family and type tree, with
 * previews of the selected node in ListViewImages and, optionally, assembly symbols in a second
 * list. Each Init overload stores the application, document and categories, recreates the backing
 * DataTable through InitDataTable, fills it, and builds familyTree nodes tagged with a
 * TreeNodeTagInfo. Selecting a node runs familyTree_AfterSelect, which refills the image list by
 * node level; selecting an item stores its ElementId in selectedElementId. For windows and doors,
 * previews and captions can come from the symbol that GetAssemblyId returns, and the current Revit
 * selection can preselect tree nodes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Linq;
using BelveTra.ElementUtils;
using System.Text.RegularExpressions;
using BelveTra.Revit.Extentions.Forms;


using System.Data;



namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class MElementTypeBrowserControl1 : UserControl
    {
        /// <summary>
        /// Static field, so its value is shared by every instance of this control rather than held
        /// per control.
        /// </summary>
        public static SearchRequestManager _searchRequest;
        /// <summary>
        /// Raised from ListViewImages_ItemDrag with the list view as sender and the
        /// ItemDragEventArgs, so subscribers can start a drag using e.Item, the dragged
        /// ListViewItem, whose Tag holds an ElementId in most fill paths.
        /// </summary>
        public event EventHandler DragDropEvent;
        #region variables
        /// <summary>
        /// _uiApp gives access to the active Revit selection for reselecting nodes; _document is
        /// the document that every collector and GetElement call reads, and
        /// CheckIfDocumentIsNotNull may reset it to null.
        /// </summary>
        UIApplication _uiApp = null;
        Document _document = null;
        /// <summary>
        /// Category ids for the multi-category trees; SetFilteredElementTypes only rebuilds the
        /// tree when this is non-null, so the Init overloads assign it before calling that method.
        /// </summary>
        HashSet<ElementId> familyHash;
        /// <summary>
        /// Tag of the single selected image item, reset to null on every selection change in
        /// ListViewImages_SelectedIndexChanged_1.
        /// </summary>
        ElementId selectedElementId;
        List<int> _curtainWallIds;
        System.Windows.Forms.Form _BIDForm;
        EventHandler _handler;
        /// <summary>
        /// Category that removeFamilyFormDataTable passes to fillTreeView when it rebuilds the tree
        /// after deleting rows; only the category-based Init overloads set it.
        /// </summary>
        ElementId _catId;


        #region onlyOneFamily
        // These are added in case only one family should be showed
        bool onlyOneFamily = false;
        bool onlySkylight = false;
        #endregion

        bool showAllFamilySymbols = false;
        /// <summary>
        /// Exposes the table shared by the fill and tree methods; the fillers create rows through
        /// this property but add them through _dataTable, so both must refer to the same table, and
        /// InitDataTable replaces whatever a caller assigned here.
        /// </summary>
        public System.Data.DataTable DataTable { get {  return _dataTable; } set { _dataTable = value; }  }

        public bool ShowAllFamilySymbols
        {
            get
            {
                return showAllFamilySymbols;
            }
            // Clears the images and re-triggers the current node's selection so the list is
            // rebuilt: assigning null first makes the second assignment a real change, which fires
            // familyTree.AfterSelect again. If no node was selected, the list stays empty.
            set
            {
                showAllFamilySymbols = value;
                ListViewImages.Clear();
                TreeNode node = familyTree.SelectedNode;
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = node;
                ListViewImages.Refresh();
            }
        }

        // in case of type window family per family one type available
        bool onlyOne = true;
        /// <summary>
        /// Type name that the single-argument addTypeImagesToListView compares against each
        /// symbol's Name while onlyOne is true.
        /// </summary>
        String oneElementName = "";
        /// <summary>
        /// When false, set through FamilyInstanceTag, list items are tagged with the id of the
        /// looked-up element instead of the tree tag's TypeId; in the onlyOne branch of
        /// addTypeImagesToListView the items then get no Tag at all.
        /// </summary>
        bool fsTag = true;
        /// <summary>
        /// When true, tree builders for window and door categories show the preview of the symbol
        /// returned by GetAssemblyId instead of the type's own preview.
        /// </summary>
        bool changeImage = true; // if we want to change types image in case of having assembly parameter.
        /// <summary>
        /// When true, list captions get the type's width x height from getWxH and, if an assembly
        /// symbol exists, a second line with its family name and size; only the assembly Init
        /// overload sets it.
        /// </summary>
        bool assemblys = false;

        /// <summary>
        /// Read by the two HashSet-based Init overloads to decide whether the current Revit
        /// selection reselects tree nodes after loading; changed through
        /// SetReselectLeavesForWindowsCase.
        /// </summary>
        bool _reselectLeavesForWindowsCase = true; // if we want to reselect leaves this is true it value

        /// <summary>
        /// Shared between a traversal driver and SetExpandedNode: reset to false before the walk
        /// and set to true by the first matching node, so later matches are expanded but do not
        /// take the selection.
        /// </summary>
        bool _nodeSelected = false;

        #endregion
        /// <summary>
        /// Only builds the designer controls; an Init overload must run before the tree or lists
        /// have content, and every method that reads _dataTable or _document needs that first.
        /// </summary>
        public MElementTypeBrowserControl1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Swaps the right-hand row sizes from 100 % and 0 px to 210 px and 100 %: the image list
        /// keeps a fixed 210 px strip at the top and the assembly list, now docked to fill, takes
        /// the remaining height.
        /// </summary>
        public void AssemblyWindowVisible()
        {
            assemblyListView.Dock = DockStyle.Fill;
            RowStyle rs = new RowStyle(SizeType.Absolute, 210);
            RowStyle rp = new RowStyle(SizeType.Percent, 100);
            RowStyle cs = this.tableLayoutPanel3.RowStyles[0];
            RowStyle cp = this.tableLayoutPanel3.RowStyles[1];
            this.tableLayoutPanel3.RowStyles[0] = rs;
            this.tableLayoutPanel3.RowStyles[1] = rp;
            this.Refresh();
        }

        /// <summary>
        /// Both tables are recreated by InitDataTable; _dataTableAssemblies only holds rows for the
        /// assembly list view.
        /// </summary>
        System.Data.DataTable _dataTable = null;
        System.Data.DataTable _dataTableAssemblies = null;


        /// <summary>
        /// Initializes the current class object with information from the Revit Application and Element category
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="categoryId"></param>
        public void Init(UIApplication uiApp, ElementId categoryId, List<Element> initialSelectedElements = null)
        {
            // Recreates both tables first, so rows from a previous Init do not carry over into the
            // new tree.
            InitDataTable();

            HashSet<int> intialElementsTypeId = null;
            // The live Revit selection is used only when the caller passed no elements; any
            // exception while reading it is swallowed and the control then loads without
            // preselection.
            try
            {
                List<Element> selectedElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                if (initialSelectedElements == null)
                {
                    if (uiApp != null && uiApp != null && uiApp.ActiveUIDocument != null && !BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList(selectedElements))
                    {
                        initialSelectedElements = new List<Element>();
                        foreach (var element in selectedElements)
                        {
                            // Only FamilyInstance elements are kept, because only they have a
                            // Symbol whose id can match a type node's TypeId.
                            if (element != null && element is FamilyInstance)
                            {
                                initialSelectedElements.Add(element);
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            // Collects the distinct integer ids of the instances' types; a failure on one element
            // skips only that element. Example: three selected windows of types 101, 101 and 205
            // give the set {101, 205}.
            if (initialSelectedElements != null && initialSelectedElements.Count > 0)
            {
                intialElementsTypeId = new HashSet<int>();

                foreach (var element in initialSelectedElements)
                {
                    if (element is FamilyInstance)
                    {
                        try
                        {
                            var elementType = ((FamilyInstance)element).Symbol;
                            if (elementType != null && elementType.Id != null && !intialElementsTypeId.Contains(elementType.Id.IntegerValue))
                            {
                                intialElementsTypeId.Add(elementType.Id.IntegerValue);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            // These must be set before FillDataTable, which queries _document, and before
            // fillTreeView, which looks up each row's type in it.
            _catId = categoryId;
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;

            // The table is filled first because fillTreeView builds its nodes from the _dataTable
            // rows, not from the collector.
            FillDataTable(categoryId);
            fillTreeView(categoryId);

            // Reset so that SetExpandedNode can report whether any node of the preselected types
            // was found.
            _nodeSelected = false;
            // Without usable preselected types the first root node is selected; otherwise every
            // root is walked, and if no node matched the code still falls back to the first root.
            if (initialSelectedElements == null || initialSelectedElements.Count == 0 || intialElementsTypeId == null || intialElementsTypeId.Count == 0)
            {
                SelectFirstNode();
            }
            else
            {
                if (familyTree.Nodes.Count > 0)
                {
                    foreach (TreeNode node in familyTree.Nodes)
                    {
                        SetExpandedNode(node, intialElementsTypeId);
                    }
                }

                if (!_nodeSelected)
                {
                    SelectFirstNode();
                }
            }

        }

        /// <summary>
        /// Selecting the first root fires familyTree_AfterSelect, which fills the image list for
        /// that node; on an empty tree nothing changes.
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
        /// Depth-first walk: a node whose tag's TypeId is in the set is expanded with all its
        /// ancestors, and the first such node in pre-order becomes the selected node. Children are
        /// always visited, so later matches are expanded too. Example: with the set {205}, type
        /// node 205 under family F under the category root is selected, and F and the root are
        /// expanded.
        /// </summary>
        private void SetExpandedNode(TreeNode node, HashSet<int> intialElementsTypeId)
        {
            if (node != null)
            {
                if (node.Tag != null)
                {
                    try
                    {
                        // The as cast yields null for tags of another type, which then simply fail
                        // the check instead of throwing.
                        TreeNodeTagInfo tag = node.Tag as TreeNodeTagInfo;
                        if (tag != null && tag.TypeId != null && intialElementsTypeId.Contains(tag.TypeId.IntegerValue))
                        {
                            node.Expand();
                            if (!_nodeSelected)
                            {
                                familyTree.SelectedNode = node;
                                _nodeSelected = true;
                            }

                            // Climbs to the top so the matched node is visible; the loop ends once
                            // Parent returns null above a root node.
                            if (node.Parent != null)
                            {
                                bool search = true;
                                TreeNode parentNode = node.Parent;
                                while (search)
                                {
                                    parentNode.Expand();
                                    parentNode = parentNode.Parent;
                                    if (parentNode == null)
                                    {
                                        search = false;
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
        /// This funciton added in case of only one family need to be showed in the treeview. Useful to 
        /// Window Usecase
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="categoryId"></param>
        /// <param name="selectedElementsIds"></param>
        /// <param name="showAssembies"></param>
        public void Init(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, bool showAssembies)
        {
            // Forces assembly mode whatever the flags were before: tree previews may come from
            // assembly symbols and captions include dimensions.
            changeImage = true;
            assemblys = true;
            InitDataTable();
            _catId = categoryId;
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;
            // The assembly list is filled from the matching families first; the main table then
            // gets one row per selected instance, each recording the instance id, and the tree is
            // built from that table.
            FillDataTableAssembliesForReplace(categoryId);
            FillDataTableAssemblies(categoryId, selectedElementsIds);
            fillTreeView(categoryId);
        }

        /// <summary>
        /// Initializes the current class object with information from the Revit
        /// Application and a set of categories
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash)
        {
            // FillDataTable with a set both clears and rebuilds the tree and adds the rows, so no
            // fillTreeView call follows; each id in familiesHash is used as a category id for
            // OfCategoryId.
            InitDataTable();

            familyHash = familiesHash;
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;
            FillDataTable(familiesHash);

            // Reselecting reads the live Revit selection through _uiApp, so it has to follow the
            // assignments above.
            if (_reselectLeavesForWindowsCase)
            {
                ReselectLeavesForWindowsCase();
            }
        }


        /// <summary>
        /// Initializes the current class object with information from the Revit
        /// Application, a set of categories and the given document
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash, Autodesk.Revit.DB.Document document)
        {
            // Same as the previous overload, except that the collectors read the given document;
            // the selection used for reselecting still comes from uiApp's active UI document.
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
        /// Fills the tree with the given element types of the given categories
        /// </summary>
        public void Init(UIApplication uiApp, Document doc, HashSet<ElementId> categoryHash, HashSet<ElementId> filteredElementTypes, bool filteredFamilies)
        {
            // No InitDataTable call is needed here because SetFilteredElementTypes does it;
            // familyHash must be set first, since the tree is only rebuilt when it is non-null.
            _uiApp = uiApp;
            _document = doc;
            familyHash = categoryHash;
            SetFilteredElementTypes(filteredElementTypes);



            // Sorts the whole tree by node text after it is built, so categories and types appear
            // alphabetically.
            familyTree.Sort();
        }

        /// <summary>
        /// Fills the tree with the given element types
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash, bool filteredFamilies)
        {
            // _document is not assigned here, so the GetElement lookups use the document from an
            // earlier Init; the same set serves both as the category filter and as the list of
            // type ids.
            _uiApp = uiApp;
            familyHash = familiesHash;
            SetFilteredElementTypes(familiesHash);
            ReselectLeavesForWindowsCase();
        }

        /// <summary>
        /// Rebuilds the table from the given type ids and, when familyHash is set, clears the tree
        /// and rebuilds it with one node per category that owns at least one of those types.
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
        /// For each category in familyHash, scans every given id and builds a two-level tree: the
        /// category node, then one child per ElementType of that category. Categories without a
        /// matching type get no node. The work is categories times ids element lookups, and any
        /// exception ends the build silently with the nodes added so far.
        /// </summary>
        private void fillTreeViewFilteredElementTypes(HashSet<ElementId> filteredElementTypes)
        {

            try
            {
                bool skipFurtherNode = false;
                foreach (var catId in familyHash)
                {
                    TreeNode famCategory = null;

                    foreach (var e in filteredElementTypes)
                    {
                        var elem = CollectorUtils.GetElement(_document, e);
                        if (elem is ElementType)
                        {
                            var et = (ElementType)elem;
                            if (et.Category.Id == catId)
                            {
                                if (famCategory == null)
                                {
                                    famCategory = new TreeNode(et.Category.Name);
                                    TreeNodeTagInfo info0 = new TreeNodeTagInfo(catId);
                                    famCategory.Tag = info0;
                                }


                                TreeNode elementTypeNode = new TreeNode(et.Name);

                                // Type nodes carry the category, the type id and a 128x128
                                // preview; the preview can be null, which
                                // addCategoryImagesToListView later replaces with a blank bitmap.
                                TreeNodeTagInfo info = new TreeNodeTagInfo(catId, et.Id, et.GetPreviewImage(new Size(128, 128)));
                                elementTypeNode.Tag = info;
                                famCategory.Nodes.Add(elementTypeNode);
                            }
                        }
                    }
                    if (skipFurtherNode)
                    {
                        break;
                    }
                    else if (famCategory != null)
                    {
                        familyTree.Nodes.Add(famCategory);
                    }
                }

                // With no nodes the image list is emptied; otherwise the first node is reselected
                // through null so AfterSelect fires even when it was already selected.
                if (familyTree.Nodes.Count == 0)
                {
                    ListViewImages.Clear();
                    return;
                }
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = familyTree.Nodes[0];
                ListViewImages.Refresh();



            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Adds one row per id that resolves to an ElementType; FamilyID, FamilyName and InstanceID
        /// stay DBNull because a plain ElementType has no family. A row that throws, for example on
        /// a type whose Category is null, is skipped.
        /// </summary>
        private void FillDataTableFromElementTypesIdList(HashSet<ElementId> filteredElementTypes)
        {
            foreach (var fs in filteredElementTypes)
            {
                var famCategoryId = fs;
                Element elem = CollectorUtils.GetElement(_document, fs);
                if (elem is ElementType)
                {
                    var et = (ElementType)elem;


                    try
                    {
                        DataRow dtRow = DataTable.NewRow();
                        dtRow["CategoryID"] = et.Category.Id;
                        dtRow["CategoryName"] = et.Category.Name;
                        dtRow["TypeID"] = et.Id;
                        dtRow["TypeName"] = et.Name;
                        _dataTable.Rows.Add(dtRow);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Accepts a mix of family and symbol ids: a family contributes one row per symbol, a
        /// symbol contributes its own row, and any other element is ignored. No exception is caught
        /// here.
        /// </summary>
        private void FillDataTableFromFamilyIdList(HashSet<ElementId> filteredFamilies)
        {
            foreach (var f in filteredFamilies)
            {
                var famCategoryId = f;
                Element elem = CollectorUtils.GetElement(_document, f);
                if (elem is Family)
                {
                    var family = elem as Family;
                    foreach (FamilySymbol fs in ElementInfoUtils.Symbols(family))
                    {
                        DataRow dtRow = DataTable.NewRow();
                        dtRow["CategoryID"] = fs.Category.Id;
                        dtRow["CategoryName"] = fs.Category.Name;
                        dtRow["FamilyID"] = fs.Family.Id;
                        dtRow["FamilyName"] = fs.Family.Name;
                        dtRow["TypeID"] = fs.Id;
                        dtRow["TypeName"] = fs.Name;
                        _dataTable.Rows.Add(dtRow);
                    }
                }
                else if (elem is FamilySymbol)
                {
                    var fs = elem as FamilySymbol;
                    DataRow dtRow = DataTable.NewRow();
                    dtRow["CategoryID"] = fs.Category.Id;
                    dtRow["CategoryName"] = fs.Category.Name;
                    dtRow["FamilyID"] = fs.Family.Id;
                    dtRow["FamilyName"] = fs.Family.Name;
                    dtRow["TypeID"] = fs.Id;
                    dtRow["TypeName"] = fs.Name;
                    _dataTable.Rows.Add(dtRow);
                }
            }
        }

        /// <summary>
        /// Takes effect only for trees built afterwards, because the preview source is chosen while
        /// the nodes are created.
        /// </summary>
        public void changeTypeImagesWithAssemblies(bool value)
        {
            changeImage = value;
        }

        /// <summary>
        /// Builds one root for catId, labelled with the category of the first row's type, with one
        /// child per distinct FamilyName in alphabetical order and one grandchild per row. Rows are
        /// grouped by family name, not family id. The root is added even when _dataTable is empty,
        /// and then has no text and no children.
        /// </summary>
        private void fillTreeView(ElementId catId)
        {

            // Deferred query: it reads the table's current rows only when the foreach below
            // starts.
            var FamiliesGroup =
                from row in _dataTable.AsEnumerable()
                orderby row.Field<string>("FamilyName")
                group row by row.Field<string>("FamilyName") into famiyCategory
                select famiyCategory;

            familyTree.Nodes.Clear();

            bool nameFilled = false;
            TreeNode rootNode = new TreeNode();
            bool rootPoint = false;

            TreeNodeTagInfo rootInfo = new TreeNodeTagInfo(catId);
            rootNode.Tag = rootInfo;

            foreach (var famCategory in FamiliesGroup)
            {
                TreeNode familyNode = new TreeNode(famCategory.Key.ToString());
                FamilySymbol last = null;
                foreach (var element in famCategory)
                {
                    TreeNode typeNode = new TreeNode(element["TypeName"].ToString());
                    // DataRow column lookup ignores case when exactly one column matches, so
                    // "TypeId" reaches the TypeID column. The cast to FamilySymbol below throws
                    // for any row whose type is not a FamilySymbol.
                    ElementId typeId = (ElementId)element["TypeId"];
                    Element elem = CollectorUtils.GetElement(_document, typeId);
                    if (!nameFilled)
                    {
                        rootNode.Text = elem.Category.Name;
                        nameFilled = true;
                    }
                    last = (FamilySymbol)elem;

                    TreeNodeTagInfo info = null;
                    // With changeImage on, window and door types look for an assembly symbol on
                    // the type first; if none is found, the row's instance is tried next.
                    if (changeImage)
                    {
                        ElementId assemblyId = null;

                        #region window assembly parameter reading
                        if (catId.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        {
                            assemblyId = GetAssemblyId(elem);

                        }
                        #endregion window assembly parameter reading

                        #region door assembly parameter reading
                        else if (catId.IntegerValue == (int)BuiltInCategory.OST_Doors)
                        {
                            assemblyId = GetAssemblyId(elem);
                        }
                        #endregion door assembly parameter reading

                        if (assemblyId == null)
                        {
                            // InstanceID is only filled by FillDataTableAssemblies; in other rows
                            // the cell is DBNull, the cast to ElementId throws
                            // InvalidCastException and the catch leaves assemblyId null, so the
                            // type's own preview is used.
                            try
                            {
                                ElementId instanceId = (ElementId)element["InstanceId"];
                                if (instanceId != null)
                                {
                                    Element windowInstanceElement = CollectorUtils.GetElement(_document, instanceId);
                                    assemblyId = GetAssemblyId(windowInstanceElement);

                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                        // The node keeps the row's type id but shows the assembly symbol's
                        // preview, so the image belongs to a different symbol than the id in the
                        // tag.
                        if (assemblyId != null)
                        {
                            var win = CollectorUtils.GetElement(_document, assemblyId);

                            var wind = (FamilySymbol)win;
                            info = new TreeNodeTagInfo(catId, (ElementId)element["TypeId"], wind.GetPreviewImage(new Size(128, 128)));
                        }
                        else
                        {

                            info = new TreeNodeTagInfo(catId, (ElementId)element["TypeId"], last.GetPreviewImage(new Size(128, 128)));
                        }
                    }

                    else
                    {

                        info = new TreeNodeTagInfo(catId, (ElementId)element["TypeId"], last.GetPreviewImage(new Size(128, 128)));
                    }
                    typeNode.Tag = info;

                    familyNode.Nodes.Add(typeNode);
                }

                // Family nodes carry the family id taken from the last type of the group; a group
                // always has at least one row, so last is set.
                TreeNodeTagInfo finalInfo = new TreeNodeTagInfo(catId, last.Family.Id);

                familyNode.Tag = finalInfo;

                rootNode.Nodes.Add(familyNode);
            }

            familyTree.Nodes.Add(rootNode);
            if (familyTree.Nodes.Count == 0)
            {
                ListViewImages.Clear();
                return;
            }
            // Reassigning through null forces AfterSelect, which fills ListViewImages for the
            // root.
            familyTree.SelectedNode = null;
            familyTree.SelectedNode = familyTree.Nodes[0];
            ListViewImages.Refresh();
        }


        /// <summary>
        /// Reads the assembly parameter, named by WindowsAssemblyName.AssemblyParameterName, from
        /// an instance and its type, or twice from a type, and returns one id. One value set: that
        /// value; both set: the value only if they compare equal with ==, else null; neither: null.
        /// Example: instance null and type 512 give 512; instance 512 and type 740 give null. Other
        /// element kinds return null.
        /// </summary>
        public ElementId GetAssemblyId(Element window)
        {
            ElementId window_AssemblySymbol = null;
            ElementId window_AssemblyInstance = null;

            if (window is FamilyInstance)
            {
                FamilyInstance window_Instance = window as FamilyInstance;

                window_AssemblyInstance = (ElementId)ParameterUtilsAc.GetParameterValue
                    (window_Instance, WindowsAssemblyName.AssemblyParameterName);
                window_AssemblySymbol = (ElementId)ParameterUtilsAc.GetParameterValue
                    (window_Instance.Symbol, WindowsAssemblyName.AssemblyParameterName);
            }
            else if (window is FamilySymbol)
            {
                // For a type both reads hit the same element and the same parameter.
                window_AssemblyInstance = (ElementId)ParameterUtilsAc.GetParameterValue
                    (window, WindowsAssemblyName.AssemblyParameterName);
                window_AssemblySymbol = (ElementId)ParameterUtilsAc.GetParameterValue
                    ((FamilySymbol)window, WindowsAssemblyName.AssemblyParameterName);

            }

            if (window_AssemblySymbol != null && window_AssemblyInstance == null)
            {
                return window_AssemblySymbol;
            }
            else if (window_AssemblySymbol == null && window_AssemblyInstance != null)
            {
                return window_AssemblyInstance;
            }
            else if (window_AssemblySymbol != null && window_AssemblyInstance != null)
            {

                if (window_AssemblySymbol == window_AssemblyInstance)
                {
                    return window_AssemblyInstance;
                }

            }


            return null;
        }


        /// <summary>
        /// Builds a three-level tree from a mix of family and symbol ids. Family ids are placed per
        /// category from familyHash. The first symbol id met switches to the grouped query, which
        /// builds nodes for every category among all the symbol ids, and then both loops stop, so
        /// later ids and categories are not handled by the family branch. Exceptions end the build
        /// silently.
        /// </summary>
        private void fillTreeViewFiltered(HashSet<ElementId> filteredFamilies)
        {
            try
            {
                // Groups the ids that resolve to a FamilySymbol by category name and, inside each
                // category, by family name; other ids are dropped.
                var FamiliesGroup =
                from e in filteredFamilies
                let fs = CollectorUtils.GetElement(_document, e) as FamilySymbol
                where fs != null
                group fs by fs.Category.Name into g
                select new
                {
                    Key = g.Key,
                    SubGroups = from c in g
                                group c by c.Family.Name into g2
                                select g2
                };


                bool skipFurtherNode = false;
                foreach (var catId in familyHash)
                {
                    TreeNode famCategory = null;

                    foreach (var e in filteredFamilies)
                    {
                        var elem = CollectorUtils.GetElement(_document, e);
                        if (elem is Family)
                        {
                            var family = elem as Family;
                            if (family.FamilyCategory.Id == catId)
                            {
                                if (famCategory == null)
                                {
                                    famCategory = new TreeNode(family.FamilyCategory.Name);
                                    TreeNodeTagInfo info0 = new TreeNodeTagInfo(catId);
                                    famCategory.Tag = info0;
                                }

                                TreeNode subFamCategory = new TreeNode(family.Name);

                                foreach (FamilySymbol fs in ElementInfoUtils.Symbols(family))
                                {
                                    TreeNode elementTypeNode = new TreeNode(fs.Name);
                                    TreeNodeTagInfo info;
                                    if (changeImage)
                                    {
                                        ElementId assemblyId = null;
                                        #region window assembly parameter reading
                                        if (catId.IntegerValue == (int)BuiltInCategory.OST_Windows)
                                        {
                                            assemblyId = GetAssemblyId(fs);
                                        }
                                        #endregion window assembly parameter reading

                                        #region door assembly parameter reading
                                        else if (catId.IntegerValue == (int)BuiltInCategory.OST_Doors)
                                        {
                                            assemblyId = GetAssemblyId(fs);
                                        }
                                        #endregion door assembly parameter reading

                                        if (assemblyId != null)
                                        {
                                            var win = CollectorUtils.GetElement(_document, assemblyId);

                                            var wind = (FamilySymbol)win;
                                            info = new TreeNodeTagInfo(catId, fs.Id, wind.GetPreviewImage(new Size(128, 128)));
                                        }
                                        else
                                        {

                                            info = new TreeNodeTagInfo(catId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                        }
                                    }
                                    else
                                    {
                                        info = new TreeNodeTagInfo(catId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                    }
                                    elementTypeNode.Tag = info;
                                    subFamCategory.Nodes.Add(elementTypeNode);

                                }

                                TreeNodeTagInfo info1 = new TreeNodeTagInfo(catId, family.Id);
                                subFamCategory.Tag = info1;


                                famCategory.Nodes.Add(subFamCategory);
                            }
                        }
                        else if (elem is FamilySymbol)
                        {
                            // Each category group starts a fresh category node; a family node is
                            // kept only if it received types, and a category node only if it
                            // received families.
                            foreach (var familyName in FamiliesGroup)
                            {

                                famCategory = null;
                                foreach (var item in familyName.SubGroups)
                                {
                                    TreeNode subFamCategory = null;
                                    FamilySymbol last = null;
                                    foreach (FamilySymbol fs in item)
                                    {

                                        if (famCategory == null)
                                        {
                                            famCategory = new TreeNode(fs.Category.Name);
                                            TreeNodeTagInfo info0 = new TreeNodeTagInfo(fs.Category.Id);
                                            famCategory.Tag = info0;
                                        }


                                        if (subFamCategory == null)
                                        {
                                            subFamCategory = new TreeNode(item.Key.ToString());

                                        }


                                        TreeNode elementTypeNode = new TreeNode(fs.Name);
                                        last = fs;
                                        TreeNodeTagInfo info;
                                        if (changeImage)
                                        {
                                            ElementId assemblyId = null;
                                            #region window assembly parameter reading
                                            // Here the assembly check uses the symbol's own
                                            // category, because this pass spans several
                                            // categories; the plain-preview tags also use
                                            // fs.Category.Id, while the assembly-preview tag uses
                                            // the outer catId.
                                            if (last.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                                            {
                                                assemblyId = GetAssemblyId(fs);
                                            }
                                            #endregion window assembly parameter reading

                                            #region door assembly parameter reading
                                            else if (last.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                                            {
                                                assemblyId = GetAssemblyId(fs);
                                            }
                                            #endregion door assembly parameter reading

                                            if (assemblyId != null)
                                            {
                                                var win = CollectorUtils.GetElement(_document, assemblyId);

                                                var wind = (FamilySymbol)win;
                                                info = new TreeNodeTagInfo(catId, fs.Id, wind.GetPreviewImage(new Size(128, 128)));
                                            }
                                            else
                                            {

                                                info = new TreeNodeTagInfo(fs.Category.Id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                            }
                                        }
                                        else
                                        {
                                            info = new TreeNodeTagInfo(fs.Category.Id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                        }
                                        elementTypeNode.Tag = info;

                                        subFamCategory.Nodes.Add(elementTypeNode);
                                        TreeNodeTagInfo lastInfo = new TreeNodeTagInfo(fs.Category.Id,last.Family.Id);
                                        subFamCategory.Tag = lastInfo;
                                    }

                                    if (subFamCategory != null && subFamCategory.Nodes.Count > 0)
                                    {
                                        famCategory.Nodes.Add(subFamCategory);
                                    }

                                }
                                if (famCategory != null && famCategory.Nodes.Count > 0)
                                {
                                    familyTree.Nodes.Add(famCategory);
                                }

                            }
                            // The grouped pass already covered every symbol id, so both loops end
                            // after it.
                            skipFurtherNode = true;
                            break;
                        }

                    }


                    if (skipFurtherNode)
                    {
                        break;
                    }
                    else if (famCategory != null)
                    {
                        familyTree.Nodes.Add(famCategory);



                    }
                }

                if (familyTree.Nodes.Count == 0)
                {
                    ListViewImages.Clear();
                    return;
                }
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = familyTree.Nodes[0];
                ListViewImages.Refresh();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Appends one category node per id in familyHash that has element types, with families
        /// sorted by name beneath it and their types beneath those; the tree is not cleared first.
        /// </summary>
        private void fillTreeView()
        {
            foreach (var catId in familyHash)
            {
                var fCollector = new FilteredElementCollector(_document);
                IList<Element> elems = fCollector.OfCategoryId(catId).WhereElementIsElementType().ToElements();
                if (elems.Count == 0)
                {
                    continue;
                }

                var fsFormCategory =

                                from e in elems
                                let fs = e as FamilySymbol
                                where fs != null
                                orderby fs.Family.Name
                                group fs by fs.Family.Name into famiyCategory

                                select famiyCategory;

                // The label comes from the first collected element, which may be a type that is
                // not a FamilySymbol; a category whose types are all of other kinds still gets an
                // empty node.
                TreeNode famCategory = new TreeNode(elems[0].Category.Name);
                TreeNodeTagInfo info0 = new TreeNodeTagInfo(catId);
                famCategory.Tag = info0;
                foreach (var familyName in fsFormCategory)
                {
                    TreeNode subFamCategory = new TreeNode(familyName.Key.ToString());
                    FamilySymbol last = null;
                    foreach (FamilySymbol fs in familyName)
                    {
                        TreeNode elementTypeNode = new TreeNode(fs.Name);
                        last = fs;
                        TreeNodeTagInfo info;
                        if (changeImage)
                        {
                            ElementId assemblyId = null;
                            if (catId.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            {
                                assemblyId = GetAssemblyId(fs);
                            }
                            else if (catId.IntegerValue == (int)BuiltInCategory.OST_Doors)
                            {
                                assemblyId = GetAssemblyId(fs);
                            }

                            if (assemblyId != null)
                            {
                                // The cast requires the assembly id to name a FamilySymbol and
                                // throws for any other element.
                                var assemblySymbol = (FamilySymbol)CollectorUtils.GetElement(_document, assemblyId);
                                info = new TreeNodeTagInfo(catId, fs.Id, assemblySymbol.GetPreviewImage(new Size(128, 128)));
                            }
                            else
                            {
                                info = new TreeNodeTagInfo(catId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                            }
                        }
                        else
                        {
                            info = new TreeNodeTagInfo(catId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                        }
                        elementTypeNode.Tag = info;

                        subFamCategory.Nodes.Add(elementTypeNode);
                    }

                    // The group is never empty, so last is set and its family becomes the family
                    // node's tag.
                    TreeNodeTagInfo info1 = new TreeNodeTagInfo(catId, last.Family.Id);
                    subFamCategory.Tag = info1;


                    famCategory.Nodes.Add(subFamCategory);
                }

                familyTree.Nodes.Add(famCategory);
            }
        }

        /// <summary>
        /// Adds one row per FamilySymbol type of the category; other ElementType kinds are skipped,
        /// and InstanceID stays DBNull.
        /// </summary>
        private void FillDataTable(ElementId categoryId)
        {
            var fCollector = new FilteredElementCollector(_document);
            IList<Element> elems = fCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
            foreach (Element elem in elems)
            {
                if (elem is FamilySymbol)
                {
                    FamilySymbol fs = (FamilySymbol)elem;
                    DataRow dtRow = DataTable.NewRow();
                    dtRow["CategoryID"] = fs.Category.Id;
                    dtRow["CategoryName"] = fs.Category.Name;
                    dtRow["FamilyID"] = fs.Family.Id;
                    dtRow["FamilyName"] = fs.Family.Name;
                    dtRow["TypeID"] = fs.Id;
                    dtRow["TypeName"] = fs.Name;
                    _dataTable.Rows.Add(dtRow);
                }
            }
        }

        /// <summary>
        /// Each id must be a FamilyInstance, since the hard cast throws otherwise. familyMap keeps
        /// one type name per family, and Add throws ArgumentException when two selected instances
        /// share a family. Then, per family, the symbol whose name equals the recorded type name
        /// becomes one row that also records an instance id.
        /// </summary>
        private void FillDataTableAssemblies(ElementId categoryId, List<int> selectedElementsIds)
        {
            Dictionary<Family, string> familyMap = new Dictionary<Family, string>();
            Dictionary<string, FamilyInstance> instanceMap = new Dictionary<string, FamilyInstance>();

            List<Family> familyInstances = new List<Family>();
            List<string> typeInstances = new List<string>();
            List<FamilyInstance> familyInstancesElements = new List<FamilyInstance>();

            foreach (var elem in selectedElementsIds)
            {
                Element e = CollectorUtils.GetElement(_document, elem);
                FamilyInstance fs = (FamilyInstance)e;
                familyInstancesElements.Add(fs);
                typeInstances.Add(fs.Symbol.Name);
                familyInstances.Add(fs.Symbol.Family);
                familyMap.Add(fs.Symbol.Family, fs.Symbol.Name);
            }

            // i pairs entries with selected instances by position, so the n-th family entry gets
            // the n-th instance. Example: ids [A, B] of families F1 and F2 give rows (F1, A) and
            // (F2, B).
            int i = 0;
            foreach (var type in familyMap)
            {
                var instance = familyInstancesElements[i];
                i++;

                foreach (Element element in ElementInfoUtils.Symbols(type.Key))
                {
                    // Only the first symbol with the matching name is used; if none matches, that
                    // family adds no row but still uses up an instance index.
                    if (element.Name == type.Value)
                    {
                        DataRow dtRow = DataTable.NewRow();
                        dtRow["CategoryID"] = element.Category.Id;
                        dtRow["CategoryName"] = element.Category.Name;
                        dtRow["FamilyID"] = type.Key.Id;
                        dtRow["FamilyName"] = type.Key.Name;
                        dtRow["TypeID"] = element.Id;
                        dtRow["TypeName"] = element.Name;
                        dtRow["InstanceID"] = instance.Id;
                        _dataTable.Rows.Add(dtRow);
                        break;
                    }
                }


            }


        }

        /// <summary>
        /// Collects every family in the Windows category whose name contains the assembly name
        /// constant and lists all their symbols, both as rows in _dataTableAssemblies and as items
        /// in assemblyListView. The collector always targets windows; categoryId only chooses the
        /// prefix, and windows and doors use the same constant.
        /// </summary>
        private void FillDataTableAssembliesForReplace(ElementId categoryId)
        {

            string window_AssemblyNamePrefix = "";
            string window_FamilyNamePrefix = "";

            if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
                window_AssemblyNamePrefix = WindowsAssemblyName.AssemblyNameConst;
                window_FamilyNamePrefix = WindowsAssemblyName.AssemblyNameConst;
            }
            else if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                window_AssemblyNamePrefix = WindowsAssemblyName.AssemblyNameConst;
                window_FamilyNamePrefix = WindowsAssemblyName.AssemblyNameConst;
            }

            var fCollectorWindows = new FilteredElementCollector(_document);
            // No WhereElementIsElementType filter, so instances and types both come back; the two
            // branches below map each to its family.
            IList<Element> windows = fCollectorWindows
                .OfCategory(BuiltInCategory.OST_Windows)
                .ToElements();


            Dictionary<ElementId, Family> famUniqueAssembly =
                new Dictionary<ElementId, Family>();
            foreach (Element e in windows)
            {
                if (e is FamilyInstance)
                {
                    FamilyInstance window = (FamilyInstance)e;

                    // isPrefixInStartOfFamilyName uses Contains, so the constant may appear
                    // anywhere in the family name.
                    if (isPrefixInStartOfFamilyName(window.Symbol.Family.Name, window_FamilyNamePrefix))
                    {
                        // Keyed by family id, so each family is kept once however many instances
                        // or types reference it.
                        if (!famUniqueAssembly.Keys.Contains(window.Symbol.Family.Id))
                        {
                            famUniqueAssembly.Add(window.Symbol.Family.Id, window.Symbol.Family);
                        }
                    }

                }
                else if (e is FamilySymbol)
                {
                    FamilySymbol window = (FamilySymbol)e;

                    if (isPrefixInStartOfFamilyName(window.Family.Name, window_FamilyNamePrefix))
                    {
                        if (!famUniqueAssembly.Keys.Contains(window.Family.Id))
                        {
                            famUniqueAssembly.Add(window.Family.Id, window.Family);
                        }
                    }
                }
            }

            foreach (var window in famUniqueAssembly)
            {
                foreach (Element element in ElementInfoUtils.Symbols(window.Value))
                {
                    DataRow dtRow = _dataTableAssemblies.NewRow();
                    dtRow["CategoryID"] = element.Category.Id;
                    dtRow["CategoryName"] = element.Category.Name;
                    dtRow["FamilyID"] = window.Key;
                    dtRow["FamilyName"] = window.Value.Name;
                    dtRow["TypeID"] = element.Id;
                    dtRow["TypeName"] = element.Name;
                    _dataTableAssemblies.Rows.Add(dtRow);

                    ListViewItem itm = new ListViewItem();
                    // A missing preview becomes a blank 128x128 bitmap so every item has an image;
                    // the image key is the symbol's integer id as a string, which itm.ImageKey
                    // repeats.
                    Bitmap bmp = ((ElementType)element).GetPreviewImage(new Size(128, 128));
                    if (bmp == null)
                    {
                        bmp = new Bitmap(128, 128);
                    }

                    imageListAssemblies.Images.Add(element.Id.IntegerValue.ToString(), bmp);

                    var elem = CollectorUtils.GetElement(_document, element.Id);

                    var fs = (FamilySymbol)elem;

                    // The caption is the type's family-name parameter, and the Tag holds the
                    // symbol id for the selection handlers.
                    itm.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                    itm.ImageKey = element.Id.IntegerValue.ToString();
                    itm.Tag = element.Id;
                    assemblyListView.Items.Add(itm);
                }
            }

            assemblyListView.Refresh();
        }

        /// <summary>
        /// Replaces the assembly list contents with the given ids: table, images and items are
        /// cleared first so keys from an earlier fill do not pile up. Family ids contribute every
        /// symbol, symbol ids only themselves, and other elements are skipped.
        /// </summary>
        public void FillDataTableAssembliesForReplaceFiltered(HashSet<ElementId> filteredFamilies)
        {
            var allDocs = DocumentUtils.GetAllDocuments(_document);
            var fCollectorWindows = new FilteredElementCollector(_document);

            IList<Element> windows = fCollectorWindows.OfCategory(BuiltInCategory.OST_Windows)
                .ToElements();

            _dataTableAssemblies.Clear();
            imageListAssemblies.Images.Clear();
            assemblyListView.Clear();

            foreach (var windowElementId in filteredFamilies)
            {
                Element elem = CollectorUtils.GetElement(_document, windowElementId);

                if (elem is Family)
                {
                    var family = elem as Family;

                    foreach (FamilySymbol fs in ElementInfoUtils.Symbols(family))
                    {
                        DataRow dtRow = _dataTableAssemblies.NewRow();
                        dtRow["CategoryID"] = fs.Category.Id;
                        dtRow["CategoryName"] = fs.Category.Name;
                        dtRow["FamilyID"] = family.Id;
                        dtRow["FamilyName"] = family.Name;
                        dtRow["TypeID"] = fs.Id;
                        dtRow["TypeName"] = fs.Name;
                        _dataTableAssemblies.Rows.Add(dtRow);
                        ListViewItem itm = new ListViewItem();
                        Bitmap bmp = fs.GetPreviewImage(new Size(128, 128));
                        if (bmp == null)
                        {
                            bmp = new Bitmap(128, 128);
                        }

                        imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), bmp);


                        itm.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                        itm.ImageKey = fs.Id.IntegerValue.ToString();
                        itm.Tag = fs.Id;
                        assemblyListView.Items.Add(itm);
                    }
                }
                else if (elem is FamilySymbol)
                {
                    var fs = elem as FamilySymbol;


                    DataRow dtRow = _dataTableAssemblies.NewRow();
                    dtRow["CategoryID"] = fs.Category.Id;
                    dtRow["CategoryName"] = fs.Category.Name;
                    dtRow["FamilyID"] = fs.Family.Id;
                    dtRow["FamilyName"] = fs.Family.Name;
                    dtRow["TypeID"] = fs.Id;
                    dtRow["TypeName"] = fs.Name;
                    _dataTableAssemblies.Rows.Add(dtRow);

                    ListViewItem itm = new ListViewItem();
                    Bitmap bmp = fs.GetPreviewImage(new Size(128, 128));
                    
                    if (bmp == null)
                    {
                        bmp = new Bitmap(128, 128);
                    }

                    imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), bmp);


                    itm.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                    itm.ImageKey = fs.Id.IntegerValue.ToString();
                    itm.Tag = fs.Id;
                    assemblyListView.Items.Add(itm);
                }
            }

            assemblyListView.Refresh();
        }

        /// <summary>
        /// Returns true when prefix occurs anywhere in name, using String.Contains, which is
        /// ordinal and case-sensitive; a null name throws NullReferenceException.
        /// </summary>
        public bool isPrefixInStartOfFamilyName(string name, string prefix)
        {
            return name.Contains(prefix);
        }

        /// <summary>
        /// Clears the tree and, for each category id with element types, builds the category,
        /// family and type nodes and adds a row per FamilySymbol, so tree and table come from one
        /// pass. Categories without element types are skipped entirely, and no assembly previews
        /// are used here.
        /// </summary>
        private void FillDataTable(HashSet<ElementId> familiesHash)
        {
            // empty tree
            familyTree.Nodes.Clear();

            // fill with new data
            foreach (var catId in familiesHash)
            {
                var fCollector = new FilteredElementCollector(_document);
                IList<Element> elems = fCollector.OfCategoryId(catId).WhereElementIsElementType().ToElements();
                if (elems.Count == 0)
                {
                    continue;
                }

                // Sorting before grouping makes the families appear alphabetically, because
                // GroupBy keeps the order in which each key first occurs.
                var fsFormCategory = from e in elems
                                     let fs = e as FamilySymbol
                                     where fs != null
                                     orderby fs.Family.Name
                                     group fs by fs.Family.Name into famiyCategory
                                     select famiyCategory;

                TreeNode famCategory = new TreeNode(elems[0].Category.Name);
                TreeNodeTagInfo info0 = new TreeNodeTagInfo(catId);
                famCategory.Tag = info0;
                foreach (var familyName in fsFormCategory)
                {
                    TreeNode subFamCategory = new TreeNode(familyName.Key.ToString());
                    FamilySymbol last = null;
                    foreach (FamilySymbol fs in familyName)
                    {
                        TreeNode elementTypeNode = new TreeNode(fs.Name);
                        last = fs;
                        TreeNodeTagInfo info = new TreeNodeTagInfo(catId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                        elementTypeNode.Tag = info;

                        subFamCategory.Nodes.Add(elementTypeNode);
                    }

                    TreeNodeTagInfo info1 = new TreeNodeTagInfo(catId, last.Family.Id);
                    subFamCategory.Tag = info1;


                    famCategory.Nodes.Add(subFamCategory);
                }

                familyTree.Nodes.Add(famCategory);
                foreach (Element e in elems)
                {
                    if (!(e is FamilySymbol))
                    {
                        continue;
                    }
                    FamilySymbol fs = (FamilySymbol)e;
                    DataRow dtRow = DataTable.NewRow();
                    dtRow["CategoryID"] = fs.Category.Id;
                    dtRow["CategoryName"] = fs.Category.Name;
                    dtRow["FamilyID"] = fs.Family.Id;
                    dtRow["FamilyName"] = fs.Family.Name;
                    dtRow["TypeID"] = fs.Id;
                    dtRow["TypeName"] = fs.Name;
                    _dataTable.Rows.Add(dtRow);
                }

            }
        }

        /// <summary>
        /// Switches list item tags from the tree tag's TypeId to the id of the looked-up element;
        /// only items created afterwards are affected.
        /// </summary>
        public void FamilyInstanceTag()
        {
            fsTag = false;
        }
        /// <summary>
        /// Creates fresh tables, dropping all rows and any table assigned through the DataTable
        /// property. Id columns hold ElementId objects and name columns strings; only the main
        /// table has InstanceID.
        /// </summary>
        private void InitDataTable()
        {
            _dataTable = new System.Data.DataTable("Elements");
            _dataTable.Columns.Add("CategoryID", typeof(ElementId));
            _dataTable.Columns.Add("CategoryName", typeof(string));
            _dataTable.Columns.Add("FamilyID", typeof(ElementId));
            _dataTable.Columns.Add("FamilyName", typeof(string));
            _dataTable.Columns.Add("TypeID", typeof(ElementId));
            _dataTable.Columns.Add("TypeName", typeof(string));
            _dataTable.Columns.Add("InstanceID", typeof(ElementId));

            _dataTableAssemblies = new System.Data.DataTable("Elements");
            _dataTableAssemblies.Columns.Add("CategoryID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add("CategoryName", typeof(string));
            _dataTableAssemblies.Columns.Add("FamilyID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add("FamilyName", typeof(string));
            _dataTableAssemblies.Columns.Add("TypeID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add("TypeName", typeof(string));
        }


        /// <summary>
        /// Removes from table and tree every family whose family-level parameter equals
        /// parameterValue. The family is taken from the first row of each family-name group. Only
        /// Double, Integer and String storage types filter; ElementId and any other value leave the
        /// table unchanged.
        /// </summary>
        public void ExcludeCategoryFamilyHavingBuiltinParameter(
            ElementId catId, BuiltInParameter parameter,
             StorageType st, object parameterValue)
        {
            // orderby buffers all rows on first enumeration, so deleting rows inside the loop does
            // not disturb the iteration.
            var FamiliesGroup =
            from row in _dataTable.AsEnumerable()
            orderby row.Field<string>("FamilyName")
            group row by row.Field<string>("FamilyName") into famiyCategory
            select famiyCategory;


            foreach (var famCategory in FamiliesGroup)
            {
                Family fam = null;

                foreach (var element in famCategory)
                {
                    ElementId typeId = (ElementId)element["TypeId"];
                    Element elem = CollectorUtils.GetElement(_document, typeId);
                    FamilySymbol last = (FamilySymbol)elem;
                    fam = last.Family;
                    break;
                }

                if (fam != null)
                {
                    switch (st)
                    {
                        default:
                            break;
                        case StorageType.Double:
                            // Unboxing needs parameterValue to be a boxed double here, a boxed int
                            // for Integer and a string for String; a boxed int passed for a Double
                            // parameter throws InvalidCastException. Doubles are compared exactly.
                            var famBoolSkylightFilterValue = (Double)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (famBoolSkylightFilterValue == (double)parameterValue)
                            {
                                // Each match deletes that family's rows and rebuilds the whole
                                // tree for _catId, so n matching families rebuild the tree n
                                // times.
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            var famIntSkylightFilterValue = (int)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (famIntSkylightFilterValue == (int)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.String:
                            var famStrSkylightFilterValue = (string)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (famStrSkylightFilterValue == (string)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;

                    }
                }
            }


        }


        /// <summary>
        /// Counterpart of the exclude method: keeps only the families whose parameter equals
        /// parameterValue and removes the rest, with the same unboxing rule, then reselects tree
        /// nodes from the current Revit selection.
        /// </summary>
        public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(
    ElementId catId, BuiltInParameter parameter,
     StorageType st, object parameterValue)
        {
            var FamiliesGroup =
            from row in _dataTable.AsEnumerable()
            orderby row.Field<string>("FamilyName")
            group row by row.Field<string>("FamilyName") into famiyCategory
            select famiyCategory;


            foreach (var famCategory in FamiliesGroup)
            {
                Family fam = null;

                foreach (var element in famCategory)
                {
                    ElementId typeId = (ElementId)element["TypeId"];
                    Element elem = CollectorUtils.GetElement(_document, typeId);
                    FamilySymbol last = (FamilySymbol)elem;
                    fam = last.Family;
                    break;
                }

                if (fam != null)
                {
                    switch (st)
                    {
                        default:
                            break;
                        case StorageType.Double:
                            var famBoolSkylightFilterValue = (Double)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (famBoolSkylightFilterValue != (double)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            var famIntSkylightFilterValue = (int)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (famIntSkylightFilterValue != (int)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.String:
                            var famStrSkylightFilterValue = (string)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (famStrSkylightFilterValue != (string)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;

                    }
                }
            }

            // Any removal rebuilt the tree and selected the root, so the preselected types are
            // selected again here.
            ReselectLeavesForWindowsCase();
        }

        /// <summary>
        /// Reads the FamilyInstances in the current Revit selection and selects and expands the
        /// tree nodes of their types. With no such instances or an empty tree nothing changes; when
        /// types were found but no node matches, the first root is selected. Any exception is
        /// swallowed.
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
        /// Returns the distinct integer ids of each FamilyInstance's type; the set passed in is
        /// replaced, not added to. Non-instances are skipped, a failing element is skipped on its
        /// own, and null is returned only when the loop itself fails.
        /// </summary>
        private static HashSet<int> GetElementsTypeIds(HashSet<int> intialElementsTypeId, List<Element> initialSelectedElements)
        {
            try
            {
                intialElementsTypeId = new HashSet<int>();
                foreach (var element in initialSelectedElements)
                {
                    if (element is FamilyInstance)
                    {
                        try
                        {
                            var elementType = ((FamilyInstance)element).Symbol;
                            if (elementType != null && elementType.Id != null && !intialElementsTypeId.Contains(elementType.Id.IntegerValue))
                            {
                                intialElementsTypeId.Add(elementType.Id.IntegerValue);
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
        /// Returns a new list of the currently selected FamilyInstances; when nothing is selected
        /// the argument comes back unchanged, and on any exception, such as a null _uiApp, the
        /// result is null.
        /// </summary>
        private List<Element> GetElementsFromSelection(List<Element> initialSelectedElements)
        {
            try
            {
                List<Element> selectedElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
                if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && !BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList(selectedElements))
                {

                    initialSelectedElements = new List<Element>();
                    foreach (var element in selectedElements)
                    {
                        if (element != null && element is FamilyInstance)
                        {
                            initialSelectedElements.Add(element);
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
        /// Rows are collected first and deleted afterwards, because deleting while enumerating Rows
        /// would change the collection being iterated. Delete followed by AcceptChanges removes
        /// them from the table, and the tree is then rebuilt from the remaining rows.
        /// </summary>
        private void removeFamilyFormDataTable(Family fam)
        {
            List<DataRow> rowDeleteCOllection = new List<DataRow>();
            foreach (System.Data.DataRow row in _dataTable.Rows)
            {
                if ((ElementId)row["FamilyId"] == fam.Id)
                {
                    rowDeleteCOllection.Add(row);
                    _dataTable.AcceptChanges();
                }
            }
            foreach (var row in rowDeleteCOllection)
            {
                row.Delete();
            }
            _dataTable.AcceptChanges();
            fillTreeView(_catId);
        }

        /// <summary>
        /// Returns the window families whose FAMILY_WINDOW_TYPE_PARAM reads 4, checking through
        /// each family-name group's symbols; the break stops at the first match so each group adds
        /// its family once.
        /// </summary>
        private List<Family> getSkylightFamilies()
        {
            var fCollector = new FilteredElementCollector(_document);
            IList<Element> elems = fCollector.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();

            var fsFormCategory = from e in elems
                                 let fs = e as FamilySymbol
                                 where fs != null
                                 orderby fs.Family.Name
                                 group fs by fs.Family.Name into famiyCategory
                                 select famiyCategory;

            List<Family> ret = new List<Family>();
            foreach (var familyName in fsFormCategory)
            {

                foreach (FamilySymbol fs in familyName)
                {
                    int val = (int)ParameterUtilsAc.GetParameterValue(fs.Family, BuiltInParameter.FAMILY_WINDOW_TYPE_PARAM);
                    if (val == 4)
                    {
                        ret.Add(fs.Family);
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The argument is passed to OfCategoryId, so it must be a category id. Appends one
        /// category node holding only the families whose FAMILY_WINDOW_TYPE_PARAM is 4, each with
        /// all its symbols; nothing is added when none qualifies, and the tree is not cleared
        /// first.
        /// </summary>
        private void FillWithOneFamily(ElementId familyId)
        {
            var fCollector = new FilteredElementCollector(_document);
            IList<Element> elems = fCollector.OfCategoryId(familyId).WhereElementIsElementType().ToElements();
            if (elems.Count == 0)
            {
                return;
            }

            var fsFormCategory = from e in elems
                                 let fs = e as FamilySymbol
                                 where fs != null
                                 orderby fs.Family.Name
                                 group fs by fs.Family.Name into famiyCategory
                                 select famiyCategory;

            TreeNode famCategory = new TreeNode(elems[0].Category.Name);
            TreeNodeTagInfo info0 = new TreeNodeTagInfo(familyId);
            famCategory.Tag = info0;

            List<Family> sfFams = new List<Family>();
            foreach (var familyName in fsFormCategory)
            {

                foreach (FamilySymbol fs in familyName)
                {
                    int val = (int)ParameterUtilsAc.GetParameterValue(fs.Family, BuiltInParameter.FAMILY_WINDOW_TYPE_PARAM);
                    if (val == 4)
                    {
                        sfFams.Add(fs.Family);
                        break;
                    }

                }
            }

            if (sfFams.Count == 0)
            {
                return;
            }

            foreach (var fam in sfFams)
            {
                TreeNode subFamCategory = new TreeNode(fam.Name);
                foreach (FamilySymbol fs in ElementInfoUtils.Symbols(fam))
                {
                    TreeNode elementTypeNode = new TreeNode(fs.Name);

                    // Type tags here get the family id as first argument and the family node's tag
                    // gets null, whereas the other builders pass the category id.
                    TreeNodeTagInfo info = new TreeNodeTagInfo(fam.Id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                    elementTypeNode.Tag = info;

                    subFamCategory.Nodes.Add(elementTypeNode);

                }
                TreeNodeTagInfo info1 = new TreeNodeTagInfo(null, fam.Id);
                subFamCategory.Tag = info1;


                famCategory.Nodes.Add(subFamCategory);
            }
            familyTree.Nodes.Add(famCategory);

            return;
        }


        /// <summary>
        /// Appends one category node listing every family except those whose
        /// FAMILY_WINDOW_TYPE_PARAM is 4. The check reads the family parameter at each symbol, so a
        /// matching family is dropped at its first symbol; the tree is not cleared first.
        /// </summary>
        public void excludingSkylights(ElementId categoryId)
        {
            var fCollector = new FilteredElementCollector(_document);
            IList<Element> elems = fCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
            if (elems.Count == 0)
            {
                return;
            }

            var fsFormCategory = from e in elems
                                 let fs = e as FamilySymbol
                                 where fs != null
                                 orderby fs.Family.Name
                                 group fs by fs.Family.Name into famiyCategory
                                 select famiyCategory;



            TreeNode famCategory = new TreeNode(elems[0].Category.Name);
            TreeNodeTagInfo info0 = new TreeNodeTagInfo(categoryId);
            famCategory.Tag = info0;

            foreach (var familyName in fsFormCategory)
            {
                TreeNode subFamCategory = new TreeNode(familyName.Key.ToString());
                FamilySymbol last = null;
                bool skipSkylight = false;
                foreach (FamilySymbol fs in familyName)
                {
                    int val = (int)ParameterUtilsAc.GetParameterValue(fs.Family, BuiltInParameter.FAMILY_WINDOW_TYPE_PARAM);
                    // The family node built so far is discarded here, since skipSkylight keeps it
                    // from being added.
                    if (val == 4)
                    {
                        skipSkylight = true;
                        break;
                    }
                    TreeNode elementTypeNode = new TreeNode(fs.Name);
                    last = fs;
                    TreeNodeTagInfo info = new TreeNodeTagInfo(categoryId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                    elementTypeNode.Tag = info;

                    subFamCategory.Nodes.Add(elementTypeNode);
                }
                if (!skipSkylight)
                {
                    TreeNodeTagInfo info1 = new TreeNodeTagInfo(categoryId, last.Family.Id);
                    subFamCategory.Tag = info1;


                    famCategory.Nodes.Add(subFamCategory);
                }
            }

            familyTree.Nodes.Add(famCategory);
        }


        /// <summary>
        /// With showAll, appends a node for each category listed by FillCategories that has element
        /// types in _document; otherwise appends only categoryId's node, or nothing when it has no
        /// types. The tree is not cleared first, and categoryId is ignored when showAll is true.
        /// </summary>
        public void FillWithFamilies(ElementId categoryId, bool showAll)
        {
            if (showAll)
            {
                // This local shadows the familyHash field, so the field keeps its value.
                HashSet<ElementId> familyHash = new HashSet<ElementId>();
                FillCategories(_document, ref familyHash);

                foreach (var catId in familyHash)
                {
                    var fCollector = new FilteredElementCollector(_document);
                    IList<Element> elems = fCollector.OfCategoryId(catId).WhereElementIsElementType().ToElements();
                    if (elems.Count == 0)
                    {
                        continue;
                    }

                    var fsFormCategory =

                                    from e in elems
                                    let fs = e as FamilySymbol
                                    where fs != null
                                    orderby fs.Family.Name
                                    group fs by fs.Family.Name into famiyCategory

                                    select famiyCategory;

                    TreeNode famCategory = new TreeNode(elems[0].Category.Name);
                    TreeNodeTagInfo info0 = new TreeNodeTagInfo(catId);
                    famCategory.Tag = info0;
                    foreach (var familyName in fsFormCategory)
                    {
                        TreeNode subFamCategory = new TreeNode(familyName.Key.ToString());
                        FamilySymbol last = null;
                        foreach (FamilySymbol fs in familyName)
                        {
                            TreeNode elementTypeNode = new TreeNode(fs.Name);
                            last = fs;
                            TreeNodeTagInfo info = new TreeNodeTagInfo(catId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                            elementTypeNode.Tag = info;

                            subFamCategory.Nodes.Add(elementTypeNode);
                        }

                        TreeNodeTagInfo info1 = new TreeNodeTagInfo(catId, last.Family.Id);
                        subFamCategory.Tag = info1;


                        famCategory.Nodes.Add(subFamCategory);
                    }

                    familyTree.Nodes.Add(famCategory);
                }
            }
            else
            {
                var fCollector = new FilteredElementCollector(_document);
                IList<Element> elems = fCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
                if (elems.Count == 0)
                {
                    return;
                }

                var fsFormCategory =

                                from e in elems
                                let fs = e as FamilySymbol
                                where fs != null
                                orderby fs.Family.Name
                                group fs by fs.Family.Name into famiyCategory

                                select famiyCategory;

                TreeNode famCategory = new TreeNode(elems[0].Category.Name);
                TreeNodeTagInfo info0 = new TreeNodeTagInfo(categoryId);
                famCategory.Tag = info0;
                foreach (var familyName in fsFormCategory)
                {
                    TreeNode subFamCategory = new TreeNode(familyName.Key.ToString());
                    FamilySymbol last = null;
                    foreach (FamilySymbol fs in familyName)
                    {
                        TreeNode elementTypeNode = new TreeNode(fs.Name);
                        last = fs;
                        TreeNodeTagInfo info = new TreeNodeTagInfo(categoryId, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                        elementTypeNode.Tag = info;

                        subFamCategory.Nodes.Add(elementTypeNode);
                    }

                    TreeNodeTagInfo info1 = new TreeNodeTagInfo(categoryId, last.Family.Id);
                    subFamCategory.Tag = info1;


                    famCategory.Nodes.Add(subFamCategory);
                }

                familyTree.Nodes.Add(famCategory);
            }
        }
        #region Form Event
        /// <summary>
        /// Fills the image list by node depth: level 0 lists the tag of each child, level 1 lists
        /// the node itself, level 2 shows the single type with focus. Nodes without a tag are
        /// ignored; a tag of another type makes the cast throw. Images are added to
        /// ImageListImagesLarge on every selection and are not removed here.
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
        /// Builds one item per child of rootNode from the child's TreeNodeTagInfo: preview image,
        /// family-name caption and optionally assembly sizes. Items are added in one AddRange and
        /// then the first is selected. A null _document clears tree and list instead.
        /// </summary>
        private void addCategoryImagesToListView(ElementId catId, TreeNode rootNode)
        {
            CheckIfDocumentIsNotNull();

            if (_document != null)
            {


                List<ListViewItem> items = new List<ListViewItem>();

                foreach (TreeNode subCategoryNode in rootNode.Nodes)
                {

                    TreeNodeTagInfo tag = (TreeNodeTagInfo)subCategoryNode.Tag;
                    // A missing preview is replaced by a blank bitmap and stored back in the tag,
                    // so later selections of this node reuse it.
                    if (tag.PreviewImage == null)
                    {
                        tag.PreviewImage = new Bitmap(128, 128);
                    }

                    ListViewItem itm = new ListViewItem();
                    ImageListImagesLarge.Images.Add(tag.TypeId.IntegerValue.ToString(), tag.PreviewImage);
                    var elem = CollectorUtils.GetElement(_document, tag.TypeId);

                    // The cast requires the child's TypeId to name an ElementType; exceptions in
                    // this method are not caught.
                    var fs = (ElementType)elem;

                    itm.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_FAMILY_NAME);

                    if (assemblys)
                    {
                        // Example: with a type sized 900 by 1200 whose assembly symbol belongs to
                        // family F, the caption reads the family name, " / 900x1200", then a new
                        // line with "F : " and the assembly's own size from getWxH.
                        string assemblyWxH = " / " + getWxH(fs);
                        itm.Text += assemblyWxH;

                        var elementAssemblyId = GetAssemblyId(fs);
                        if (elementAssemblyId != null)
                        {
                            var elemWindow = CollectorUtils.GetElement(_document, elementAssemblyId);

                            var windowSymbol = (FamilySymbol)elemWindow;
                            itm.Text = itm.Text + "\n" + windowSymbol.Family.Name + " : " + getWxH(windowSymbol);

                        }
                    }

                    itm.ImageKey = tag.TypeId.IntegerValue.ToString();
                    if (fsTag)
                    {
                        itm.Tag = tag.TypeId;
                    }
                    else
                    {
                        itm.Tag = elem.Id;
                    }
                    items.Add(itm);

                }

                if (items != null)
                {
                    ListViewImages.Items.AddRange(items.ToArray());
                }
                // Selecting the first item raises SelectedIndexChanged, which sets
                // selectedElementId and runs any handlers added through
                // selectedItemChangedCallBack.
                if (ListViewImages.Items.Count >= 1)
                {
                    ListViewImages.Items[0].Selected = true;
                }
            }
            else
            {
                ClearItems();
            }
        }

        /// <summary>
        /// Any exception from GetHashCode, including the NullReferenceException when _document is
        /// already null, sets _document to null; the list fillers then clear the control instead of
        /// querying.
        /// </summary>
        private void CheckIfDocumentIsNotNull()
        {
            try
            {
                int val = _document.GetHashCode();

            }
            catch (Exception ex)
            {
                _document = null;
            }
        }

        /// <summary>
        /// Returns " / " plus the assembly symbol's size from FormatDefaultName, or an empty string
        /// when the type has no assembly id or the id does not resolve to a FamilySymbol.
        /// </summary>
        private string GetAssemblysWidthHeightAsString(FamilySymbol fs)
        {
            string ret = string.Empty;
            ElementId assemblyId = GetAssemblyId(fs);
            if (assemblyId != null)
            {

                ElementId elementAssemblyId = GetAssemblyId(fs);
                var elem = CollectorUtils.GetElement(_document, elementAssemblyId);

                if (elem is FamilySymbol)
                {
                    var fsAssembly = (FamilySymbol)elem;
                    string wxh = FormatDefaultName(fsAssembly);
                    ret = " / " + wxh;
                }
            }

            return ret;
        }

        /// <summary>
        /// Shows one item built from rootNode's own tag, in the same way the category method builds
        /// an item for each child; exceptions while building it are swallowed and leave the list
        /// empty.
        /// </summary>
        private void addTypeImagesToListView(ElementId elementId, TreeNode rootNode)
        {
            CheckIfDocumentIsNotNull();

            if (_document != null)
            {
                List<ListViewItem> items = new List<ListViewItem>();

                try
                {
                    TreeNode node = rootNode;
                    {

                        TreeNodeTagInfo tag = (TreeNodeTagInfo)node.Tag;
                        if (tag.PreviewImage == null)
                        {
                            tag.PreviewImage = new Bitmap(128, 128);
                        }
                        ListViewItem itm = new ListViewItem();
                        ImageListImagesLarge.Images.Add(tag.TypeId.IntegerValue.ToString(), tag.PreviewImage);
                        var elem = CollectorUtils.GetElement(_document, tag.TypeId);

                        var fs = (ElementType)elem;

                        itm.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                        if (assemblys)
                        {
                            string assemblyWxH = " / " + getWxH(fs);
                            itm.Text += assemblyWxH;

                            var elementAssemblyId = GetAssemblyId(fs);
                            if (elementAssemblyId != null)
                            {
                                var elemWindow = CollectorUtils.GetElement(_document, elementAssemblyId);

                                var windowSymbol = (FamilySymbol)elemWindow;
                                itm.Text = itm.Text + "\n" + windowSymbol.Family.Name + " : " + getWxH(windowSymbol);

                            }
                        }

                        itm.ImageKey = tag.TypeId.IntegerValue.ToString();
                        if (fsTag)
                        {
                            itm.Tag = tag.TypeId;
                        }
                        else
                        {
                            itm.Tag = elem.Id;
                        }
                        items.Add(itm);
                    }



                }
                catch
                {

                }

                if (items != null)
                {
                    ListViewImages.Items.AddRange(items.ToArray());
                }
                if (ListViewImages.Items.Count >= 1)
                {
                    ListViewImages.Items[0].Selected = true;

                }
            }
            else
            {
                ClearItems();
            }
        }

        /// <summary>
        /// Empties both the tree and the image list, used when _document is unavailable; exceptions
        /// are swallowed.
        /// </summary>
        public void ClearItems()
        {
            try
            {
                if (this.familyTree != null && this.familyTree.Nodes != null)
                {
                    this.familyTree.Nodes.Clear();
                }
                if (this.ListViewImages != null && this.ListViewImages.Items != null)
                {
                    this.ListViewImages.Items.Clear();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Lists the symbols of the family with this id: while onlyOne is true only symbols whose
        /// Name equals oneElementName, otherwise every symbol. A non-family id makes the cast
        /// throw, which the catch swallows, leaving the list empty.
        /// </summary>
        private void addTypeImagesToListView(ElementId elementId)
        {
            CheckIfDocumentIsNotNull();

            if (_document != null)
            {
                try
                {
                    var elem = CollectorUtils.GetElement(_document, elementId);
                    if (elem == null) return;

                    var family = (Family)elem;
                    if (family == null) return;

                    foreach (FamilySymbol fs in ElementInfoUtils.Symbols(family))
                    {
                        if (fs == null) continue;

                        // In this branch the Tag is set only when fsTag is true, so with fsTag off
                        // the items carry no id and selecting them leaves selectedElementId null.
                        if (onlyOne)
                        {
                            if (fs.Name == oneElementName)
                            {
                                Bitmap bmp = fs.GetPreviewImage(new Size(128, 128));
                                if (bmp == null)
                                {
                                    bmp = new Bitmap(128, 128);
                                }

                                ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), bmp);
                                ListViewItem itm = new ListViewItem();
                                itm.Name = fs.Name;
                                itm.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                itm.ImageKey = fs.Id.IntegerValue.ToString();
                                if (fsTag)
                                {
                                    itm.Tag = fs.Id;
                                }
                                ListViewImages.Items.Add(itm);
                            }
                        }
                        else
                        {
                            Bitmap bmp = fs.GetPreviewImage(new Size(128, 128));
                            if (bmp == null)
                            {
                                bmp = new Bitmap(128, 128);
                            }


                            ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), bmp);
                            ListViewItem itm = new ListViewItem();
                            itm.Name = fs.Name;
                            itm.Text = (string)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                            itm.ImageKey = fs.Id.IntegerValue.ToString();
                            itm.Tag = fs.Id;

                            ListViewImages.Items.Add(itm);
                        }

                    }

                    if (ListViewImages.Items.Count >= 1)
                    {
                        ListViewImages.Items[0].Selected = true;

                    }
                }
                catch
                {

                }
            }
            else
            {
                ClearItems();
            }
        }

        /// <summary>
        /// Shows the single FamilySymbol with this id, selects and focuses it, and moves keyboard
        /// focus to the list. The cast sits before the try, so an ElementType that is not a
        /// FamilySymbol raises InvalidCastException to the AfterSelect caller.
        /// </summary>
        private void addCTypeImagesToListView(ElementId elementId)
        {
            CheckIfDocumentIsNotNull();

            if (_document != null)
            {
                var typeElem = CollectorUtils.GetElement(_document, elementId);
                if (typeElem == null) return;

                var fSymbol = (FamilySymbol)typeElem;
                if (fSymbol != null)
                {

                    try
                    {
                        Bitmap bmp = fSymbol.GetPreviewImage(new Size(128, 128));
                        if (bmp == null)
                        {
                            bmp = new Bitmap(128, 128);
                        }

                        ImageListImagesLarge.Images.Add(fSymbol.Id.IntegerValue.ToString(), bmp);
                        ListViewItem itm = new ListViewItem();
                        itm.Name = fSymbol.Name;
                        itm.Text = (string)ParameterUtilsAc.GetParameterValue(fSymbol, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                        if (assemblys)
                        {
                            string assemblyWxH = " / " + getWxH(fSymbol);
                            itm.Text += assemblyWxH;

                            var elementAssemblyId = GetAssemblyId(fSymbol);
                            if (elementAssemblyId != null)
                            {
                                var elemWindow = CollectorUtils.GetElement(_document, elementAssemblyId);

                                var windowSymbol = (FamilySymbol)elemWindow;
                                itm.Text = itm.Text + "\n" + windowSymbol.Family.Name + " : " + getWxH(windowSymbol);

                            }
                        }
                        itm.ImageKey = fSymbol.Id.IntegerValue.ToString();
                        if (fsTag)
                        {
                            itm.Tag = fSymbol.Id;
                        }
                        else
                        {
                            itm.Tag = typeElem.Id;
                        }
                        // Turning off UseItemStyleForSubItems lets the sub-item keep its own
                        // white-on-blue colours; sub-items are only drawn in the Details view.
                        itm.UseItemStyleForSubItems = false;
                        itm.SubItems.Add(new ListViewItem.ListViewSubItem(itm, "subitem", System.Drawing.Color.White, System.Drawing.Color.Blue, itm.Font));

                        ListViewImages.Items.Add(itm);
                        // Selecting and focusing the item raises SelectedIndexChanged, so
                        // selectedElementId points at this symbol.
                        ListViewImages.Items[0].Selected = true;
                        ListViewImages.Items[0].Focused = true;
                        ListViewImages.Focus();
                    }
                    catch
                    {

                    }
                }
            }
            else
            {
                ClearItems();
            }
        }

        /// <summary>
        /// selectedElementId is cleared on every change and set only when exactly one item is
        /// selected; MultiSelect is off, so that is the usual case. The Tag must be an ElementId or
        /// null, or the cast throws.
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
        #endregion

        #region public refrence funcitons

        /// <summary>
        /// Panel1 is the fixed panel, so the tree keeps this width when the control is resized.
        /// </summary>
        public void setSplitterDistance(int dist)
        {
            this.splitContainer1.SplitterDistance = dist;
        }

        public int getSplitterDistance()
        {
            return this.splitContainer1.SplitterDistance;
        }

        /// <summary>
        /// Stores the handler in _handler; this method does not subscribe it to any event.
        /// </summary>
        public void okButtonCallback(EventHandler handler)
        {
            this._handler = handler;
        }

        /// <summary>
        /// Handlers are added, not replaced, so calling this twice with one handler runs it twice
        /// per change.
        /// </summary>
        public void selectedItemChangedCallBack(EventHandler handler)
        {
            ListViewImages.SelectedIndexChanged += handler;
        }

        /// <summary>
        /// Same subscription as AssemblySelectionChangedCallback; using both with one handler calls
        /// it twice per change.
        /// </summary>
        public void selectedItemAssemblyChangedCallBack(EventHandler handler)
        {
            assemblyListView.SelectedIndexChanged += handler;
        }

        /// <summary>
        /// Wraps the EventHandler through its Invoke method so it fits AfterSelect; the handler
        /// receives the TreeViewEventArgs as EventArgs and runs after familyTree_AfterSelect, which
        /// InitializeComponent subscribed first.
        /// </summary>
        public void treeAfterSelectCallBack(EventHandler handler)
        {
            this.familyTree.AfterSelect += new TreeViewEventHandler(handler.Invoke);

        }

        public void AssemblySelectionChangedCallback(EventHandler handler)
        {
            this.assemblyListView.SelectedIndexChanged += handler;
        }

        #endregion

        /// <summary>
        /// Replaces the ref argument with a new set of 39 built-in model category ids read from the
        /// document's category settings; the caller's previous set is not modified.
        /// </summary>
        private static void FillCategories(Document oDocument, ref HashSet<ElementId> familyHash)
        {
            Categories cats = oDocument.Settings.Categories;
            Category category = null;

            familyHash = new HashSet<ElementId>();

            category = cats[BuiltInCategory.OST_DuctTerminal];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_BoundaryConditions];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_CableTrayFitting];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Casework];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Columns];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_CommunicationDevices];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_ConduitFitting];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_DataDevices];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Doors];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_DuctAccessory];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_DuctFitting];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_ElectricalEquipment];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_ElectricalFixtures];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Entourage];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_FireAlarmDevices];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Furniture];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_FurnitureSystems];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_GenericModel];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_LightingDevices];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_LightingFixtures];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Mass];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_MechanicalEquipment];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_NurseCallDevices];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Parking];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_PipeAccessory];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_PipeFitting];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Planting];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_PlumbingFixtures];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_SecurityDevices];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Site];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_SpecialityEquipment];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Sprinklers];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_StructuralColumns];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_StructConnections];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_StructuralFoundation];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_StructuralFraming];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_StructuralStiffener];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_TelephoneDevices];
            familyHash.Add(category.Id);

            category = cats[BuiltInCategory.OST_Windows];
            familyHash.Add(category.Id);
        }

        private void assemblyListView_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a size caption from the type's width and height value strings, trimmed by
        /// getWithoutEmptyDecimals, plus the unit text and separator that findUnitNameAddin finds
        /// in the type name. Example: the name "900 x 1200mm" gives first " ", separator "x" and
        /// second "mm"; first becomes a single space, so the caption is width, space, x, space,
        /// height and "mm".
        /// </summary>
        private string FormatDefaultName(FamilySymbol elementFs)
        {
            string sepX = string.Empty;
            string first = string.Empty;
            string second = string.Empty;
            double fsDbl = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_WIDTH).AsDouble();
            double fs1Dbl = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_HEIGHT).AsDouble();
            string fsStr = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_WIDTH).AsValueString();
            string fs1Str = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.GENERIC_HEIGHT).AsValueString();
            getWithoutEmptyDecimals(fsDbl, fs1Dbl, ref fsStr, ref fs1Str);

            findUnitNameAddin(elementFs.Name, ref first, ref second, ref sepX);
            string wxh = string.Empty;
            // Without a separator in the name "x" is used, and first and second stay empty, so the
            // caption is width, "x", height.
            if (sepX == "")
            {
                sepX = "x";
            }
            if (first.Length > 0)
            {
                first = first.Replace(" ", "");
                if (first == "")
                {
                    first = " ";
                }
            }

            if (first == " ")
            {
                wxh = fsStr + first + sepX + first + fs1Str + second;
            }
            else
            {
                wxh = fsStr + first + sepX + fs1Str + second;
            }

            return wxh;
        }

        /// <summary>
        /// The pattern reads digits, then group first up to an x or X, optional spaces, digits,
        /// then group second to the end. Greedy .* lets first reach the last x that is followed by
        /// digits. Since second runs to the end there is normally one match, and the loop keeps the
        /// last; with no match the ref values keep what the caller passed.
        /// </summary>
        public static void findUnitNameAddin(string input, ref string first, ref string second, ref string separatorX)
        {
            Regex regex = new Regex(@"(\d+)(?<first>(.*)(\s*))((?<separator>[xX]))(\s*)(\d+)(?<second>(.*)(\s*)(\w*))");

            MatchCollection mc = regex.Matches(input);


            foreach (Match m in mc)
            {
                first = m.Groups["first"].Value;
                second = m.Groups["second"].Value;
                separatorX = m.Groups["separator"].Value;
            }
        }

        /// <summary>
        /// Cuts both strings at their last comma if both contain one, otherwise at their last dot
        /// if both contain one; the result depends only on the two strings. Anything after the cut,
        /// including unit text, is dropped. Example: "900.0" and "1200.0" become "900" and "1200";
        /// "900,5" and "1200,0" become "900" and "1200"; if only one string has a separator, both
        /// stay unchanged.
        /// </summary>
        public void getWithoutEmptyDecimals(double number1, double number2, ref string stringNumber1,
            ref string stringNumber2)
        {

            string strNumber1 = number1.ToString();
            string strNumber2 = number2.ToString();

            int indexOfDecimalPart1 = strNumber1.Length;
            int indexOfDecimalPart2 = strNumber2.Length;

            int indexOfIntegerPart1 = strNumber1.Length;
            int indexOfIntegerPart2 = strNumber2.Length;


            indexOfDecimalPart1 = stringNumber1.LastIndexOf(",");
            indexOfDecimalPart2 = stringNumber2.LastIndexOf(",");

            indexOfIntegerPart1 = stringNumber1.LastIndexOf(".");
            indexOfIntegerPart2 = stringNumber2.LastIndexOf(".");

            if (indexOfDecimalPart1 != -1 && indexOfDecimalPart2 != -1)
            {
                stringNumber1 = stringNumber1.Substring(0, indexOfDecimalPart1);
                stringNumber2 = stringNumber2.Substring(0, indexOfDecimalPart2);
            }
            else if (indexOfIntegerPart1 != -1 && indexOfIntegerPart2 != -1)
            {
                stringNumber1 = stringNumber1.Substring(0, indexOfIntegerPart1);
                stringNumber2 = stringNumber2.Substring(0, indexOfIntegerPart2);
            }
        }

        /// <summary>
        /// Returns width x height for an instance or a type: the instance's numbers are used unless
        /// both width and height read 0, then the type's. The strings are chosen separately: the
        /// type's are used only when the instance width string is exactly "0.0" or "0,0". Both are
        /// then trimmed by getWithoutEmptyDecimals. For a FamilySymbol argument instance and type
        /// are the same element.
        /// </summary>
        public string getWxH(Element windowElement)
        {
            FamilySymbol fs = null;
            if (windowElement is FamilySymbol)
            {
                fs = (FamilySymbol)windowElement;
            }
            if (windowElement is FamilyInstance)
            {
                FamilyInstance famInstance = (FamilyInstance)windowElement;
                fs = famInstance.Symbol;
            }
            double inst_width = (double)ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.GENERIC_WIDTH);
            double inst_height = (double)ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.GENERIC_HEIGHT);

            double type_width = (double)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.GENERIC_WIDTH);
            double type_height = (double)ParameterUtilsAc.GetParameterValue(fs, BuiltInParameter.GENERIC_HEIGHT);

            double width = 0;
            double heigth = 0;
            if (inst_width == 0 && inst_height == 0)
            {
                width = type_width;
                heigth = type_height;
            }
            else
            {
                width = inst_width;
                heigth = inst_height;
            }

            string inst_str_width = ParameterUtilsAc.GetParameter(windowElement, BuiltInParameter.GENERIC_WIDTH).AsValueString();
            string inst_str_height = ParameterUtilsAc.GetParameter(windowElement, BuiltInParameter.GENERIC_HEIGHT).AsValueString();
            string type_str_width = ParameterUtilsAc.GetParameter(fs, BuiltInParameter.GENERIC_WIDTH).AsValueString();
            string type_str_height = ParameterUtilsAc.GetParameter(fs, BuiltInParameter.GENERIC_HEIGHT).AsValueString();

            string wStr;
            string hStr;

            if (inst_str_width == "0.0" || inst_str_width == "0,0")
            {
                wStr = type_str_width;
                hStr = type_str_height;
            }

            else
            {
                wStr = inst_str_width;
                hStr = inst_str_height;
            }

            getWithoutEmptyDecimals(width, heigth, ref wStr, ref hStr);
            return wStr + "x" + hStr;
        }

        /// <summary>
        /// Raises DragDropEvent when an image item is dragged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListViewImages_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The null check avoids a NullReferenceException when no handler is subscribed to
            // DragDropEvent.
            if (DragDropEvent != null)
            {
                DragDropEvent(sender, e);
            }
        }

        /// <summary>
        /// Affects only later Init calls; it does not reselect anything by itself.
        /// </summary>
        public void SetReselectLeavesForWindowsCase(bool p)
        {
            _reselectLeavesForWindowsCase = p;
        }
    }

}
