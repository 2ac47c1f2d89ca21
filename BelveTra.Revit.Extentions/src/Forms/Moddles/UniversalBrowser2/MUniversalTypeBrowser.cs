/*
 * Lets the user browse the family types of a Revit document in a tree and pick one from a
 * thumbnail list. An Init overload binds the document, then fills _dataTable, builds familyTree
 * nodes, or both; each node's TreeNodeTagInfo tag carries ids and a 128x128 preview. Selecting a
 * node raises familyTree_AfterSelect, which normalizes the node depth and passes the node to one
 * of the add...ToListView handlers. Those handlers turn the node's type leaves into ListViewItems
 * tagged with an ElementId, which the selection handler copies to selectedElementId. Flags such as
 * changeImage, assemblys and fsTag must be set before the tree is built or a node is selected.
 */
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Controls;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static BelveTra.ElementUtils.ParameterUtilsAc;
using System.Text.RegularExpressions;
using System.Drawing;
using Color = System.Drawing.Color;

namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{
    /// <summary>
    /// InitializeComponent builds the layout. familyTree fills the fixed-width left pane of
    /// splitContainer1. The right pane stacks ListViewImages over assemblyListView in
    /// tableLayoutPanel3, whose second row starts at 0 pixels, so only the thumbnails show until
    /// AssemblyWindowVisible swaps the row styles.
    /// </summary>
    public class MUniversalTypeBrowser : UserControl
    {
        /// <summary>
        /// Raised from ListViewImages_ItemDrag with the list view as sender and the original
        /// ItemDragEventArgs. The dragged item is a ListViewItem whose Tag is normally the type's
        /// ElementId.
        /// </summary>
        public event EventHandler DragDropEvent;

        /// <summary>
        /// Maps a name to a custom grouping label. The DataTable fillers pass a type name, while
        /// fillTreeViewFiltered passes a family name and drops that family when the result is an
        /// empty string. It is invoked without a null check, so it must be assigned before
        /// FillDataTableFromFamilyIdList, the HashSet Init overloads or the grouped branch of
        /// fillTreeViewFiltered run.
        /// </summary>
        public Func<string, string> _getCustomGroupingFieldFromTypeName = null;
        /// <summary>
        /// Second-level grouping label computed from the whole FamilySymbol. If it is still null
        /// when fillTreeViewFiltered reaches a type id, it is replaced by GetTypeCommentsOrEmpty,
        /// so types are grouped by their type comments.
        /// </summary>
        public Func<FamilySymbol, string> _getCustomGroupingField2FromTypeName = null;
        public static SearchRequestManager _searchRequest;

        private bool onlyOneFamily = false;
        private bool onlySkylight = false;
        /// <summary>
        /// Backing field of ShowAllFamilySymbols.
        /// </summary>
        private bool showAllFamilySymbols = false;
        /// <summary>
        /// Read only by the family-level addTypeImagesToListView overload. While true, only types
        /// whose name equals oneElementName are listed there.
        /// </summary>
        private bool onlyOne = true;
        private string oneElementName = "";
        /// <summary>
        /// True by default, so list items are tagged with the type id from the node tag.
        /// FamilyInstanceTag clears it, after which the handlers tag items with elem.Id. In that
        /// state the onlyOne branch of the family-level overload leaves Tag unset.
        /// </summary>
        private bool fsTag = true;
        /// <summary>
        /// When true, the tree builders that consult it give window and door leaves the preview of
        /// the type returned by GetAssemblyId instead of their own. It is set by
        /// changeTypeImagesWithAssemblies and by the assembly Init overload.
        /// </summary>
        private bool changeImage = true;
        /// <summary>
        /// Set only by the assembly Init overload. When true, list captions get a " / WxH" suffix
        /// and, if an assembly type is found, a second line with that type's family name and size.
        /// </summary>
        private bool assemblys = false;
        private UIApplication _uiApp;
        /// <summary>
        /// Either the active document or one passed to an Init overload. CheckIfDocumentIsNotNull
        /// sets it to null when probing it throws, and the list handlers then clear the control
        /// instead of filling it.
        /// </summary>
        private Document _document;
        /// <summary>
        /// Holds the id set passed to the HashSet Init overloads. fillTreeView() and
        /// fillTreeViewFiltered iterate it as their outer key set, so it must be non-empty for
        /// those builders to add anything.
        /// </summary>
        private HashSet<ElementId> familyHash;
        /// <summary>
        /// Id from the single selected list item's Tag. It is null when no item is selected.
        /// </summary>
        private ElementId selectedElementId;

        /// <summary>
        /// Defaults to true. While true, the two- and three-argument HashSet Init overloads reapply
        /// the current Revit selection to the freshly built tree. SetReselectLeavesForWindowsCase
        /// changes it, and the filtered Init overload reselects regardless.
        /// </summary>
        private bool _reselectLeavesForWindowsCase = true;

        /// <summary>
        /// Shared between the callers and the recursive SetExpandedNode walk. Callers reset it to
        /// false before a walk, the first matching leaf sets it so that only this leaf becomes
        /// SelectedNode, and callers check it afterwards to fall back to SelectFirstNode.
        /// </summary>
        private bool _nodeSelected = false;

        private List<int> _curtainWallIds;

        private Form _BIDForm;
        private EventHandler _handler;
        /// <summary>
        /// Category passed to the category-based Init overloads. removeFamilyFormDataTable rebuilds
        /// the single-category tree from it after deleting rows.
        /// </summary>
        private ElementId _catId;

        /// <summary>
        /// Holds one row per family type with category, family and type ids and names, an optional
        /// InstanceID and an optional grouping label. fillTreeView builds the single-category tree
        /// from it, and the Include/Exclude filters delete rows from it.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// Holds the same first six columns as _dataTable, without InstanceID and
        /// CustomGroupingField. It is filled in step with assemblyListView, one row per listed
        /// assembly type.
        /// </summary>
        private DataTable _dataTableAssemblies;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The designer gives tableLayoutPanel3's second row a height of 0. Replacing row 0 with an
        /// absolute 210-pixel style and row 1 with a 100% style gives the thumbnails a fixed band,
        /// and the docked assembly list takes the rest of the height.
        /// </summary>
        public void AssemblyWindowVisible()
        {
            assemblyListView.Dock = DockStyle.Fill;
            RowStyle s1 = new RowStyle(SizeType.Absolute, 210);
            RowStyle s2 = new RowStyle(SizeType.Percent, 100);
            tableLayoutPanel3.RowStyles[0] = s1;
            tableLayoutPanel3.RowStyles[1] = s2;
            this.Refresh();
        }

        /// <summary>
        /// The setter replaces the same field the fillers add rows to, so the getter's NewRow and
        /// the field's Rows.Add always refer to one table. Every Init overload except the filtered
        /// one calls InitDataTable, which replaces the table again.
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

        public bool ShowAllFamilySymbols
        {
            get
            {
                return showAllFamilySymbols;
            }

            set
            {
                // The value itself only takes effect through the list refresh that follows.
                showAllFamilySymbols = value;
                // ListView.Clear removes the items and columns, but ImageListImagesLarge keeps the
                // images it already holds.
                ListViewImages.Clear();
                var currentNode = familyTree.SelectedNode;

                // Assigning the same node again would not raise AfterSelect. Clearing first and
                // then restoring the node forces familyTree_AfterSelect to run and repopulate the
                // list that was just emptied.
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = currentNode;

                if (familyTree.SelectedNode != null)
                {
                    familyTree.SelectedNode.Expand();
                }
                ListViewImages.Refresh();
            }
        }

        /// <summary>
        /// Only creates the designer controls. No document is bound and the tree is empty until an
        /// Init overload runs.
        /// </summary>
        public MUniversalTypeBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Category browser: lists every family type of categoryId, grouped by family under one
        /// root, and preselects the types of the given elements. When none are given, it preselects
        /// the types of the family instances currently selected in Revit. Example: selected windows
        /// of types 123, 123 and 456 give the set {123, 456}; every matching leaf and its ancestors
        /// are expanded, and the first match met depth-first becomes SelectedNode. Without any
        /// match the first root is selected and expanded.
        /// </summary>
        public void Init(UIApplication uiApp, ElementId categoryId, List<Element> initialSelectedElements = null)
        {
            // Creates fresh tables so that repeated Init calls do not accumulate rows from an
            // earlier category.
            InitDataTable();

            HashSet<int> hashSetIntialElementsTypeId = null;
            try
            {
                // The selection read sits in a try with an empty catch, so any failure leaves
                // initialSelectedElements as passed. Null entries and entries that are not
                // FamilyInstance are dropped, because only instances have a Symbol to match
                // against tree leaves.
                var selection = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                if (initialSelectedElements == null && uiApp != null && uiApp != null && uiApp.ActiveUIDocument != null && !CollectionUtils.IsNullOrEmptyIList(selection))
                {
                    initialSelectedElements = new List<Element>();
                    foreach (var item in selection)
                    {
                        if (item != null && item is FamilyInstance)
                        {
                            initialSelectedElements.Add(item);
                        }
                    }
                }
            }
            catch
            {


            }
            // Collects the integer ids of the instances' types, so instances sharing a type
            // collapse to one entry. An instance whose Symbol read throws is skipped.
            if (initialSelectedElements != null && initialSelectedElements.Count > 0)
            {
                hashSetIntialElementsTypeId = new HashSet<int>();
                foreach (var item in initialSelectedElements)
                {
                    if (item is FamilyInstance)
                    {
                        try
                        {
                            // Each Symbol read has its own try, so one unreadable instance does
                            // not stop the others from being collected.
                            var fs = (item as FamilyInstance).Symbol;
                            if (fs != null && fs.Id != null)
                            {
                                if (!hashSetIntialElementsTypeId.Contains(fs.Id.IntegerValue))
                                {
                                    hashSetIntialElementsTypeId.Add(fs.Id.IntegerValue);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            _catId = categoryId;
            _uiApp = uiApp;
            // Unlike the filtered overload, this overload always reads from the active document.
            _document = uiApp.ActiveUIDocument.Document;
            // Must run before fillTreeView, which builds its nodes only from the rows of
            // _dataTable.
            FillDataTable(categoryId);

            fillTreeView(categoryId);
            // fillTreeView has already selected the root. Resetting the flag lets SetExpandedNode
            // record the first matching leaf instead.
            _nodeSelected = false;
            if (initialSelectedElements == null || initialSelectedElements.Count == 0 || hashSetIntialElementsTypeId == null || hashSetIntialElementsTypeId.Count == 0)
            {
                // Fallback when nothing was passed or selected, or when no element was a family
                // instance with a readable type.
                SelectFirstNode();
            }
            else
            {
                if (familyTree.Nodes.Count > 0)
                {
                    foreach (TreeNode item in familyTree.Nodes)
                    {
                        SetExpandedNode(item, hashSetIntialElementsTypeId);
                    }

                    // No leaf matched a selected type, for example because the selection belongs
                    // to another category.
                    if (!_nodeSelected)
                    {
                        SelectFirstNode();
                    }
                }
            }
        }

        /// <summary>
        /// Selects and expands the first top-level node. This raises AfterSelect, which fills the
        /// thumbnail list. With an empty tree nothing happens and the list keeps its current
        /// content.
        /// </summary>
        private void SelectFirstNode()
        {
            if (familyTree.Nodes.Count > 0)
            {
                familyTree.SelectedNode = familyTree.Nodes[0];
                if (familyTree.SelectedNode != null)
                {
                    familyTree.SelectedNode.Expand();
                }
            }
        }

        /// <summary>
        /// Depth-first walk over node and all its descendants. A node matches when the IntegerValue
        /// of its tag's TypeId is in the set. Each match is expanded together with every ancestor
        /// up to the root. Only the first match in walk order becomes SelectedNode, guarded by
        /// _nodeSelected. Nodes with no tag, a tag of another type or a null TypeId are skipped,
        /// but their children are still visited.
        /// </summary>
        private void SetExpandedNode(TreeNode node, HashSet<int> intialElementsTypeId)
        {
            if (node != null)
            {
                if (node.Tag != null)
                {
                    try
                    {
                        TreeNodeTagInfo tagInfo = node.Tag as TreeNodeTagInfo;
                        if (tagInfo != null && tagInfo.TypeId != null)
                        {
                            // The set stores integer values, so a tag matches on the integer of
                            // its TypeId alone.
                            if (intialElementsTypeId.Contains(tagInfo.TypeId.IntegerValue))
                            {
                                node.Expand();
                                if (!_nodeSelected)
                                {
                                    familyTree.SelectedNode = node;
                                    _nodeSelected = true;
                                }
                                if (node.Parent != null)
                                {
                                    // Climbs through every parent up to the root, expanding each,
                                    // so the match is visible however deep it sits.
                                    bool search = true;
                                    TreeNode searchNode = node.Parent;
                                    while (search)
                                    {
                                        searchNode.Expand();
                                        searchNode = searchNode.Parent;
                                        if (searchNode == null)
                                        {
                                            search = false;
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
                // Children are visited whether the parent matched, failed or had no tag, so every
                // matching leaf in the tree gets expanded.
                foreach (TreeNode item in node.Nodes)
                {
                    SetExpandedNode(item, intialElementsTypeId);
                }
            }
        }

        /// <summary>
        /// Assembly mode: turns on changeImage and assemblys, fills assemblyListView with the types
        /// of every window family whose name contains the assembly marker, and builds the tree only
        /// from the types of the given instances. selectedElementsIds must be FamilyInstance ids
        /// from distinct families, as FillDataTableAssemblies requires.
        /// </summary>
        public void Init(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, bool showAssembies)
        {
            // Both flags stay set for later builds and list fills, because no other Init overload
            // resets them.
            changeImage = true;
            assemblys = true;
            InitDataTable();
            _catId = categoryId;
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;
            // Appends to assemblyListView and its image list without clearing them first.
            FillDataTableAssembliesForReplace(categoryId);

            FillDataTableAssemblies(categoryId, selectedElementsIds);
            // Each row built here carries InstanceID, which fillTreeView uses to look for an
            // assembly on the instance when the type itself has none.
            fillTreeView(categoryId);
        }

        /// <summary>
        /// Multi-category browser: treats familiesHash as category ids and builds one root per
        /// category that has types. FillDataTable clears the tree and fills it directly, writing
        /// table rows as it goes. _getCustomGroupingFieldFromTypeName must be assigned beforehand,
        /// because it is called for every type row.
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash)
        {
            InitDataTable();
            // Kept so that fillTreeView() can rebuild the tree from the same category ids later.
            familyHash = familiesHash;
            _uiApp = uiApp;
            _document = uiApp.ActiveUIDocument.Document;
            FillDataTable(familiesHash, _getCustomGroupingFieldFromTypeName);
            // These two overloads never call SelectFirstNode. With reselection off, no node is
            // selected and the thumbnail list stays empty until the user clicks.
            if (_reselectLeavesForWindowsCase)
            {
                ReselectLeavesForWindowsCase();
            }


        }

        /// <summary>
        /// Same as the two-argument overload, but types are collected from the given document. The
        /// reselection step still reads the selection of uiApp's active document.
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash, Document document)
        {
            InitDataTable();
            familyHash = familiesHash;
            _uiApp = uiApp;
            _document = document;
            FillDataTable(familiesHash, _getCustomGroupingFieldFromTypeName);
            if (_reselectLeavesForWindowsCase)
            {
                ReselectLeavesForWindowsCase();
            }


        }

        /// <summary>
        /// Filtered browser: familiesHash holds family or type ids, which SetFilteredFamilies
        /// expands to type ids before building the tree. The grouping callbacks are stored first
        /// because the tree build calls them. Afterwards the method reapplies the current Revit
        /// selection, selects the first root, then sorts the whole tree alphabetically and ignores
        /// sort failures.
        /// </summary>
        public void Init(UIApplication uiApp, HashSet<ElementId> familiesHash, bool filteredFamilies, Func<string, string> getCustomGroupingFieldFromTypeName, Document document = null, Func<FamilySymbol, string> getCustomGroupingField2FromTypeName = null)
        {
            _getCustomGroupingFieldFromTypeName = getCustomGroupingFieldFromTypeName;
            _getCustomGroupingField2FromTypeName = getCustomGroupingField2FromTypeName;
            _uiApp = uiApp;
            // A null document falls back to the active document of uiApp.
            if (document == null)
            {
                _document = uiApp.ActiveUIDocument.Document;
            }
            else
            {
                _document = document;
            }

            // The same id set becomes the outer loop of fillTreeViewFiltered, so it must contain
            // at least one entry or nothing is built.
            familyHash = familiesHash;
            SetFilteredFamilies(familiesHash);
            ReselectLeavesForWindowsCase();
            SelectFirstNode();
            try
            {
                // Sorting after selection keeps the selected node object but can move it to
                // another position.
                familyTree.Sort();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Normalizes mixed ids into type ids. A Family id contributes every FamilySymbol from
        /// fam.Symbols(), a FamilySymbol id contributes itself, and ids that do not resolve or
        /// resolve to other elements contribute nothing. Duplicates merge in the HashSet. Example:
        /// a family with types 11 and 12, plus type 12 listed separately, yields {11, 12}.
        /// </summary>
        public void SetFilteredFamilies(HashSet<ElementId> filteredFamilies)
        {
            HashSet<ElementId> val = new HashSet<ElementId>();
            foreach (ElementId item in filteredFamilies)
            {
                var el = CollectorUtils.GetElement(_document, item);
                Family fam = el as Family;
                if (fam != null)
                {
                    foreach (FamilySymbol fs in fam.Symbols())
                    {
                        val.Add(fs.Id);
                    }
                }
                else
                {
                    FamilySymbol fs = el as FamilySymbol;
                    if (fs != null)
                    {
                        val.Add(fs.Id);
                    }

                }
            }
            // Only type ids reach the tree builder, so whenever val and familyHash are non-empty
            // it builds the grouped symbol layout.
            fillTreeViewFiltered(val);
        }

        /// <summary>
        /// Appends one row per type for each id: every symbol of a Family id, or the single type of
        /// a FamilySymbol id. Other elements are ignored. CustomGroupingField is the callback's
        /// label for the type name, and InstanceID stays DBNull.
        /// </summary>
        private void FillDataTableFromFamilyIdList(HashSet<ElementId> filteredFamilies)
        {
            foreach (ElementId filteredFamily in filteredFamilies)
            {
                Element element = CollectorUtils.GetElement(_document, filteredFamily);
                if (element is Family)
                {
                    Family fam = element as Family;
                    foreach (FamilySymbol fs in fam.Symbols())
                    {
                        DataRow dr = DataTable.NewRow();
                        dr["CategoryID"] = fs.Category.Id;
                        dr["CategoryName"] = fs.Category.Name;
                        dr["FamilyID"] = fs.Family.Id;
                        dr["FamilyName"] = fs.Family.Name;
                        dr["TypeID"] = fs.Id;
                        dr["TypeName"] = fs.Name;
                        dr["CustomGroupingField"] = _getCustomGroupingFieldFromTypeName(fs.Name);

                        _dataTable.Rows.Add(dr);
                    }
                }
                else if (element is FamilySymbol)
                {
                    FamilySymbol fs = element as FamilySymbol;
                    DataRow dr = DataTable.NewRow();
                    dr["CategoryID"] = fs.Category.Id;
                    dr["CategoryName"] = fs.Category.Name;
                    dr["FamilyID"] = fs.Family.Id;
                    dr["FamilyName"] = fs.Family.Name;
                    dr["TypeID"] = fs.Id;
                    dr["TypeName"] = fs.Name;
                    dr["CustomGroupingField"] = _getCustomGroupingFieldFromTypeName(fs.Name);

                    _dataTable.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Only affects trees built after the call, because existing nodes keep the previews
        /// already captured in their tags.
        /// </summary>
        public void changeTypeImagesWithAssemblies(bool value)
        {
            changeImage = value;
        }

        /// <summary>
        /// Builds one category root from _dataTable. Each FamilyName group becomes a family node,
        /// and each row a type leaf tagged with catId, its type id and a 128x128 preview. The root
        /// is named after the category of the first resolved type and is always added, even for an
        /// empty table, in which case it has no text and no children. Finally the root is
        /// reselected so that AfterSelect refills the list.
        /// </summary>
        private void fillTreeView(ElementId catId)
        {
            // Deferred query over the rows: they are grouped by their FamilyName string and the
            // groups ordered by that key with the default string comparer, so family nodes appear
            // alphabetically.
            var familyTypesGroup = from myRow in _dataTable.AsEnumerable()
                                   select new { fs = myRow, familyName = myRow.Field<string>("FamilyName") }
                 into a
                                   group a.fs by a.familyName
                 into g
                                   orderby g.Key
                                   select g;

            familyTree.Nodes.Clear();
            // Stays false until the first row has been processed, so the root's text is taken from
            // that row's category only once.
            bool firstTime = false;
            TreeNode root = new TreeNode();
            root.Tag = new TreeNodeTagInfo(catId, null, null);
            foreach (var item in familyTypesGroup)
            {
                TreeNode familyRootNode = new TreeNode(item.Key.ToString());
                FamilySymbol fs = null;
                foreach (DataRow row in item)
                {
                    TreeNode typeNode = new TreeNode(row["TypeName"].ToString());
                    // DataRow column lookup falls back to a case-insensitive match, so TypeId
                    // resolves to the TypeID column.
                    ElementId eid = (ElementId)row["TypeId"];
                    Element elem = CollectorUtils.GetElement(_document, eid);
                    if (!firstTime)
                    {
                        root.Text = elem.Category.Name;
                        firstTime = true;
                    }
                    // Rows come from type collectors, so the element is cast as a FamilySymbol. fs
                    // keeps the group's last type, whose family id tags the family node.
                    fs = (FamilySymbol)elem;
                    TreeNodeTagInfo tagInfo = null;
                    if (changeImage)
                    {
                        ElementId assemblyId = null;
                        // Only window and door types consult the assembly parameter on the type
                        // itself, and both branches do the same thing.
                        if (catId.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        {
                            assemblyId = GetAssemblyId(elem);
                        }
                        else if (catId.IntegerValue == (int)BuiltInCategory.OST_Doors)
                        {
                            assemblyId = GetAssemblyId(elem);
                        }

                        // No assembly on the type, so the row's InstanceID is tried next; only
                        // assembly-mode rows fill that column. For other rows the DBNull cast
                        // throws and is swallowed, leaving assemblyId null.
                        if (assemblyId == null)
                        {
                            try
                            {
                                var instanceId = (ElementId)row["InstanceId"];
                                if (instanceId != null)
                                {
                                    var x = CollectorUtils.GetElement(_document, instanceId);
                                    assemblyId = GetAssemblyId(x);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }

                        // With an assembly, the leaf shows the assembly type's preview but keeps
                        // the original type id, so selecting it still yields the original type.
                        if (assemblyId != null)
                        {
                            var x = CollectorUtils.GetElement(_document, assemblyId);
                            FamilySymbol newFs = (FamilySymbol)x;
                            tagInfo = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"], newFs.GetPreviewImage(new Size(128, 128)));
                        }
                        else
                        {
                            tagInfo = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"], fs.GetPreviewImage(new Size(128, 128)));

                        }
                    }
                    else
                    {
                        tagInfo = new TreeNodeTagInfo(catId, (ElementId)row["TypeId"], fs.GetPreviewImage(new Size(128, 128)));
                    }
                    typeNode.Tag = tagInfo;
                    familyRootNode.Nodes.Add(typeNode);
                }
                // Tagged with the family id of the group's last type and no image. Groups from
                // GroupBy are never empty, so fs is set.
                familyRootNode.Tag = new TreeNodeTagInfo(catId, fs.Family.Id, null);


                root.Nodes.Add(familyRootNode);
            }
            familyTree.Nodes.Add(root);

            if (familyTree.Nodes.Count != 0)
            {
                familyTree.SelectedNode = null;
                familyTree.SelectedNode = familyTree.Nodes[0];

                if (familyTree.SelectedNode != null)
                {
                    familyTree.SelectedNode.Expand();
                }

                ListViewImages.Refresh();

            }
            else
            {
                ListViewImages.Clear();
            }
        }

        /// <summary>
        /// Reads the ElementId-valued parameter named WindowsAssemblyName.AssemblyParameterName
        /// twice and reconciles the two values. For an instance the reads hit the instance and its
        /// Symbol; for a type both reads hit the type itself. Any other element returns null.
        /// </summary>
        public ElementId GetAssemblyId(Element window)
        {
            ElementId assyFs = null;
            ElementId assyFi = null;
            if (window is FamilyInstance)
            {
                var fi = window as FamilyInstance;
                assyFi = (ElementId)ParameterUtilsAc.GetParameterValue(fi, WindowsAssemblyName.AssemblyParameterName);
                assyFs = (ElementId)ParameterUtilsAc.GetParameterValue(fi.Symbol, WindowsAssemblyName.AssemblyParameterName);

            }
            else if (window is FamilySymbol)
            {
                assyFi = (ElementId)ParameterUtilsAc.GetParameterValue(window, WindowsAssemblyName.AssemblyParameterName);

                assyFs = (ElementId)ParameterUtilsAc.GetParameterValue((FamilySymbol)window, WindowsAssemblyName.AssemblyParameterName);
            }
            // Example: instance unset and type 700 gives 700, instance 700 and type unset gives
            // 700, both 700 gives 700, while 700 against 701, or neither set, gives null.
            if (assyFs != null && assyFi == null)
            {
                return assyFs;
            }
            else if (assyFs == null && assyFi != null)
            {
                return assyFi;
            }
            else if (assyFs != null && assyFi != null)
            {
                // ElementId's == operator compares ids by value, so two separately read ids for
                // the same element count as equal.
                if (assyFs == assyFi)
                {
                    return assyFi;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the tree from a set of ids, looping over familyHash as keys. A Family id whose
        /// category equals the key adds a family node with all its types under that key's root. The
        /// first FamilySymbol id met switches to grouped mode, builds every category from query gg
        /// and ends both loops. Any exception aborts the rest of the build and keeps the nodes
        /// already added.
        /// </summary>
        private void fillTreeViewFiltered(HashSet<ElementId> filteredFamilies)
        {
            familyTree.Nodes.Clear();
            try
            {
                // Resolves each id to a FamilySymbol, drops everything else, groups the types by
                // category name and, inside each category, by family name. The query is deferred,
                // so the elements are resolved when the grouped branch enumerates it.
                var gg =
                    from e in filteredFamilies
                    let fs = CollectorUtils.GetElement(_document, e) as FamilySymbol
                    where fs != null
                    group fs by fs.Category.Name into g
                    select new
                    {
                        X = g.Key,
                        SubGroups = from c in g
                                    group c by c.Family.Name into g2
                                    select g2
                    };

                // Set once the grouped layout is built, which ends both loops. The grouped pass
                // already used every type id in gg, so repeating it for the next key would add the
                // same roots again.
                bool symbolsGrouped = false;
                foreach (ElementId key in familyHash)
                {
                    TreeNode root = null;
                    foreach (ElementId e in filteredFamilies)

                    {
                        var x = CollectorUtils.GetElement(_document, e);
                        // A family is added only under the key equal to its category, so it
                        // appears once even though every key scans all ids.
                        if (x is Family)
                        {
                            var fam = x as Family;
                            if (fam.FamilyCategory.Id == key)
                            {
                                if (root == null)
                                {
                                    root = new TreeNode(fam.FamilyCategory.Name);
                                    root.Tag = new TreeNodeTagInfo(key, null, null);
                                }
                                TreeNode catRoot = new TreeNode(fam.Name);
                                foreach (FamilySymbol fs in fam.Symbols())
                                {
                                    TreeNode tn = new TreeNode(fs.Name);
                                    TreeNodeTagInfo tagInfo;
                                    // Same assembly preview swap as fillTreeView, applied only
                                    // when the key is the window or door category.
                                    if (changeImage)
                                    {
                                        ElementId assemblyId = null;
                                        if (key.IntegerValue == (int)BuiltInCategory.OST_Windows)
                                        {
                                            assemblyId = GetAssemblyId(fs);
                                        }
                                        else if (key.IntegerValue == (int)BuiltInCategory.OST_Doors)
                                        {
                                            assemblyId = GetAssemblyId(fs);
                                        }

                                        if (assemblyId != null)
                                        {
                                            var assemblyElement = CollectorUtils.GetElement(_document, assemblyId);
                                            FamilySymbol newFs = (FamilySymbol)assemblyElement;
                                            tagInfo = new TreeNodeTagInfo(key, fs.Id, newFs.GetPreviewImage(new Size(128, 128)));
                                        }
                                        else
                                        {
                                            tagInfo = new TreeNodeTagInfo(key, fs.Id, fs.GetPreviewImage(new Size(128, 128)));

                                        }
                                    }
                                    else
                                    {
                                        tagInfo = new TreeNodeTagInfo(key, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                                    }
                                    tn.Tag = tagInfo;
                                    catRoot.Nodes.Add(tn);
                                }

                                // The family node's tag carries the family id and no image, which
                                // the level handlers do not treat as a leaf.
                                catRoot.Tag = new TreeNodeTagInfo(key, fam.Id, null);

                                root.Nodes.Add(catRoot);
                            }
                        }
                        else if (x is FamilySymbol)
                        {
                            // Default second level: the type's Type Comments, or -Empty- when they
                            // are blank.
                            if (_getCustomGroupingField2FromTypeName == null)
                            {
                                _getCustomGroupingField2FromTypeName = GetTypeCommentsOrEmpty;
                            }

                            // Grouped layout from outermost to innermost: category root,
                            // second-level label, family-name label, family node, type leaf.
                            // Example: type W1 of family Win-A, with type comments Ext and family
                            // label Alu, ends up at Windows > Ext > Alu > Win-A > W1.
                            foreach (var gg2 in gg)
                            {
                                // root is reused as the node for the current category, and a fresh
                                // one is created with that group's first type.
                                root = null;
                                TreeNode cat2Root = null;
                                TreeNode cat3Root = null;
                                foreach (var gg3 in gg2.SubGroups)
                                {
                                    // A family whose custom label is an empty string is left out
                                    // entirely, together with all its types.
                                    if (_getCustomGroupingFieldFromTypeName(gg3.Key) == "")
                                    {
                                        continue;
                                    }

                                    // The family node is looked up again for each type, so all
                                    // types of a family collect in one node.
                                    TreeNode catRoot = null;
                                    FamilySymbol fs = null;
                                    foreach (FamilySymbol fss in gg3)
                                    {
                                        if (root == null)
                                        {
                                            root = new TreeNode(fss.Category.Name);
                                            root.Tag = new TreeNodeTagInfo(fss.Category.Id, null, null);
                                        }
                                        // Searches the whole category root for an existing node
                                        // with this label, so types that share a label merge under
                                        // one node.
                                        cat2Root = FindCreateCustomGroupingNode(_getCustomGroupingField2FromTypeName(fss), root);
                                        if (cat2Root == null)
                                        {
                                            cat2Root = new TreeNode(_getCustomGroupingField2FromTypeName(fss));
                                            // Grouping nodes are tagged with category id -1 and no
                                            // type. The level handlers never read these tags; they
                                            // read the tags of descendant leaves.
                                            cat2Root.Tag = new TreeNodeTagInfo(new ElementId(-1), null, null);

                                        }

                                        // The third-level label is searched only under the current
                                        // second-level node, so the same label can appear under
                                        // several second-level nodes.
                                        cat3Root = FindCreateCustomGroupingNode(_getCustomGroupingFieldFromTypeName(gg3.Key), cat2Root);
                                        if (cat3Root == null)
                                        {
                                            cat3Root = new TreeNode(_getCustomGroupingFieldFromTypeName(gg3.Key));
                                            cat3Root.Tag = new TreeNodeTagInfo(new ElementId(-1), null, null);

                                        }

                                        // The search runs under cat2Root, which also reaches the
                                        // family node inside any of its cat3Root children.
                                        catRoot = FindCreateCustomGroupingNode(gg3.Key.ToString(), cat2Root);
                                        if (catRoot == null)
                                        {
                                            // A newly created family node receives its tag after
                                            // its first leaf has been added.
                                            catRoot = new TreeNode(gg3.Key.ToString());
                                        }

                                        TreeNode tn = new TreeNode(fss.Name);

                                        fs = fss;
                                        TreeNodeTagInfo tagInfo;
                                        if (changeImage)
                                        {
                                            ElementId assemblyId = null;
                                            // In the grouped layout the assembly check uses the
                                            // type's own category, not the loop key.
                                            if (fs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                                            {
                                                assemblyId = GetAssemblyId(fss);
                                            }
                                            else if (fs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                                            {
                                                assemblyId = GetAssemblyId(fss);
                                            }
                                            if (assemblyId != null)
                                            {
                                                var assemblyElement = CollectorUtils.GetElement(_document, assemblyId);
                                                FamilySymbol newFs = (FamilySymbol)assemblyElement;
                                                tagInfo = new TreeNodeTagInfo(key, fss.Id, newFs.GetPreviewImage(new Size(128, 128)));
                                            }
                                            else
                                            {
                                                tagInfo = new TreeNodeTagInfo(fss.Category.Id, fss.Id, fss.GetPreviewImage(new Size(128, 128)));

                                            }
                                        }
                                        else
                                        {
                                            tagInfo = new TreeNodeTagInfo(fss.Category.Id, fss.Id, fss.GetPreviewImage(new Size(128, 128)));
                                        }
                                        tn.Tag = tagInfo;
                                        catRoot.Nodes.Add(tn);
                                        // The family tag is rewritten for every type, and every
                                        // rewrite carries the same family id.
                                        catRoot.Tag = new TreeNodeTagInfo(fss.Category.Id, fs.Family.Id, null);
                                        // Nodes are attached upward only once they hold children
                                        // and only when a node with that text is not already below
                                        // the parent, so found nodes are never attached twice.
                                        if (catRoot != null && catRoot.Nodes.Count > 0)
                                        {
                                            if (FindCreateCustomGroupingNode(catRoot.Text, cat3Root) == null)
                                            {
                                                cat3Root.Nodes.Add(catRoot);

                                            }
                                        }
                                        // cat3Root and, with it, cat2Root are attached in the same
                                        // step, so an empty label node never reaches the tree.
                                        if (cat3Root != null && cat3Root.Nodes.Count > 0)
                                        {
                                            if (FindCreateCustomGroupingNode(cat3Root.Text, cat2Root) == null)
                                            {
                                                cat2Root.Nodes.Add(cat3Root);
                                                if (FindCreateCustomGroupingNode(cat2Root.Text, root) == null)
                                                {
                                                    root.Nodes.Add(cat2Root);

                                                }
                                            }
                                        }
                                    }
                                }
                                // A category whose families were all skipped produces no root.
                                if (root != null && root.Nodes.Count > 0)
                                {
                                    familyTree.Nodes.Add(root);
                                }
                            }
                            symbolsGrouped = true;
                            break;
                        }
                    }
                    if (symbolsGrouped)
                    {
                        break;
                    }
                    // Root built for this key in family mode. It stays null when no family id
                    // belonged to this category.
                    if (root != null)
                    {
                        familyTree.Nodes.Add(root);
                    }
                }


                // Selection is reset to the first root so that AfterSelect fires and fills the
                // list before the nodes are sorted.
                if (familyTree.Nodes.Count != 0)
                {
                    familyTree.SelectedNode = null;
                    familyTree.SelectedNode = familyTree.Nodes[0];

                    if (familyTree.SelectedNode != null)
                    {
                        familyTree.SelectedNode.Expand();
                    }

                    // TreeView.Sort with no custom sorter orders nodes alphabetically by Text at
                    // every level.
                    try
                    {
                        familyTree.Sort();
                    }
                    catch
                    {

                    }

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
        /// Returns the type's Type Comments text. The literal -Empty- is returned when fs is null,
        /// when the comments are blank or whitespace, or when the read throws, so every type gets a
        /// non-empty second-level label.
        /// </summary>
        public string GetTypeCommentsOrEmpty(FamilySymbol fs)
        {
            try
            {
                if (fs != null)
                {
                    string typeComments = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                    if (!string.IsNullOrWhiteSpace(typeComments))
                    {
                        return typeComments;
                    }
                }
            }
            catch
            {

            }
            return "-Empty-";
        }

        /// <summary>
        /// Only searches and never creates a node: a depth-first pre-order walk over rootNode's
        /// descendants, excluding rootNode itself, that returns the first node whose Text equals
        /// name, or null. Callers create and attach a node when null comes back. A null rootNode
        /// throws inside the try and also yields null.
        /// </summary>
        private TreeNode FindCreateCustomGroupingNode(string name, TreeNode rootNode)
        {
            try
            {
                foreach (TreeNode item in rootNode.Nodes)
                {
                    // Exact, case-sensitive comparison of the whole text.
                    if (item.Text == name)
                    {
                        return item;
                    }
                    // Descends into a child's subtree before checking the next sibling, so the
                    // first match in pre-order wins.
                    var node = FindCreateCustomGroupingNode(name, item);
                    if (node != null)
                    {
                        return node;
                    }
                }
            }
            catch
            {

            }
            return null;
        }


        /// <summary>
        /// For each category id in familyHash that has types, appends a root with one node per
        /// family in family-name order and a leaf per type. The window and door assembly preview
        /// swap applies when changeImage is set. The method neither clears existing nodes nor
        /// touches _dataTable.
        /// </summary>
        private void fillTreeView()
        {
            foreach (ElementId key in familyHash)
            {
                FilteredElementCollector fc = new FilteredElementCollector(_document);
                // WhereElementIsElementType yields types only, so instances never reach the
                // grouping.
                IList<Element> doors = fc.OfCategoryId(key).WhereElementIsElementType().ToElements();
                if (doors.Count == 0)
                {
                    continue;
                }
                var familyTypesGroup =
                   from e in doors
                   let fs = e as FamilySymbol
                   where fs != null
                   group fs by fs.Family.Name into g
                   orderby g.Key
                   select g;

                // The root takes its name from the first collected type's category, which is the
                // key's category.
                TreeNode root = new TreeNode(doors[0].Category.Name);
                root.Tag = new TreeNodeTagInfo(key, null, null);
                foreach (var item in familyTypesGroup)
                {
                    TreeNode catRoot = new TreeNode(item.Key.ToString());
                    FamilySymbol fs = null;
                    foreach (FamilySymbol fss in item)
                    {
                        TreeNode tn = new TreeNode(fss.Name);

                        fs = fss;
                        TreeNodeTagInfo tagInfo;
                        // changeImage decides whether window and door leaves show their assembly
                        // type's preview instead of their own.
                        if (changeImage)
                        {
                            ElementId assemblyId = null;
                            if (key.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            {
                                assemblyId = GetAssemblyId(fss);
                            }
                            else if (key.IntegerValue == (int)BuiltInCategory.OST_Doors)
                            {
                                assemblyId = GetAssemblyId(fss);
                            }
                            if (assemblyId != null)
                            {
                                var x = CollectorUtils.GetElement(_document, assemblyId);
                                FamilySymbol newFs = (FamilySymbol)x;
                                tagInfo = new TreeNodeTagInfo(key, fss.Id, newFs.GetPreviewImage(new Size(128, 128)));
                            }
                            else
                            {
                                tagInfo = new TreeNodeTagInfo(key, fss.Id, fss.GetPreviewImage(new Size(128, 128)));
                            }
                        }
                        else
                        {
                            tagInfo = new TreeNodeTagInfo(key, fss.Id, fss.GetPreviewImage(new Size(128, 128)));
                        }

                        tn.Tag = tagInfo;
                        catRoot.Nodes.Add(tn);
                    }
                    // fs is the group's last type, and it is always set because a group is never
                    // empty.
                    catRoot.Tag = new TreeNodeTagInfo(key, fs.Family.Id, null);

                    root.Nodes.Add(catRoot);
                }
                familyTree.Nodes.Add(root);
            }
        }

        /// <summary>
        /// Appends a row for each FamilySymbol in the category and skips other element types.
        /// InstanceID and CustomGroupingField stay DBNull, which fillTreeView handles through its
        /// try around the InstanceID read.
        /// </summary>
        private void FillDataTable(ElementId categoryId)
        {
            FilteredElementCollector collector = new FilteredElementCollector(_document);
            IList<Element> elements = collector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();
            foreach (Element element in elements)
            {
                if (element is FamilySymbol)
                {
                    FamilySymbol fs = (FamilySymbol)element;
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
        /// Adds one row per selected instance, keyed by the instance's family. The type is found by
        /// matching the instance's type name among the family's symbols, and the instance id goes
        /// into InstanceID. Example: ids of two instances from families A and B give two rows, each
        /// with its instance id; a third instance of family A throws.
        /// </summary>
        private void FillDataTableAssemblies(ElementId categoryId, List<int> selectedElementsIds)
        {
            Dictionary<Family, string> familyTypeNames = new Dictionary<Family, string>();
            List<FamilyInstance> instances = new List<FamilyInstance>();
            foreach (int id in selectedElementsIds)
            {
                // The id is an int here, and the element must be a FamilyInstance or the cast
                // throws and aborts the whole Init.
                Element element = CollectorUtils.GetElement(_document, id);
                FamilyInstance fi = (FamilyInstance)element;
                instances.Add(fi);
                // Dictionary.Add throws when a second instance belongs to a family already
                // present, so callers must pass at most one instance per family.
                familyTypeNames.Add(fi.Symbol.Family, fi.Symbol.Name);
            }

            int index = 0;
            // The n-th dictionary entry is paired with instances[n] through a running index.
            foreach (KeyValuePair<Family, string> pair in familyTypeNames)
            {
                FamilyInstance instance = instances[index];
                index++;
                foreach (FamilySymbol fs in pair.Key.Symbols())
                {
                    // The break stops after the first name match, so each family contributes
                    // exactly one row.
                    if (fs.Name == pair.Value)
                    {
                        DataRow dr = DataTable.NewRow();
                        dr["CategoryID"] = fs.Category.Id;
                        dr["CategoryName"] = fs.Category.Name;
                        dr["FamilyID"] = pair.Key.Id;
                        dr["FamilyName"] = pair.Key.Name;
                        dr["TypeID"] = fs.Id;
                        dr["TypeName"] = fs.Name;
                        dr["InstanceID"] = instance.Id;
                        _dataTable.Rows.Add(dr);
                        break;
                    }
                }
            }
        }

        private void FillDataTableAssembliesForReplace(ElementId categoryId)
        {
            string assemblyPrefix = "";
            // Windows and doors share the same name marker. For any other category assemblyPrefix
            // stays empty.
            if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
                assemblyPrefix = WindowsAssemblyName.AssemblyNameConst;
            }
            else if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                assemblyPrefix = WindowsAssemblyName.AssemblyNameConst;
            }

            FilteredElementCollector collector = new FilteredElementCollector(_document);
            // The collector is fixed to the window category whatever categoryId is. It returns
            // both instances and types, so each branch below handles one kind.
            IList<Element> windows = collector.OfCategory(BuiltInCategory.OST_Windows).ToElements();
            Dictionary<ElementId, Family> assemblyFamilies = new Dictionary<ElementId, Family>();
            foreach (Element element in windows)
            {
                if (element is FamilyInstance)
                {
                    FamilyInstance fi = (FamilyInstance)element;
                    if (isPrefixInStartOfFamilyName(fi.Symbol.Family.Name, assemblyPrefix))
                    {
                        // Families are deduplicated by id, because many instances and types share
                        // one family.
                        if (!assemblyFamilies.Keys.Contains(fi.Symbol.Family.Id))
                        {
                            assemblyFamilies.Add(fi.Symbol.Family.Id, fi.Symbol.Family);
                        }
                    }
                }
                else if (element is FamilySymbol)
                {
                    FamilySymbol fs = (FamilySymbol)element;
                    if (isPrefixInStartOfFamilyName(fs.Family.Name, assemblyPrefix))
                    {
                        if (!assemblyFamilies.Keys.Contains(fs.Family.Id))
                        {
                            assemblyFamilies.Add(fs.Family.Id, fs.Family);
                        }
                    }
                }
            }

            // Every type of each collected family becomes both a table row and a list item.
            foreach (KeyValuePair<ElementId, Family> pair in assemblyFamilies)
            {
                foreach (FamilySymbol fs in pair.Value.Symbols())
                {
                    DataRow dr = _dataTableAssemblies.NewRow();
                    dr["CategoryID"] = fs.Category.Id;
                    dr["CategoryName"] = fs.Category.Name;
                    dr["FamilyID"] = pair.Key;
                    dr["FamilyName"] = pair.Value.Name;
                    dr["TypeID"] = fs.Id;
                    dr["TypeName"] = fs.Name;
                    _dataTableAssemblies.Rows.Add(dr);

                    ListViewItem item = new ListViewItem();
                    // A missing preview is replaced with a blank 128x128 bitmap, so every item has
                    // an image.
                    Bitmap img = fs.GetPreviewImage(new Size(128, 128));
                    if (img == null)
                    {
                        img = new Bitmap(128, 128);
                    }
                    // The type id string is both the image key and the item's ImageKey, which is
                    // how the list view finds the preview.
                    imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), img);
                    FamilySymbol assemblyFs = (FamilySymbol)CollectorUtils.GetElement(_document, fs.Id);
                    // The caption is the type's family name parameter, read after fetching the
                    // type again by id.
                    item.Text = (string)assemblyFs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                    item.ImageKey = fs.Id.IntegerValue.ToString();
                    item.Tag = fs.Id;
                    assemblyListView.Items.Add(item);
                }
            }
            assemblyListView.Refresh();
        }

        /// <summary>
        /// Replaces the assembly list with the types of the given family ids or type ids; other
        /// element kinds are skipped. The table, the image list and the list view are cleared
        /// first, so repeated calls switch the contents rather than accumulate them.
        /// </summary>
        public void FillDataTableAssembliesForReplaceFiltered(HashSet<ElementId> filteredFamilies)
        {
            _dataTableAssemblies.Clear();
            imageListAssemblies.Images.Clear();
            assemblyListView.Clear();
            foreach (ElementId filteredFamily in filteredFamilies)
            {
                Element element = CollectorUtils.GetElement(_document, filteredFamily);
                if (element is Family)
                {
                    Family fam = element as Family;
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
                        Bitmap img = fs.GetPreviewImage(new Size(128, 128));
                        if (img == null)
                        {
                            img = new Bitmap(128, 128);
                        }
                        imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), img);
                        item.Text = (string)fs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                        item.ImageKey = fs.Id.IntegerValue.ToString();
                        item.Tag = fs.Id;
                        assemblyListView.Items.Add(item);
                    }
                }
                else if (element is FamilySymbol)
                {
                    FamilySymbol fs = element as FamilySymbol;
                    DataRow dr = _dataTableAssemblies.NewRow();
                    dr["CategoryID"] = fs.Category.Id;
                    dr["CategoryName"] = fs.Category.Name;
                    dr["FamilyID"] = fs.Family.Id;
                    dr["FamilyName"] = fs.Family.Name;
                    dr["TypeID"] = fs.Id;
                    dr["TypeName"] = fs.Name;
                    _dataTableAssemblies.Rows.Add(dr);

                    ListViewItem item = new ListViewItem();
                    Bitmap img = fs.GetPreviewImage(new Size(128, 128));
                    if (img == null)
                    {
                        img = new Bitmap(128, 128);
                    }
                    imageListAssemblies.Images.Add(fs.Id.IntegerValue.ToString(), img);
                    item.Text = (string)fs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                    item.ImageKey = fs.Id.IntegerValue.ToString();
                    item.Tag = fs.Id;
                    assemblyListView.Items.Add(item);
                }
            }
            assemblyListView.Refresh();
        }

        /// <summary>
        /// True when prefix occurs anywhere in name, by string.Contains; a null name throws.
        /// </summary>
        public bool isPrefixInStartOfFamilyName(string name, string prefix)
        {
            return name.Contains(prefix);
        }

        /// <summary>
        /// Clears the tree, then for each category id with types builds a root, family nodes in
        /// family-name order and type leaves with their own previews; changeImage is not consulted.
        /// In the same pass it appends a table row per FamilySymbol with the callback's grouping
        /// label. Unlike the single-category path, the tree is not derived from the table.
        /// </summary>
        private void FillDataTable(HashSet<ElementId> familiesHash, Func<string, string> getCustomGroupingFieldFromTypeName)
        {
            familyTree.Nodes.Clear();
            // Entries are used as category ids, and a category without types adds no root and no
            // rows.
            foreach (ElementId key in familiesHash)
            {
                FilteredElementCollector fc = new FilteredElementCollector(_document);
                IList<Element> doors = fc.OfCategoryId(key).WhereElementIsElementType().ToElements();
                if (doors.Count == 0)
                {
                    continue;
                }
                var familyTypesGroup =
                   from e in doors
                   let fs = e as FamilySymbol
                   where fs != null
                   group fs by fs.Family.Name into g
                   orderby g.Key
                   select g;

                TreeNode root = new TreeNode(doors[0].Category.Name);
                root.Tag = new TreeNodeTagInfo(key, null, null);
                foreach (var item in familyTypesGroup)
                {
                    TreeNode catRoot = new TreeNode(item.Key.ToString());
                    FamilySymbol fs = null;
                    foreach (FamilySymbol fss in item)
                    {
                        TreeNode tn = new TreeNode(fss.Name);

                        fs = fss;
                        TreeNodeTagInfo tagInfo = new TreeNodeTagInfo(key, fss.Id, fss.GetPreviewImage(new Size(128, 128)));

                        tn.Tag = tagInfo;
                        catRoot.Nodes.Add(tn);
                    }
                    catRoot.Tag = new TreeNodeTagInfo(key, fs.Family.Id, null);

                    root.Nodes.Add(catRoot);
                }
                familyTree.Nodes.Add(root);
                foreach (Element element in doors)
                {
                    if (!(element is FamilySymbol))
                    {
                        continue;
                    }
                    FamilySymbol fs = (FamilySymbol)element;
                    DataRow dr = DataTable.NewRow();
                    dr["CategoryID"] = fs.Category.Id;
                    dr["CategoryName"] = fs.Category.Name;
                    dr["FamilyID"] = fs.Family.Id;
                    dr["FamilyName"] = fs.Family.Name;
                    dr["TypeID"] = fs.Id;
                    dr["TypeName"] = fs.Name;
                    // The callback gets the type name and must not be null.
                    dr["CustomGroupingField"] = getCustomGroupingFieldFromTypeName(fs.Name);

                    _dataTable.Rows.Add(dr);
                }
            }
        }

        /// <summary>
        /// Single-root variant for explicit family ids or type ids. It resets both tables and the
        /// tree, gathers every symbol of each family and each listed type, and returns with an
        /// empty tree when none resolve. The root is named after the first type's category, and
        /// each type also gets a table row with the callback's label.
        /// </summary>
        private void FillDataTableFamily(HashSet<ElementId> filteredFamilies, Func<string, string> getCustomGroupingFieldFromTypeName)
        {
            InitDataTable();
            familyTree.Nodes.Clear();

            IList<Element> doors = new List<Element>();

            foreach (ElementId filteredFamily in filteredFamilies)
            {
                // Each id is resolved once as a Family and, when that fails, again as a
                // FamilySymbol.
                Family family = CollectorUtils.GetElement(_document, filteredFamily) as Family;
                if (family != null)
                {
                    foreach (FamilySymbol fs in family.Symbols())
                    {
                        doors.Add(fs);
                    }
                }
                else
                {
                    FamilySymbol fs = CollectorUtils.GetElement(_document, filteredFamily) as FamilySymbol;
                    if (fs != null)
                    {
                        doors.Add(fs);
                    }
                }
            }

            // The early return leaves the tree cleared and the freshly reset tables empty.
            if (doors.Count == 0)
            {
                return;
            }
            var familyTypesGroup =
            from e in doors
            let fs = e as FamilySymbol
            where fs != null
            group fs by fs.Family.Name into g
            orderby g.Key
            select g;

            TreeNode root = new TreeNode(doors[0].Category.Name);
            // Tags here carry a null category id, so a handler reading CategoryId gets null.
            root.Tag = new TreeNodeTagInfo(null, null, null);
            foreach (var item in familyTypesGroup)
            {
                TreeNode catRoot = new TreeNode(item.Key.ToString());
                FamilySymbol fs = null;

                foreach (FamilySymbol fss in item)
                {
                    TreeNode tn = new TreeNode(fss.Name);

                    fs = fss;
                    TreeNodeTagInfo tagInfo = new TreeNodeTagInfo(null, fss.Id, fss.GetPreviewImage(new Size(128, 128)));

                    tn.Tag = tagInfo;
                    catRoot.Nodes.Add(tn);
                }
                catRoot.Tag = new TreeNodeTagInfo(null, fs.Family.Id, null);

                root.Nodes.Add(catRoot);
            }
            familyTree.Nodes.Add(root);
            foreach (Element element in doors)
            {
                if (!(element is FamilySymbol))
                {
                    continue;
                }
                FamilySymbol fs = (FamilySymbol)element;
                DataRow dr = DataTable.NewRow();
                dr["CategoryID"] = fs.Category.Id;
                dr["CategoryName"] = fs.Category.Name;
                dr["FamilyID"] = fs.Family.Id;
                dr["FamilyName"] = fs.Family.Name;
                dr["TypeID"] = fs.Id;
                dr["TypeName"] = fs.Name;
                dr["CustomGroupingField"] = getCustomGroupingFieldFromTypeName(fs.Name);

                _dataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Switches list item tags away from the node's type id; only items built after the call
        /// are affected.
        /// </summary>
        public void FamilyInstanceTag()
        {
            fsTag = false;
        }

        /// <summary>
        /// Creates new instances of both tables instead of clearing the old ones, so a table handed
        /// out earlier through the DataTable property keeps its rows. Ids are stored as ElementId
        /// objects, and names and the grouping label as strings.
        /// </summary>
        private void InitDataTable()
        {
            _dataTable = new DataTable("Elements");

            DataColumn dc = default(DataColumn);
            dc = new DataColumn("CategoryID", typeof(ElementId));
            _dataTable.Columns.Add(dc);
            dc = new DataColumn("CategoryName", Type.GetType("System.String"));
            _dataTable.Columns.Add(dc);
            dc = new DataColumn("FamilyID", typeof(ElementId));
            _dataTable.Columns.Add(dc);
            dc = new DataColumn("FamilyName", Type.GetType("System.String"));
            _dataTable.Columns.Add(dc);
            dc = new DataColumn("TypeID", typeof(ElementId));
            _dataTable.Columns.Add(dc);
            dc = new DataColumn("TypeName", Type.GetType("System.String"));
            _dataTable.Columns.Add(dc);
            dc = new DataColumn("InstanceID", typeof(ElementId));
            _dataTable.Columns.Add(dc);

            // Only the fillers that receive a grouping callback write this column; elsewhere it
            // stays DBNull.
            dc = new DataColumn("CustomGroupingField", Type.GetType("System.String"));
            _dataTable.Columns.Add(dc);

            //Assemblies columns
            _dataTableAssemblies = new DataTable("Elements");

            DataColumn dcAssemblies = default(DataColumn);
            dcAssemblies = new DataColumn("CategoryID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add(dcAssemblies);
            dcAssemblies = new DataColumn("CategoryName", Type.GetType("System.String"));
            _dataTableAssemblies.Columns.Add(dcAssemblies);
            dcAssemblies = new DataColumn("FamilyID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add(dcAssemblies);
            dcAssemblies = new DataColumn("FamilyName", Type.GetType("System.String"));
            _dataTableAssemblies.Columns.Add(dcAssemblies);
            dcAssemblies = new DataColumn("TypeID", typeof(ElementId));
            _dataTableAssemblies.Columns.Add(dcAssemblies);
            dcAssemblies = new DataColumn("TypeName", Type.GetType("System.String"));
            _dataTableAssemblies.Columns.Add(dcAssemblies);
        }

        /// <summary>
        /// Removes from _dataTable and from the tree every family whose family-level parameter
        /// equals parameterValue. Each family is reached through the first row of its family-name
        /// group, and its value is compared according to st; ElementId storage is never compared.
        /// Every removal rebuilds the tree. Example: with st Integer and parameterValue 1, a family
        /// reading 1 is removed and one reading 0 stays.
        /// </summary>
        public void ExcludeCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            var familyTypesGroup =
                from myRow in _dataTable.AsEnumerable()
                select new { fs = myRow, famName = myRow.Field<string>("FamilyName") }
                    into a
                group a.fs by a.famName
                    into g
                orderby g.Key
                select g;


            // GroupBy and OrderBy buffer the rows when the loop starts, so deleting rows inside
            // the loop does not disturb the iteration.
            foreach (var item in familyTypesGroup)
            {
                Family fam = null;
                foreach (DataRow row in item)
                {
                    // Any row of the group identifies the family, so the loop stops after the
                    // first one.
                    ElementId eid = (ElementId)row["TypeId"];
                    Element elem = CollectorUtils.GetElement(_document, eid);
                    var fs = (FamilySymbol)elem;
                    fam = fs.Family;
                    break;
                }

                if (fam != null)
                {
                    // parameterValue must box exactly the type the storage kind implies, for
                    // example a double for Double, or the unboxing cast throws.
                    switch (st)
                    {
                        case StorageType.Double:
                            // Exact floating-point equality: 0.0 removes a family reading 0.0, but
                            // one reading 0.0001 stays.
                            var dVal = (double)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (dVal == (double)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        // ElementId-valued parameters are accepted but never compared, so no
                        // family is removed for them.
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            var iVal = (int)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (iVal == (int)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.String:
                            // String == is ordinal and case-sensitive, so "Yes" does not match
                            // "yes", and a null value matches only a null parameterValue.
                            var sVal = (string)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (sVal == (string)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of the exclude pass: keeps only the families whose value equals parameterValue.
        /// Example: a string parameter filtered on "A" removes families reading "B" or null.
        /// Afterwards the current Revit selection is reapplied to the rebuilt tree.
        /// </summary>
        public void IncludeOnlyCategoryFamilyHavingBuiltinParameter(ElementId catId, BuiltInParameter parameter, StorageType st, object parameterValue)
        {
            var familyTypesGroup =
                from myRow in _dataTable.AsEnumerable()
                select new { fs = myRow, famName = myRow.Field<string>("FamilyName") }
                    into a
                group a.fs by a.famName
                    into g
                orderby g.Key
                select g;


            foreach (var item in familyTypesGroup)
            {
                Family fam = null;
                foreach (DataRow row in item)
                {
                    ElementId eid = (ElementId)row["TypeId"];
                    Element elem = CollectorUtils.GetElement(_document, eid);
                    var fs = (FamilySymbol)elem;
                    fam = fs.Family;
                    break;
                }

                if (fam != null)
                {
                    switch (st)
                    {
                        case StorageType.Double:
                            var dVal = (double)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            // Every family that differs is removed, including those whose value
                            // cannot match at all.
                            if (dVal != (double)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.ElementId:
                            break;
                        case StorageType.Integer:
                            var iVal = (int)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (iVal != (int)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                        case StorageType.String:
                            var sVal = (string)ParameterUtilsAc.GetParameterValue(fam, parameter);
                            if (sVal != (string)parameterValue)
                            {
                                removeFamilyFormDataTable(fam);
                            }
                            break;
                    }
                }
            }
            // Each removal rebuilt the tree, so the selection has to be applied again to the new
            // nodes.
            ReselectLeavesForWindowsCase();
        }

        /// <summary>
        /// Reads the family instances in the current Revit selection and, when there are any,
        /// expands and selects the tree leaves of their types. It falls back to the first root when
        /// no leaf matches or no type id came back. With an empty selection or an empty tree it
        /// changes nothing. All failures are swallowed.
        /// </summary>
        private void ReselectLeavesForWindowsCase()
        {
            try
            {
                HashSet<int> hashSetIntialElementsTypeId = null;
                List<Element> initialSelectedElements = null;

                // The argument passed in is null, so an empty selection comes back as null and
                // nothing is reselected.
                initialSelectedElements = GetElementsFromSelection(initialSelectedElements);

                if (initialSelectedElements != null && initialSelectedElements.Count > 0)
                {
                    hashSetIntialElementsTypeId = GetElementsTypeIds(hashSetIntialElementsTypeId, initialSelectedElements);
                    if (familyTree.Nodes.Count > 0)
                    {
                        if (hashSetIntialElementsTypeId != null && hashSetIntialElementsTypeId.Count > 0)
                        {
                            // Reset so that SetExpandedNode can choose the first matching leaf.
                            _nodeSelected = false;
                            foreach (TreeNode item in familyTree.Nodes)
                            {
                                SetExpandedNode(item, hashSetIntialElementsTypeId);
                            }
                            if (!_nodeSelected)
                            {
                                SelectFirstNode();
                            }
                        }
                        else
                        {
                            // Selected elements exist but none yielded a type id, so the first
                            // root is shown instead.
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
        /// Returns a new set of the integer type ids of the FamilyInstance elements in the list.
        /// The incoming set argument is replaced, not merged into. Non-instances and instances
        /// whose Symbol read fails are skipped, and a failure outside the per-item try, such as a
        /// null list, returns null.
        /// </summary>
        private static HashSet<int> GetElementsTypeIds(HashSet<int> hashSetIntialElementsTypeId, List<Element> initialSelectedElements)
        {
            try
            {
                hashSetIntialElementsTypeId = new HashSet<int>();
                foreach (var item in initialSelectedElements)
                {
                    if (item is FamilyInstance)
                    {
                        try
                        {
                            var fs = (item as FamilyInstance).Symbol;
                            if (fs != null && fs.Id != null)
                            {
                                if (!hashSetIntialElementsTypeId.Contains(fs.Id.IntegerValue))
                                {
                                    hashSetIntialElementsTypeId.Add(fs.Id.IntegerValue);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                }

                return hashSetIntialElementsTypeId;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new list of the FamilyInstance elements in the current selection of _uiApp's
        /// active document. An empty selection returns the argument unchanged, and a failing
        /// selection read returns null.
        /// </summary>
        private List<Element> GetElementsFromSelection(List<Element> initialSelectedElements)
        {
            try
            {
                var selection = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
                // If _uiApp or its active document is missing, the selection read above already
                // throws and the catch returns null.
                if (_uiApp != null && _uiApp != null && _uiApp.ActiveUIDocument != null && !CollectionUtils.IsNullOrEmptyIList(selection))
                {
                    initialSelectedElements = new List<Element>();
                    foreach (var item in selection)
                    {
                        if (item != null && item is FamilyInstance)
                        {
                            initialSelectedElements.Add(item);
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
        /// Deletes every row of the family, then calls AcceptChanges so that the deleted rows leave
        /// the Rows collection. It finally rebuilds the single-category tree from _catId, which
        /// also reselects the root. Example: a family with three types loses three rows and its
        /// family node.
        /// </summary>
        private void removeFamilyFormDataTable(Family fam)
        {
            List<DataRow> rowsToDeleteList = new List<DataRow>();
            foreach (DataRow dataRow in _dataTable.Rows)
            {
                // The lookup resolves FamilyId to the FamilyID column case-insensitively, and
                // ElementId == compares the ids by value.
                if ((ElementId)dataRow["FamilyId"] == fam.Id)
                {
                    rowsToDeleteList.Add(dataRow);
                    _dataTable.AcceptChanges();
                }
            }

            // Rows are collected first and deleted afterwards, because deleting and committing
            // while enumerating Rows would change the collection under the loop.
            foreach (DataRow row in rowsToDeleteList)
            {
                row.Delete();
            }
            _dataTable.AcceptChanges();
            // The rebuild always uses the single-category layout from _dataTable and _catId.
            fillTreeView(_catId);
        }

        /// <summary>
        /// Returns the window families whose FLEX_HOST_REF_TYPE integer equals 4, in family-name
        /// order.
        /// </summary>
        private List<Family> getSkylightFamilies()
        {
            FilteredElementCollector doorCollector = new FilteredElementCollector(_document);
            IList<Element> doors = doorCollector.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsElementType().ToElements();

            var familyTypesGroup =
             from e in doors
             let fs = e as FamilySymbol
             where fs != null
             group fs by fs.Family.Name into g
             orderby g.Key
             select g;

            List<Family> result = new List<Family>();
            foreach (var item in familyTypesGroup)
            {
                foreach (FamilySymbol fs in item)
                {
                    // The value is read from the family, so its first type decides, and the break
                    // adds each family only once.
                    int refType = (int)ParameterUtilsAc.GetParameterValue(fs.Family, BuiltInParameter.FLEX_HOST_REF_TYPE);
                    if (refType == 4)
                    {
                        result.Add(fs.Family);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// familyId goes to OfCategoryId, so it must be a category id. The method appends one root
        /// listing only the families whose FLEX_HOST_REF_TYPE equals 4, each with all of its types.
        /// </summary>
        private void FillWithOneFamily(ElementId familyId)
        {
            FilteredElementCollector doorCollector = new FilteredElementCollector(_document);
            IList<Element> doors = doorCollector.OfCategoryId(familyId).WhereElementIsElementType().ToElements();

            if (doors.Count == 0)
            {
                return;
            }
            var familyTypesGroup =
             from e in doors
             let fs = e as FamilySymbol
             where fs != null
             group fs by fs.Family.Name into g
             orderby g.Key
             select g;

            TreeNode root = new TreeNode(doors[0].Category.Name);
            root.Tag = new TreeNodeTagInfo(familyId, null, null);
            List<Family> newFamList = new List<Family>();
            foreach (var item in familyTypesGroup)
            {
                foreach (FamilySymbol fs in item)
                {
                    int refType = (int)ParameterUtilsAc.GetParameterValue(fs.Family, BuiltInParameter.FLEX_HOST_REF_TYPE);
                    if (refType == 4)
                    {
                        newFamList.Add(fs.Family);
                        break;
                    }
                }
            }
            // Returns without adding a root when no family matches.
            if (newFamList.Count == 0)
            {
                return;
            }

            foreach (Family fam in newFamList)
            {
                TreeNode catRoot = new TreeNode(fam.Name);

                foreach (FamilySymbol fs in fam.Symbols())
                {
                    TreeNode tn = new TreeNode(fs.Name);
                    // Leaf tags carry the family id where other builders pass the category id, and
                    // the family node's tag has a null first value.
                    TreeNodeTagInfo tagInfo = new TreeNodeTagInfo(fam.Id, fs.Id, fs.GetPreviewImage(new Size(128, 128)));
                    tn.Tag = tagInfo;
                    catRoot.Nodes.Add(tn);
                }
                catRoot.Tag = new TreeNodeTagInfo(null, fam.Id, null);

                root.Nodes.Add(catRoot);
            }
            familyTree.Nodes.Add(root);
        }



        /// <summary>
        /// Appends a root for categoryId listing only the families whose FLEX_HOST_REF_TYPE is not
        /// 4, and returns early when the category has no types. Existing nodes are kept.
        /// </summary>
        public void excludingSkylights(ElementId categoryId)
        {
            FilteredElementCollector doorCollector = new FilteredElementCollector(_document);
            IList<Element> doors = doorCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();

            if (doors.Count == 0)
            {
                return;
            }
            var familyTypesGroup =
             from e in doors
             let fs = e as FamilySymbol
             where fs != null
             group fs by fs.Family.Name into g
             orderby g.Key
             select g;

            TreeNode root = new TreeNode(doors[0].Category.Name);
            root.Tag = new TreeNodeTagInfo(categoryId, null, null);
            foreach (var item in familyTypesGroup)
            {
                TreeNode catRoot = new TreeNode(item.Key.ToString());
                FamilySymbol fs = null;

                bool skylight = false;
                foreach (FamilySymbol fss in item)
                {
                    // The check runs before any leaf is built. For a matching family, the first
                    // type already triggers the break, so none of its leaves are kept.
                    int refType = (int)ParameterUtilsAc.GetParameterValue(fss.Family, BuiltInParameter.FLEX_HOST_REF_TYPE);
                    if (refType == 4)
                    {
                        skylight = true;
                        break;
                    }
                    TreeNode tn = new TreeNode(fss.Name);
                    fs = fss;
                    TreeNodeTagInfo tagInfo = new TreeNodeTagInfo(categoryId, fss.Id, fss.GetPreviewImage(new Size(128, 128)));
                    tn.Tag = tagInfo;
                    catRoot.Nodes.Add(tn);
                }
                // fs is non-null here, because the loop ran over a non-empty group without
                // breaking.
                if (!skylight)
                {
                    catRoot.Tag = new TreeNodeTagInfo(categoryId, fs.Family.Id, null);
                    root.Nodes.Add(catRoot);
                }

            }
            familyTree.Nodes.Add(root);
        }

        /// <summary>
        /// With showAll, ignores categoryId and appends one root per category from the fixed list
        /// in FillCategories that has types in _document. Otherwise it appends a single root for
        /// categoryId. Neither path clears existing nodes or applies the assembly preview swap.
        /// </summary>
        public void FillWithFamilies(ElementId categoryId, bool showAll)
        {
            if (showAll)
            {
                HashSet<ElementId> familyHash = new HashSet<ElementId>();
                // The local familyHash hides the field, and FillCategories replaces it with a new
                // set through ref.
                FillCategories(_document, ref familyHash);
                foreach (ElementId key in familyHash)
                {
                    FilteredElementCollector fc = new FilteredElementCollector(_document);
                    IList<Element> doors = fc.OfCategoryId(key).WhereElementIsElementType().ToElements();
                    if (doors.Count == 0)
                    {
                        continue;
                    }
                    var familyTypesGroup =
                       from e in doors
                       let fs = e as FamilySymbol
                       where fs != null
                       group fs by fs.Family.Name into g
                       orderby g.Key
                       select g;

                    TreeNode root = new TreeNode(doors[0].Category.Name);
                    root.Tag = new TreeNodeTagInfo(key, null, null);
                    foreach (var item in familyTypesGroup)
                    {
                        TreeNode catRoot = new TreeNode(item.Key.ToString());
                        FamilySymbol fs = null;
                        foreach (FamilySymbol fss in item)
                        {
                            TreeNode tn = new TreeNode(fss.Name);

                            fs = fss;
                            TreeNodeTagInfo tagInfo = new TreeNodeTagInfo(key, fss.Id, fss.GetPreviewImage(new Size(128, 128)));

                            tn.Tag = tagInfo;
                            catRoot.Nodes.Add(tn);
                        }
                        catRoot.Tag = new TreeNodeTagInfo(key, fs.Family.Id, null);

                        root.Nodes.Add(catRoot);
                    }
                    familyTree.Nodes.Add(root);
                }
            }
            else
            {
                // Single-category path: returns early, without adding a root, when categoryId has
                // no types.
                FilteredElementCollector doorCollector = new FilteredElementCollector(_document);
                IList<Element> doors = doorCollector.OfCategoryId(categoryId).WhereElementIsElementType().ToElements();

                if (doors.Count == 0)
                {
                    return;
                }
                var familyTypesGroup =
                 from e in doors
                 let fs = e as FamilySymbol
                 where fs != null
                 group fs by fs.Family.Name into g
                 orderby g.Key
                 select g;

                TreeNode root = new TreeNode(doors[0].Category.Name);
                root.Tag = new TreeNodeTagInfo(categoryId, null, null);
                foreach (var item in familyTypesGroup)
                {
                    TreeNode catRoot = new TreeNode(item.Key.ToString());
                    FamilySymbol fs = null;

                    foreach (FamilySymbol fss in item)
                    {
                        TreeNode tn = new TreeNode(fss.Name);
                        fs = fss;
                        TreeNodeTagInfo tagInfo = new TreeNodeTagInfo(categoryId, fss.Id, fss.GetPreviewImage(new Size(128, 128)));
                        tn.Tag = tagInfo;
                        catRoot.Nodes.Add(tn);
                    }
                    catRoot.Tag = new TreeNodeTagInfo(categoryId, fs.Family.Id, null);

                    root.Nodes.Add(catRoot);
                }
                familyTree.Nodes.Add(root);
            }
        }

        private void familyTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A hard cast, so a tag of another type throws. A node without a tag returns early and
            // leaves the previous thumbnails in place.
            TreeNodeTagInfo tagInfo = (TreeNodeTagInfo)e.Node.Tag;

            if (tagInfo == null)
            {
                return;
            }

            // These handlers read the leaves at depth 4, which is the type level of the grouped
            // layout built in fillTreeViewFiltered. Shallower trees are shifted so that their type
            // level counts as 4. From level 0 the search goes four levels down, from level 1
            // three, from level 2 two, and from level 3 one. Level 4 is a single type.
            int level = e.Node.Level + 4 - GetLeafLevel(e.Node);
            // Example: in a fillTreeView tree (category, family, type) the leaf level is 2. The
            // root maps to 0+4-2 = 2 and lists grandchildren, a family node maps to 3 and lists
            // its children, and a type leaf maps to 4 and shows itself.
            if (level == 0)
            {
                ListViewImages.Clear();
                ListViewImages.Scrollable = true;
                addCategoryImagesToListView(tagInfo.CategoryId, e.Node);
                ListViewImages.Refresh();

            }

            // Only levels 0 and 1 also switch on scrolling before filling the list.
            if (level == 1)
            {
                ListViewImages.Clear();
                ListViewImages.Scrollable = true;
                addCategoryImagesToListView2(tagInfo.CategoryId, e.Node);
                ListViewImages.Refresh();

            }

            if (level == 2)
            {
                ListViewImages.Clear();
                addTypeImagesToListViewXXX(tagInfo.TypeId, e.Node);
            }
            if (level == 3)
            {
                ListViewImages.Clear();
                addTypeImagesToListView(tagInfo.TypeId, e.Node);
            }
            // Leaf level: shows only the selected type, looked up by the leaf's own TypeId.
            if (level == 4)
            {
                ListViewImages.Clear();
                addCTypeImagesToListView(tagInfo.TypeId);
            }

        }

        /// <summary>
        /// Returns the depth of the leftmost leaf of the node's tree, found by following first
        /// children down from the root. It assumes every branch is as deep as the first. Example:
        /// category, family, type gives 2, and the grouped layout gives 4. A root without children
        /// gives 4, not 0, so the level formula maps it to 0.
        /// </summary>
        private static int GetLeafLevel(TreeNode node)
        {
            TreeNode n = node;
            // Climbs to the root first, so the result is the same for whichever node was selected.
            while (n.Parent != null)
            {
                n = n.Parent;
            }
            while (n.Nodes.Count > 0)
            {
                n = n.Nodes[0];
            }
            return n.Level > 0 ? n.Level : 4;
        }

        /// <summary>
        /// Level-0 handler: turns every node exactly four levels below rootNode, the type leaves of
        /// the grouped layout, into list items. Each item gets the leaf's stored preview, the
        /// type's family name as caption, and a Tag set from fsTag. All items are added in one
        /// AddRange. A leaf that fails, for example because it resolves to nothing or to a
        /// non-FamilySymbol, is skipped by the catch.
        /// </summary>
        private void addCategoryImagesToListView(ElementId catId, TreeNode rootNode)
        {
            // Probes the document first. If it became null, the whole control is emptied and
            // nothing is listed.
            CheckIfDocumentIsNotNull();
            if (_document == null)
            {
                ClearItems();
                return;
            }

            List<ListViewItem> lists = new List<ListViewItem>();
            foreach (TreeNode item in rootNode.Nodes)
            {
                foreach (TreeNode catNode in item.Nodes)
                {
                    foreach (TreeNode catNode2 in catNode.Nodes)
                    {
                        foreach (TreeNode catNode3 in catNode2.Nodes)
                        {
                            try
                            {
                                TreeNodeTagInfo catNodeTagInfo = (TreeNodeTagInfo)catNode3.Tag;
                                // The element is resolved from the leaf's TypeId, and when nothing
                                // resolves the leaf is skipped.
                                Element elem = CollectorUtils.GetElement(_document, catNodeTagInfo.TypeId);

                                if (elem != null)
                                {
                                    // The blank bitmap is written back into the tag, so later
                                    // selections reuse it instead of creating a new one.
                                    if (catNodeTagInfo.PreviewImage == null)
                                    {
                                        catNodeTagInfo.PreviewImage = new Bitmap(128, 128);
                                    }

                                    if (catNodeTagInfo.TypeId != null)
                                    {
                                        // The hard cast throws for a non-FamilySymbol element, and
                                        // the catch below skips that leaf.
                                        FamilySymbol fs = (FamilySymbol)elem;
                                        if (fs != null)
                                        {
                                            ListViewItem listViewItem = new ListViewItem();
                                            // Images are keyed by the type id string, which the
                                            // item's ImageKey uses to find them.
                                            ImageListImagesLarge.Images.Add(catNodeTagInfo.TypeId.IntegerValue.ToString(), catNodeTagInfo.PreviewImage);
                                            listViewItem.Text = (string)fs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                            // Example in assembly mode: family Win sized 900x1200
                                            // referencing assembly type Asm sized 1000x1300 gives
                                            // the caption "Win / 900x1200" with the second line
                                            // "Asm : 1000x1300".
                                            if (assemblys)
                                            {
                                                string type = " / " + getWxH(fs);
                                                listViewItem.Text = listViewItem.Text + type;
                                                var instanceId = GetAssemblyId(fs);
                                                if (instanceId != null)
                                                {
                                                    var x = CollectorUtils.GetElement(_document, instanceId);
                                                    var assemblyFs = (FamilySymbol)x;
                                                    listViewItem.Text = listViewItem.Text + "\n" + assemblyFs.Family.Name + " : " + getWxH(assemblyFs);
                                                }
                                            }
                                            listViewItem.ImageKey = catNodeTagInfo.TypeId.IntegerValue.ToString();
                                            // elem was fetched by the tag's TypeId, so either
                                            // choice names the same type here.
                                            if (fsTag == true)
                                            {
                                                listViewItem.Tag = catNodeTagInfo.TypeId;
                                            }
                                            else
                                            {
                                                listViewItem.Tag = elem.Id;
                                            }
                                            lists.Add(listViewItem);
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }

            if (lists != null)
            {
                ListViewImages.Items.AddRange(lists.ToArray());
            }
            // Selecting the first item raises SelectedIndexChanged, so selectedElementId and the
            // registered callbacks see the first type without a click.
            if (!(ListViewImages.Items.Count < 1))
            {
                ListViewImages.Items[0].Selected = true;
            }

        }

        /// <summary>
        /// Level-1 handler: builds the same items as the level-0 handler, but from the nodes three
        /// levels below rootNode. In the grouped layout these are the type leaves under a
        /// second-level label node.
        /// </summary>
        private void addCategoryImagesToListView2(ElementId catId, TreeNode rootNode)
        {
            CheckIfDocumentIsNotNull();
            if (_document == null)
            {
                ClearItems();
                return;
            }

            List<ListViewItem> lists = new List<ListViewItem>();
            foreach (TreeNode item in rootNode.Nodes)
            {
                foreach (TreeNode catNode in item.Nodes)
                {
                    foreach (TreeNode catNode2 in catNode.Nodes)
                    {
                        try
                        {
                            TreeNodeTagInfo catNodeTagInfo = (TreeNodeTagInfo)catNode2.Tag;
                            Element elem = CollectorUtils.GetElement(_document, catNodeTagInfo.TypeId);

                            if (elem != null)
                            {
                                if (catNodeTagInfo.PreviewImage == null)
                                {
                                    catNodeTagInfo.PreviewImage = new Bitmap(128, 128);
                                }

                                if (catNodeTagInfo.TypeId != null)
                                {
                                    FamilySymbol fs = (FamilySymbol)elem;
                                    if (fs != null)
                                    {
                                        ListViewItem listViewItem = new ListViewItem();
                                        ImageListImagesLarge.Images.Add(catNodeTagInfo.TypeId.IntegerValue.ToString(), catNodeTagInfo.PreviewImage);
                                        listViewItem.Text = (string)fs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                        if (assemblys)
                                        {
                                            string type = " / " + getWxH(fs);
                                            listViewItem.Text = listViewItem.Text + type;
                                            var instanceId = GetAssemblyId(fs);
                                            if (instanceId != null)
                                            {
                                                var x = CollectorUtils.GetElement(_document, instanceId);
                                                var assemblyFs = (FamilySymbol)x;
                                                listViewItem.Text = listViewItem.Text + "\n" + assemblyFs.Family.Name + " : " + getWxH(assemblyFs);
                                            }
                                        }
                                        listViewItem.ImageKey = catNodeTagInfo.TypeId.IntegerValue.ToString();
                                        if (fsTag == true)
                                        {
                                            listViewItem.Tag = catNodeTagInfo.TypeId;
                                        }
                                        else
                                        {
                                            listViewItem.Tag = elem.Id;
                                        }
                                        lists.Add(listViewItem);
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            if (lists != null)
            {
                ListViewImages.Items.AddRange(lists.ToArray());
            }
            if (!(ListViewImages.Items.Count < 1))
            {
                ListViewImages.Items[0].Selected = true;
            }

        }

        /// <summary>
        /// Probes _document by calling GetHashCode inside a try. A null field throws, and the catch
        /// sets the field to null, so callers only need to test _document == null afterwards.
        /// </summary>
        private void CheckIfDocumentIsNotNull()
        {
            try
            {
                var h = _document.GetHashCode();
            }
            catch
            {
                _document = null;
            }
        }

        /// <summary>
        /// Returns " / " followed by FormatDefaultName of the assembly type when GetAssemblyId
        /// finds one that resolves to a FamilySymbol, and an empty string otherwise.
        /// </summary>
        private string GetAssemblysWidthHeightAsString(FamilySymbol fs)
        {
            string type = String.Empty;
            var instanceId = GetAssemblyId(fs);
            if (instanceId != null)
            {
                var id = GetAssemblyId(fs);
                var x = CollectorUtils.GetElement(_document, id);
                if (x is FamilySymbol)
                {
                    var assemblyFs = (FamilySymbol)x;
                    string WH = FormatDefaultName(assemblyFs);
                    type = " / " + WH;
                }
            }
            return type;
        }

        /// <summary>
        /// Level-3 handler: turns the direct children of rootNode, normally the type leaves of a
        /// family node, into list items. Children whose tag is missing or has no TypeId are
        /// skipped.
        /// </summary>
        private void addTypeImagesToListView(ElementId elementId, TreeNode rootNode)
        {
            CheckIfDocumentIsNotNull();
            if (_document == null)
            {
                ClearItems();
                return;
            }

            List<ListViewItem> lists = new List<ListViewItem>();

            foreach (TreeNode item in rootNode.Nodes)
            {
                try
                {
                    if (item != null)
                    {
                        TreeNodeTagInfo tagInfo = (TreeNodeTagInfo)item.Tag;
                        if (tagInfo != null && tagInfo.TypeId != null)
                        {
                            Element elem = CollectorUtils.GetElement(_document, tagInfo.TypeId);
                            if (elem != null)
                            {
                                FamilySymbol fs = (FamilySymbol)elem;
                                if (fs != null)
                                {
                                    if (tagInfo.PreviewImage == null)
                                    {
                                        tagInfo.PreviewImage = new Bitmap(128, 128);
                                    }
                                    ListViewItem listViewItem = new ListViewItem();
                                    ImageListImagesLarge.Images.Add(tagInfo.TypeId.IntegerValue.ToString(), tagInfo.PreviewImage);
                                    listViewItem.Text = (string)fs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                    if (assemblys)
                                    {
                                        string type = " / " + getWxH(fs);
                                        listViewItem.Text = listViewItem.Text + type;
                                        var instanceId = GetAssemblyId(fs);
                                        if (instanceId != null)
                                        {
                                            var x = CollectorUtils.GetElement(_document, instanceId);
                                            var assemblyFs = (FamilySymbol)x;
                                            listViewItem.Text = listViewItem.Text + "\n" + assemblyFs.Family.Name + " : " + getWxH(assemblyFs);
                                        }
                                    }
                                    listViewItem.ImageKey = tagInfo.TypeId.IntegerValue.ToString();
                                    if (fsTag == true)
                                    {
                                        listViewItem.Tag = tagInfo.TypeId;
                                    }
                                    else
                                    {
                                        listViewItem.Tag = elem.Id;
                                    }
                                    lists.Add(listViewItem);
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            if (lists != null)
            {
                ListViewImages.Items.AddRange(lists.ToArray());
            }
            if (!(ListViewImages.Items.Count < 1))
            {
                ListViewImages.Items[0].Selected = true;
            }

        }

        /// <summary>
        /// Level-2 handler: lists the grandchildren of rootNode, for example every type under a
        /// category root of a three-level tree or under a family-name label of the grouped layout.
        /// </summary>
        private void addTypeImagesToListViewXXX(ElementId elementId, TreeNode rootNode)
        {
            CheckIfDocumentIsNotNull();
            if (_document == null)
            {
                ClearItems();
                return;
            }

            List<ListViewItem> lists = new List<ListViewItem>();

            foreach (TreeNode item in rootNode.Nodes)
            {
                foreach (TreeNode childNode in item.Nodes)
                {
                    try
                    {
                        if (childNode != null)
                        {
                            TreeNodeTagInfo tagInfo = (TreeNodeTagInfo)childNode.Tag;
                            if (tagInfo != null && tagInfo.TypeId != null)
                            {
                                Element elem = CollectorUtils.GetElement(_document, tagInfo.TypeId);
                                if (elem != null)
                                {
                                    FamilySymbol fs = (FamilySymbol)elem;
                                    if (fs != null)
                                    {
                                        if (tagInfo.PreviewImage == null)
                                        {
                                            tagInfo.PreviewImage = new Bitmap(128, 128);
                                        }
                                        ListViewItem listViewItem = new ListViewItem();
                                        ImageListImagesLarge.Images.Add(tagInfo.TypeId.IntegerValue.ToString(), tagInfo.PreviewImage);
                                        listViewItem.Text = (string)fs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                        if (assemblys)
                                        {
                                            string type = " / " + getWxH(fs);
                                            listViewItem.Text = listViewItem.Text + type;
                                            var instanceId = GetAssemblyId(fs);
                                            if (instanceId != null)
                                            {
                                                var x = CollectorUtils.GetElement(_document, instanceId);
                                                var assemblyFs = (FamilySymbol)x;
                                                listViewItem.Text = listViewItem.Text + "\n" + assemblyFs.Family.Name + " : " + getWxH(assemblyFs);
                                            }
                                        }
                                        listViewItem.ImageKey = tagInfo.TypeId.IntegerValue.ToString();
                                        if (fsTag == true)
                                        {
                                            listViewItem.Tag = tagInfo.TypeId;
                                        }
                                        else
                                        {
                                            listViewItem.Tag = elem.Id;
                                        }
                                        lists.Add(listViewItem);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            if (lists != null)
            {
                ListViewImages.Items.AddRange(lists.ToArray());
            }
            if (!(ListViewImages.Items.Count < 1))
            {
                ListViewImages.Items[0].Selected = true;
            }

        }

        /// <summary>
        /// Empties both the tree and the thumbnail list, swallowing any error, so that a lost
        /// document shows nothing instead of stale types. The image lists keep their images.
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
        /// Lists the types of a Family id. With onlyOne, which is true by default, only types whose
        /// name equals oneElementName, empty by default, are shown; otherwise every type is shown.
        /// A non-Family element fails the cast and the catch ends the fill.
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
                Element elem = CollectorUtils.GetElement(_document, elementId);
                if (elem != null)
                {
                    Family fam = (Family)elem;
                    if (fam != null)
                    {
                        foreach (FamilySymbol item in fam.Symbols())
                        {
                            if (item != null)
                            {
                                if (onlyOne)
                                {
                                    if (item.Name == oneElementName)
                                    {
                                        Bitmap img = item.GetPreviewImage(new Size(128, 128));
                                        if (img == null)
                                        {
                                            img = new Bitmap(128, 128);
                                        }
                                        ImageListImagesLarge.Images.Add(item.Id.IntegerValue.ToString(), img);
                                        ListViewItem listViewItem = new ListViewItem();
                                        listViewItem.Name = item.Name;
                                        listViewItem.Text = (string)item.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                        listViewItem.ImageKey = item.Id.IntegerValue.ToString();
                                        if (fsTag == true)
                                        {
                                            listViewItem.Tag = item.Id;
                                        }
                                        ListViewImages.Items.Add(listViewItem);
                                    }
                                }
                                else
                                {
                                    Bitmap img = item.GetPreviewImage(new Size(128, 128));
                                    if (img != null)
                                    {
                                        img = new Bitmap(128, 128);
                                    }
                                    ImageListImagesLarge.Images.Add(item.Id.IntegerValue.ToString(), img);
                                    ListViewItem listViewItem = new ListViewItem();
                                    listViewItem.Name = item.Name;
                                    listViewItem.Text = (string)item.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                    listViewItem.ImageKey = item.Id.IntegerValue.ToString();
                                    listViewItem.Tag = item.Id;
                                    ListViewImages.Items.Add(listViewItem);
                                }
                            }
                        }
                        if (!(ListViewImages.Items.Count < 1))
                        {
                            ListViewImages.Items[0].Selected = true;
                        }
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Level-4 handler for a single type leaf. It shows one item for the type, using a blank
        /// image when the type has no preview, adds a "subitem" sub-item in white on blue, then
        /// selects and focuses that item and gives the list keyboard focus.
        /// </summary>
        private void addCTypeImagesToListView(ElementId elementId)
        {
            CheckIfDocumentIsNotNull();
            if (_document == null)
            {
                ClearItems();
                return;
            }
            Element elem = CollectorUtils.GetElement(_document, elementId);
            if (elem != null)
            {
                FamilySymbol fs = (FamilySymbol)elem;
                if (fs != null)
                {
                    try
                    {
                        Bitmap img = fs.GetPreviewImage(new Size(128, 128));
                        if (img == null)
                        {
                            img = new Bitmap(128, 128);
                        }
                        ImageListImagesLarge.Images.Add(fs.Id.IntegerValue.ToString(), img);
                        ListViewItem item = new ListViewItem();
                        item.Name = fs.Name;
                        item.Text = (string)fs.GetParameterValue(BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                        if (assemblys)
                        {
                            string type = " / " + getWxH(fs);
                            item.Text = item.Text + type;

                            var instanceId = GetAssemblyId(fs);
                            if (instanceId != null)
                            {
                                var x = CollectorUtils.GetElement(_document, instanceId);
                                var assemblyFs = (FamilySymbol)x;
                                item.Text = item.Text + "\n" + assemblyFs.Family.Name + " : " + getWxH(assemblyFs);

                            }
                        }
                        item.ImageKey = fs.Id.IntegerValue.ToString();
                        if (fsTag == true)
                        {
                            item.Tag = fs.Id;
                        }
                        else
                        {
                            item.Tag = elem.Id;
                        }
                        // UseItemStyleForSubItems must be false for the sub-item's own colors to
                        // apply, and sub-items are displayed only in Details view.
                        item.UseItemStyleForSubItems = false;
                        item.SubItems.Add(new ListViewItem.ListViewSubItem(item, "subitem", Color.White, Color.Blue, item.Font));
                        ListViewImages.Items.Add(item);
                        // The caller cleared the list just before, so Items[0] is this item.
                        ListViewImages.Items[0].Selected = true;
                        ListViewImages.Items[0].Focused = true;
                        ListViewImages.Focus();
                    }
                    catch
                    {


                    }
                }
            }

        }



        /// <summary>
        /// Copies the Tag of the one selected item into selectedElementId, which gets null when
        /// nothing is selected or the Tag is null. The list has MultiSelect off, so at most one
        /// item is selected.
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
        /// SplitterDistance is the width of the tree pane in pixels, and Panel1 is the fixed panel,
        /// so resizing the control keeps that width.
        /// </summary>
        public void setSplitterDistance(int dist)
        {
            splitContainer1.SplitterDistance = dist;
        }

        public int getSplitterDistance()
        {
            return splitContainer1.SplitterDistance;
        }

        public void okButtonCallback(EventHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// The designer subscribes its own handler in the constructor, and handlers run in
        /// subscription order, so selectedElementId is already updated when this handler runs.
        /// </summary>
        public void selectedItemChangedCallBack(EventHandler handler)
        {
            ListViewImages.SelectedIndexChanged += handler;
        }

        /// <summary>
        /// Registers on assemblyListView.SelectedIndexChanged, as AssemblySelectionChangedCallback
        /// does. Registering a handler through both adds two subscriptions, so it runs twice.
        /// </summary>
        public void selectedItemAssemblyChangedCallBack(EventHandler handler)
        {
            assemblyListView.SelectedIndexChanged += handler;
        }

        /// <summary>
        /// Wraps the EventHandler's Invoke as a TreeViewEventHandler, so the caller receives the
        /// TreeViewEventArgs typed as EventArgs. It runs after the internal handler that refills
        /// the thumbnails.
        /// </summary>
        public void treeAfterSelectCallBack(EventHandler handler)
        {
            familyTree.AfterSelect += new TreeViewEventHandler(handler.Invoke);
        }

        public void AssemblySelectionChangedCallback(EventHandler handler)
        {
            assemblyListView.SelectedIndexChanged += handler;
        }

        /// <summary>
        /// Collects the ids of a fixed list of 39 built-in model categories from the document's
        /// settings, in the order listed below.
        /// </summary>
        private static void FillCategories(Document oDocument, ref HashSet<ElementId> familyHash)
        {
            Categories x = oDocument.Settings.Categories;

            Category cat = null;
            // The ref target is replaced with a new set, so any ids already in the caller's set
            // are dropped.
            familyHash = new HashSet<ElementId>();



            cat = x.get_Item(BuiltInCategory.OST_DuctTerminal);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_StairsRailingBaluster);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_CableTrayFitting);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Casework);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Columns);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_CommunicationDevices);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_ConduitFitting);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_DataDevices);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Doors);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_DuctAccessory);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_DuctFitting);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_ElectricalEquipment);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_ElectricalFixtures);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Entourage);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_FireAlarmDevices);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Furniture);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_FurnitureSystems);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_GenericModel);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_LightingDevices);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_LightingFixtures);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Mass);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_MechanicalEquipment);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_NurseCallDevices);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Parking);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_PipeAccessory);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_PipeFitting);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Planting);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_PlumbingFixtures);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_SecurityDevices);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Site);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_SpecialityEquipment);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Sprinklers);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_StructuralColumns);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_StructConnections);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_StructuralFoundation);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_StructuralFraming);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_StructuralStiffener);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_TelephoneDevices);
            {
                familyHash.Add(cat.Id);
            }
            cat = x.get_Item(BuiltInCategory.OST_Windows);
            {
                familyHash.Add(cat.Id);
            }
        }

        private void assemblyListView_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a size label from the type's width and height display strings and takes only the
        /// surrounding text from the type name: the unit text after the first number, the separator
        /// and the trailing text. The numbers themselves always come from the parameters, not from
        /// the name.
        /// </summary>
        private string FormatDefaultName(FamilySymbol elementFs)
        {

            string separatorX = string.Empty;
            string first = String.Empty;
            string second = string.Empty;

            double number1 = elementFs.GetParameter(BuiltInParameter.FAMILY_WIDTH_PARAM).AsDouble();
            double number2 = elementFs.GetParameter(BuiltInParameter.FAMILY_HEIGHT_PARAM).AsDouble();
            // AsValueString formats the values in the document's display units, and these strings,
            // not the raw doubles, form the label.
            string stringNumber1 = elementFs.GetParameter(BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
            string stringNumber2 = elementFs.GetParameter(BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();


            // Cuts both display strings at their decimal separator, so "900.0" becomes "900".
            getWithoutEmptyDecimals(number1, number2, ref stringNumber1, ref stringNumber2);

            findUnitNameAddin(elementFs.Name, ref first, ref second, ref separatorX);
            string updName = String.Empty;
            // Without a match in the name the separator stays empty and a plain x is used.
            // Example: name Standard with sizes shown as 900.0 and 1200.0 gives "900x1200".
            if (separatorX == "")
            {
                separatorX = "x";
            }
            // Spaces are stripped from the unit text, and text that consisted only of spaces
            // becomes a single-space marker. Example: name "900 x 1200" gives first " ", which
            // becomes the marker.
            if (first.Length > 0)
            {
                first = first.Replace(" ", "");
                if (first == "")
                {
                    first = " ";
                }
            }
            // With the marker the separator is padded on both sides, giving "900 x 1200".
            // Otherwise, for a name like "900 mm x 1200 mm", first becomes "mm" and the result is
            // "900mmx1200 mm".
            if (first == " ")
            {
                updName = stringNumber1 + first + separatorX + first + stringNumber2 + second;
            }
            else
            {
                updName = stringNumber1 + first + separatorX + stringNumber2 + second;
            }


            return updName;
        }

        /// <summary>
        /// Matches digits, then any text captured as first, then x or X as separator, optional
        /// spaces, more digits, and the rest captured as second. Because first's .* is greedy, the
        /// separator is the last x followed by optional spaces and digits. On single-line input the
        /// greedy tail consumes the rest, so at most one match occurs. Without a match the ref
        /// values are left as they were.
        /// </summary>
        public static void findUnitNameAddin(string input, ref string first, ref string second, ref string separatorX)
        {
            Regex r = new Regex(@"(\d+)(?<first>(.*)(\s*))((?<separator>[xX]))(\s*)(\d+)(?<second>(.*)(\s*)(\w*))");

            MatchCollection matches = r.Matches(input);

            foreach (Match match in matches)
            {

                // Example: "W 900 x 1200 mm" matches from 900, with first " ", separator "x" and
                // second " mm".
                first = match.Groups["first"].Value;

                second = match.Groups["second"].Value;

                separatorX = match.Groups["separator"].Value;
            }
        }

        /// <summary>
        /// Truncates both display strings at their decimal separator. When both contain a comma,
        /// each is cut at its last comma. Otherwise each is cut independently at its last period,
        /// if it has one. Examples: "900.0" and "1200.0" give "900" and "1200"; "900,0" and
        /// "1200,0" give the same through the comma rule.
        /// </summary>
        public void getWithoutEmptyDecimals(double number1, double number2, ref string stringNumber1, ref string stringNumber2)
        {
            string formatNumber1 = number1.ToString();
            string formatNumber2 = number2.ToString();
            int indexOfDecimalPointer1 = formatNumber1.Length;
            int indexOfDecimalPointer2 = formatNumber2.Length;
            int index1 = formatNumber1.Length;
            int index2 = formatNumber2.Length;

            indexOfDecimalPointer1 = stringNumber1.LastIndexOf(",");
            indexOfDecimalPointer2 = stringNumber2.LastIndexOf(",");

            index1 = stringNumber1.LastIndexOf(".");
            index2 = stringNumber2.LastIndexOf(".");

            // The comma rule applies only when both strings have a comma. A pair such as "900,0"
            // and "1200" falls through to the period rule, which leaves both unchanged.
            if (indexOfDecimalPointer1 != -1 && indexOfDecimalPointer2 != -1)
            {
                stringNumber1 = stringNumber1.Substring(0, indexOfDecimalPointer1);
                stringNumber2 = stringNumber2.Substring(0, indexOfDecimalPointer2);
            }
            else
            {
                if (index1 != -1)
                {
                    stringNumber1 = stringNumber1.Substring(0, index1);
                }
                if (index2 != -1)
                {
                    stringNumber2 = stringNumber2.Substring(0, index2);
                }

            }

        }

        /// <summary>
        /// Returns width x height for an instance or a type, with a fallback to the type's values.
        /// For a type, fs is the element itself, so both reads agree.
        /// </summary>
        public string getWxH(Element windowElement)
        {
            FamilySymbol fs = null;
            if (windowElement is FamilySymbol)
            {
                fs = windowElement as FamilySymbol;
            }
            if (windowElement is FamilyInstance)
            {
                FamilyInstance fl = windowElement as FamilyInstance;
                fs = fl.Symbol;
            }
            double w, h, newW, newH, instanceW, instanceH;
            string wString, hString, tempW, tempH, instanceWS, instanceHS;

            // w and h are read from the element itself, and newW and newH from its type.
            w = (double)windowElement.GetParameterValue(BuiltInParameter.FAMILY_WIDTH_PARAM);

            h = (double)windowElement.GetParameterValue(BuiltInParameter.FAMILY_HEIGHT_PARAM);
            newW = (double)fs.GetParameterValue(BuiltInParameter.FAMILY_WIDTH_PARAM);
            newH = (double)fs.GetParameterValue(BuiltInParameter.FAMILY_HEIGHT_PARAM);

            // When both numbers are 0, the type's numbers are used instead.
            if (w == 0 && h == 0)
            {
                instanceW = newW;
                instanceH = newH;
            }
            else
            {
                instanceW = w;
                instanceH = h;
            }


            wString = windowElement.GetParameter(BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
            hString = windowElement.GetParameter(BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();
            tempW = fs.GetParameter(BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
            tempH = fs.GetParameter(BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();

            // The string fallback tests only the width display string but replaces both strings.
            // "0.0" and "0,0" cover period and comma decimal separators.
            if (wString == "0.0" || wString == "0,0")
            {
                instanceWS = tempW;
                instanceHS = tempH;
            }
            else
            {
                instanceWS = wString;
                instanceHS = hString;
            }

            // Example: width "900.0" and height "1200.0" give "900x1200".
            getWithoutEmptyDecimals(instanceW, instanceH, ref instanceWS, ref instanceHS);
            return instanceWS + "x" + instanceHS;

        }

        /// <summary>
        /// Forwards list item drags unchanged, so a host subscribed to DragDropEvent can start its
        /// own drag operation.
        /// </summary>
        private void ListViewImages_ItemDrag(object sender, ItemDragEventArgs e)
        {
            DragDropEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Must be called before one of the HashSet Init overloads to take effect there; the
        /// filtered overload reselects regardless.
        /// </summary>
        public void SetReselectLeavesForWindowsCase(bool p)
        {
            _reselectLeavesForWindowsCase = p;
        }

        private void ListViewImages_DrawItem(object sender, DrawListViewItemEventArgs e)
        {

        }

        /// <summary>
        /// The components container owns both ImageLists, so disposing it releases the previews
        /// they hold.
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
        /// Designer layout: a 360x447 control with a 220-pixel splitter and a fixed left panel.
        /// familyTree sits in the left table, and the thumbnail and assembly lists sit in the right
        /// table, whose second row is 0 pixels high. AfterSelect, ItemDrag, DrawItem and both
        /// SelectedIndexChanged handlers are wired here. ImageListImagesLarge starts with four
        /// images from the resources, and imageListAssemblies holds 128x128 images at 8-bit depth.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MUniversalTypeBrowser));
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
            this.ListViewImages.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.ListViewImages_DrawItem);
            this.ListViewImages.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.ListViewImages_ItemDrag);
            this.ListViewImages.SelectedIndexChanged += new System.EventHandler(this.ListViewImages_SelectedIndexChanged_1);
            // 
            // ImageListImagesLarge
            // 
            this.ImageListImagesLarge.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageListImagesLarge.ImageStream")));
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
            // MUniversalTypeBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "MUniversalTypeBrowser";
            this.Size = new System.Drawing.Size(360, 447);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        internal SplitContainer splitContainer1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        internal ListView ListViewImages;
        /// <summary>
        /// Receives a preview for each listed type, keyed by type id. Clearing ListViewImages does
        /// not clear this list.
        /// </summary>
        private ImageList ImageListImagesLarge;
        private ListView assemblyListView;
        private ImageList imageListAssemblies;
        /// <summary>
        /// Public, so a host can read SelectedNode and its TreeNodeTagInfo tag directly.
        /// </summary>
        public TreeView familyTree;
    }
}
