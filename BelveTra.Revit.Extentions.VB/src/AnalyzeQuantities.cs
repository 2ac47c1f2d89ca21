/*
 * Counts model elements for a quantity analysis in Revit and can write the counts into a legend
 * block in the active view. Elements come from the current selection or from chosen categories.
 * They are grouped into a tree by the grouping fields, counted per tree leaf and family type, and
 * turned into DataSet tables that feed a dialog shown in a loop. On the "ArrayTable" exit code,
 * template legend cells are copied horizontally for family and grouping headers and vertically for
 * quantity rows. Their text parameters are then filled with captions, counts, subtotals and a
 * total. LoadElementsFromModel must run before CountElements, CountElements before
 * FillGlobalDataSet, and FillGlobalDataSet before the legend code reads the tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.VB.PelreLiaSerialization;
using Ac.Mui;
using Ac.ProgressBar;
using Autodesk.Revit.DB.Events;
using BelveTra.Revit.Extentions.VB.InsertElements;

using MuiLocalization = Ac.Mui.Localization;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// Holds the per-run analysis state (element set, count table, family type list) next to the
    /// inherited categoriesAndGroups, groupingTreeRoot, _dsData and _uiApp, which every step below
    /// reads or replaces.
    /// </summary>
    public class AnalyzeQuantities : InsertElements.InsertElements
    {

        #region === Global Variables ==============================
        internal static string BidLegendBlock = "BID_LegendBlock";
        /// <summary>
        /// Tells the dialog loop in InformationDetailing1 to recount, rebuild the DataSet and build
        /// a new dialog. Only the constructor and the start of InformationDetailing1 set it to
        /// true, and the loop clears it once it has been used.
        /// </summary>
        private bool recreateForm;
        /// <summary>
        /// Maps a KeyValuePair of (leaf FullPath, family type name) to a boxed int count.
        /// CountElements rebuilds it on each call and FillGlobalDataSet reads it.
        /// </summary>
        private Hashtable familyTypeCountInGroups;
        /// <summary>
        /// Distinct family type names in the order they are first counted. FillGlobalDataSet sorts
        /// the list and uses each name as a count column.
        /// </summary>
        private List<string> familyTypeNames;

        /// <summary>
        /// Elements read from the model by LoadElementsFromModel. It stays null until then, and
        /// CountElements and FillGlobalDataSet enumerate it, so loading must come first.
        /// </summary>
        HashSet<ElementInfoCS> elementSetCS;
        #endregion

        /// <summary>
        /// The legend family names are static, so setting them from this document's display units
        /// changes them for every later use of the class.
        /// </summary>
        public AnalyzeQuantities(UIApplication uiApp, string TransactionGroupName)
            : base(uiApp, TransactionGroupName, "")
        {
            recreateForm = true;
            this.elementSetCS = null;
            SetDefaultNames(uiApp.ActiveUIDocument.Document);
        }

        #region === Public subroutines ============================
        /// <summary>
        /// 开始分析数量
        /// </summary>
        /// <returns></returns>
        public Result InformationDetailing()
        {
            // Holds the distinct selected Ids. It stays null when the loop ends through the
            // no-categories branch.
            DataTable dtSelectedElementIds;
            // Each pass either uses an existing selection and breaks, or asks for categories,
            // selects their elements and loops again. A cancelled category form ends the command.
            while (true)
            {
                dtSelectedElementIds = null;

                // 查看是否有已选定构件
                List<Element> selection = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
                if (selection.Count > 0)
                {
                    // Columns are added without a type, so they hold strings. The later sort on
                    // "Id" is therefore textual: for example "10" sorts before "9".
                    DataTable dtSelectedElementIdes = new DataTable();
                    dtSelectedElementIdes.Columns.Add("Id");
                    dtSelectedElementIdes.Columns.Add("CategoryId");
                    dtSelectedElementIdes.Columns.Add("CategoryName");
                    foreach (Element e in selection)
                        try
                        {
                            DataRow r = dtSelectedElementIdes.NewRow();
                            r["Id"] = e.Id.IntegerValue;
                            r["CategoryId"] = e.Category.Id.IntegerValue;
                            r["CategoryName"] = e.Category.Name;
                            dtSelectedElementIdes.Rows.Add(r);
                        }
                        catch (Exception x)
                        {
                        }

                    dtSelectedElementIdes.DefaultView.Sort = "Id";
                    // The distinct Id table is built from the sorted view. Elements without a
                    // category throw in the loop above and are left out.
                    dtSelectedElementIds = dtSelectedElementIdes.DefaultView.ToTable(true, new[] { "Id" });
                    dtSelectedElementIds.TableName = "SelectedElementIds";

                    dtSelectedElementIdes.DefaultView.Sort = "CategoryName";
                    // Distinct (CategoryName, CategoryId) pairs, in name order, become the
                    // categories of a fresh agaChoosedCategories. Any earlier category choice is
                    // replaced.
                    DataTable categoriesTable = dtSelectedElementIdes.DefaultView.ToTable(true, new[] { "CategoryName", "CategoryId" });
                    categoriesAndGroups = new agaChoosedCategories();
                    foreach (DataRow categoryRow in categoriesTable.Rows)
                        categoriesAndGroups.AddCategory(Conversions.ToInteger(categoryRow["CategoryId"]),
                            Conversions.ToString(categoryRow["CategoryName"]));
                    // Only the grouping fields are taken from the object that
                    // agaChoosedCategories.init() returns. When it is null or has no grouping
                    // fields, the defaults Level, Department and RoomName are added instead.
                    agaChoosedCategories t = agaChoosedCategories.init();
                    if (t == null)
                        SetDefault4AnalyzeQuantities();
                    else if (t.GroupingFields == null)
                        SetDefault4AnalyzeQuantities();
                    else
                        foreach (agaChoosedCategoryGroupingField el in t.GroupingFields)
                            categoriesAndGroups.AddGroupingField(el.FieldName);
                    break;
                }

                // 如果没有已选定构件则选择构件
                List<Category> cats = new List<Category>();
                // The form lets the user pick several categories. PromptSelectCategory returns
                // false when the user cancels.
                BID.ModifyElementsCategories form = new BID.ModifyElementsCategories(_uiApp.ActiveUIDocument.Document);
                form.MultiSelect = true;
                bool notEnd = form.PromptSelectCategory();
                cats = form.SelectedCategories;
                if (!notEnd)
                    return Result.Cancelled;
                // A form that was confirmed but has no categories falls through with
                // dtSelectedElementIds null. categoriesAndGroups still comes from earlier state in
                // that case.
                if (!(cats != null ? cats.Count > 0 : false))
                    break;
                // The selection is cleared first, so that after the loop only elements of the
                // chosen categories are selected.
                SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                // After the chosen categories are selected, the loop repeats and now takes the
                // selection branch above.
                foreach (Category cat in cats)
                    SelectionUtils.SelectElementsByCategory(_uiApp.ActiveUIDocument, cat);
            }

            categoriesAndGroups.Translate();
            return InformationDetailing1(dtSelectedElementIds, categoriesAndGroups);
        }
        /// <summary>
        /// Runs the analysis for a category set. It fills in default filters, makes sure grouping
        /// fields exist, loads and counts elements, then shows the dialog until ProcessExitCode
        /// says stop. With bFunctionality true no dialog is built, so the data is computed once and
        /// the method returns Succeeded.
        /// </summary>
        public Result InformationDetailing1(DataTable dtSelectedElementIds = null, agaChoosedCategories oChoosedCategories = null, bool bFunctionality = false, string Filter = "")
        {
            // The flag is forced on here, so the first loop pass always counts and builds the
            // dialog, even after an earlier run on the same instance.
            recreateForm = true;
            if (oChoosedCategories != null)
                if (oChoosedCategories.FilteringFields.Count == 0)
                {
                    // When no filtering fields exist, filtering defaults to Category, with one
                    // filter for each chosen category.
                    oChoosedCategories.FilteringFields.Add(new agaChoosedCategoryGroupingField("Category"));
                    foreach (agaChoosedCategory oCatagory in oChoosedCategories.Categories)
                        oChoosedCategories.dataFilters.Add(new ElementFilterInfo() { Category = oCatagory.Name });
                }

            agaFormData res = null;
            categoriesAndGroups = oChoosedCategories;
            // One legend block object is created for the whole call and passed to both the dialog
            // and ProcessExitCode. Its selected and arrayed element lists therefore persist across
            // dialog passes.
            agaBidLegendBlock legendBlock = agaBidLegendBlock.init(_uiApp);

            // Init only acts when categoriesAndGroups is still null after the assignment above.
            Init();
            if (categoriesAndGroups == null)
            {
                // The inherited ConfigureGrouping decides whether the command goes on. False
                // returns Cancelled before any counting.
                if (!ConfigureGrouping())
                    return Result.Cancelled;
            }
            else if (categoriesAndGroups.GroupingFields == null
                || categoriesAndGroups.GroupingFields.Count == 0)
            {
                if (!ConfigureGrouping())
                    return Result.Cancelled;
            }
            else if (categoriesAndGroups.Categories != null
                && categoriesAndGroups.Categories.Count > 0
                && categoriesAndGroups.FilteringFields != null
                && categoriesAndGroups.FilteringFields.Count > 0)
                LoadElementsFromModel();

            // res is still null when it is handed to the dialog. Nothing in this method assigns
            // it.
            FormAnalyseQuantity dlg = null;
            while (true)
            {
                // Counting and filling happen before the dialog is built, because the dialog
                // receives the DataSet state through this instance.
                if (recreateForm)
                {
                    recreateForm = false;
                    CountElements();
                    FillGlobalDataSet();
                    oChoosedCategories = categoriesAndGroups;
                    if (!bFunctionality)
                        dlg = new FormAnalyseQuantity(this, oChoosedCategories, _transactionGroupName, dtSelectedElementIds, Filter, res, legendBlock);
                }

                // dlg is only created when bFunctionality is false. With bFunctionality true, the
                // loop ends once the data has been counted.
                if (dlg == null)
                    break;
                // The DialogResult is not looked at. What happens next depends only on
                // dlg.ExitCode, which ProcessExitCode reads.
                DialogResult cResult = dlg.ShowDialog();

                try
                {
                    // True shows the same dialog again without recounting, because recreateForm
                    // stays false. False leaves the loop.
                    if (!ProcessExitCode(ref dlg, ref categoriesAndGroups, legendBlock))
                        break;
                }
                catch (InvalidProgramException e)
                {
                    return Result.Cancelled;
                }
                catch (InvalidOperationException e)
                {
                    return Result.Cancelled;
                }

                // The exit code is reset so a stale value cannot re-trigger a command on the next
                // pass.
                dlg.ExitCode = string.Empty;
            }
            // Runs only on a normal loop exit. The Cancelled returns above skip the section box
            // reset.
            DynamicSectionBox.ResetSectionBox(_uiApp.ActiveUIDocument);
            return Result.Succeeded;
        }
        #endregion

        #region === Public settings ===============================
        /// <summary>
        /// 注释附放族名称
        /// </summary>
        public static string LegendFamilyNameShort = null;

        /// <summary>
        /// 构件附放族名称
        /// </summary>
        public static string LegendDetailItemName = null;

        /// <summary>
        /// 根据文档的显示单位初始化LegendFamilyNameShort，LegendDetailItemName
        /// </summary>
        /// <param name="doc">当前文档</param>
        private void SetDefaultNames(Document doc)
        {

            // Imperial documents get the "I_" family names and metric ones the "M_" names. Other
            // unit systems leave the static names unchanged.
            switch (doc.DisplayUnitSystem)
            {
                case DisplayUnit.IMPERIAL:
                    {
                        LegendFamilyNameShort = "I_SM_Legend Parameter Text";
                        LegendDetailItemName = "I_SM_Legend Component Dimension";
                    }
                    break;
                case DisplayUnit.METRIC:
                    {
                        LegendFamilyNameShort = "M_SM_Legend Parameter Text";
                        LegendDetailItemName = "M_SM_Legend Component Dimension";
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes value into the legend text element stored under key textObjectNum. Keys are the
        /// 1-based ones that GetLegendElements assigns. Neither ref argument is changed, and an
        /// element with no usable string parameter is left as it is.
        /// </summary>
        public static void SetLegendAnnotationParameters(ref Dictionary<int, Element> TextList, ref int textObjectNum, string value)
        {
            Parameter param = null;
            // The parameter count chooses between taking the only parameter and looking one up by
            // name.
            int nParamCount = ParameterUtilsAc.ParametersSet(TextList[textObjectNum]).Size;
            // When an element has exactly one parameter, that one is used whatever its name.
            // Otherwise a string parameter named "Text" is required, and the element is skipped if
            // it has none.
            if (nParamCount != 1)
            {
                param = ParameterUtilsAc.GetParameter(TextList[textObjectNum], "Text");
                if (param != null)
                {
                    if (param.StorageType == StorageType.String)
                    {
                    }

                    else return;
                }

                else
                    return;
            }
            else
            {
                // The set holds one parameter here, so the loop leaves param set to it. The
                // string-type check below still applies.
                foreach (Parameter p in ParameterUtilsAc.ParametersSet(TextList[textObjectNum]))
                    param = p;
            }

            if (param != null)
                if (param.StorageType == StorageType.String)
                    param.Set(value);
        }

        /// <summary>
        /// Sorts oElementSet into three caller-owned dictionaries: legend components, legend text
        /// annotations and legend detail items. New keys continue from each dictionary's current
        /// Count, so repeated calls keep appending. The method always returns true.
        /// </summary>
        public static bool GetLegendElements(UIApplication uiApp, List<Element> oElementSet,
            ref Dictionary<int, Element> ComponentList, ref Dictionary<int, Element> TextList,
            ref Dictionary<int, Element> DetailItems)
        {
            // Category ids are read from the document settings and compared with each element's
            // Category.Id.IntegerValue below.
            int componentCategoryId = uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_GenericAnnotation].Id.IntegerValue;
            int DetailItemCategoryId = uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_DetailComponents].Id.IntegerValue;
            foreach (Element oElement in oElementSet)
            {
                bool isLegendComponent = false;
                // An element counts as a legend component only when it has a LEGEND_COMPONENT
                // parameter whose element id resolves to an element in the active document.
                Parameter p = oElement.get_Parameter(BuiltInParameter.LEGEND_COMPONENT);
                if (p != null)
                {
                    var pe = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, p.AsElementId());
                    if (pe != null)
                    {
                        // Keys are 1-based insertion order, so ComponentList[1] is the first
                        // legend component found.
                        ComponentList.Add(ComponentList.Count + 1, oElement);
                        isLegendComponent = true;
                    }
                }

                // An element already taken as a legend component is not checked as annotation
                // text. It can still be added as a detail item below.
                if (!isLegendComponent)
                    if (oElement.Category != null)
                        if (oElement.Category.Id.IntegerValue == componentCategoryId)
                            if (oElement is AnnotationSymbol)
                            {
                                // The annotation type is reached through SYMBOL_ID_PARAM, and its
                                // ALL_MODEL_TYPE_NAME is compared with LegendFamilyNameShort.
                                Parameter symbolIdParameter = oElement.get_Parameter(BuiltInParameter.SYMBOL_ID_PARAM);
                                if (symbolIdParameter != null)
                                {
                                    Element pe = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, symbolIdParameter.AsElementId());
                                    Parameter peN = pe.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME);
                                    if (peN != null)
                                    {
                                        // The type name is padded, so Substring cannot fail on
                                        // names shorter than the prefix. The result is an exact
                                        // prefix match against LegendFamilyNameShort.
                                        if (Operators.CompareString(
                                                peN.AsString().PadRight(LegendFamilyNameShort.Length + 1).Substring(0, LegendFamilyNameShort.Length),
                                                LegendFamilyNameShort, false) == 0)
                                            TextList.Add(TextList.Count + 1, oElement);
                                    }
                                }
                            }

                // The detail-item check runs for every element, including ones already listed as
                // legend components.
                if (oElement.Category != null)
                    if (oElement.Category.Id.IntegerValue == DetailItemCategoryId)
                        if (oElement is FamilyInstance)
                        {
                            Parameter symbolIdParameter = oElement.get_Parameter(BuiltInParameter.SYMBOL_ID_PARAM);
                            if (symbolIdParameter != null)
                            {
                                // The type name of the detail component's symbol is matched
                                // against LegendDetailItemName with StringUtils.CompareByLeft.
                                // Only string-typed names are tested.
                                Element pe = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, symbolIdParameter.AsElementId());
                                Parameter peN = pe.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_NAME);
                                if (peN != null)
                                    if (peN.StorageType == StorageType.String)
                                        if (BelveTra.Utilities.StringUtils.CompareByLeft(peN.AsString(), LegendDetailItemName))
                                            DetailItems.Add(DetailItems.Count + 1, oElement);
                            }
                        }
            }
            return true;
        }

        /// <summary>
        /// Same classification as the static overload, using this instance's UIApplication.
        /// </summary>
        public bool GetLegendElements(List<Element> oElementSet, ref Dictionary<int, Element> ComponentList,
            ref Dictionary<int, Element> TextList, ref Dictionary<int, Element> DetailItems)
        {
            return GetLegendElements(_uiApp, oElementSet, ref ComponentList, ref TextList, ref DetailItems);
        }
        #endregion

        #region === Private subroutines ============================
        /// <summary>
        /// Adds the three default grouping fields to categoriesAndGroups, which must be non-null.
        /// It is used when no stored grouping fields are available.
        /// </summary>
        private void SetDefault4AnalyzeQuantities()
        {
            categoriesAndGroups.AddGroupingField("Level");
            categoriesAndGroups.AddGroupingField("Department");
            categoriesAndGroups.AddGroupingField("RoomName");
        }

        /// <summary>
        /// 统计构件
        /// </summary>
        internal void CountElements()
        {
            // Counts every element in elementSetCS under the first tree leaf whose filter matches
            // it, keyed by that leaf's FullPath and the element's family type name. The counts and
            // the list of family type names are rebuilt from scratch on each call.
            DateTime sw4CountElements = DateTime.Now;

            // 统计所选构件集
            TreeView tvTemp;
            // GetLeafNodes relies on FullPath, which needs the node to be attached to a TreeView.
            // A throwaway view is created when the root is detached.
            if (groupingTreeRoot.TreeView == null)
            {
                tvTemp = new TreeView(); // 为了方便引用，无实际意义。
                tvTemp.Nodes.Add(groupingTreeRoot);
            }

            familyTypeCountInGroups = new Hashtable();

            // GetLeafNodes takes the root by ref. The leaf query below is lazy, so FullPath and
            // the Tag cast are evaluated again for each element. Every leaf Tag must be an
            // ElementFilterInfo, or the cast throws.
            IEnumerable<TreeNode> leafNodes = TreeNodeExtensions.GetLeafNodes(ref groupingTreeRoot);

            //*** 树结构中的标签，用组成标签的filter替换
            IEnumerable<KeyValuePair<string, ElementFilterInfo>> filterAndGroupNames = leafNodes.Select(g => new KeyValuePair<string, ElementFilterInfo>(g.FullPath, (ElementFilterInfo)g.Tag));
            familyTypeNames = new List<string>();
            // Elements with a null FamilyTypeName are never counted. Example: two matching
            // elements of type "Door A" under leaf "All elements\L1\Dept1" give the entry (that
            // path, "Door A") = 2.
            foreach (ElementInfoCS si in elementSetCS)
                foreach (KeyValuePair<string, ElementFilterInfo> kvp in filterAndGroupNames)
                    if (si.FamilyTypeName != null)
                        if (ElementFilter.MatchElement(si, kvp.Value))
                        {
                            // The key is a pair of leaf path and family type name; KeyValuePair
                            // equality compares both parts. Each element is counted in the first
                            // leaf whose filter matches it, and in no other leaf.
                            KeyValuePair<string, string> countKey = new KeyValuePair<string, string>(kvp.Key, si.FamilyTypeName);
                            // Hashtable values are boxed, so the stored count is converted back to
                            // int before it is incremented.
                            if (familyTypeCountInGroups.Contains(countKey))
                                familyTypeCountInGroups[countKey] = Conversions.ToInteger(familyTypeCountInGroups[countKey]) + 1;
                            else
                            {
                                // A type name joins familyTypeNames only when one of its keys is
                                // added for the first time, so the list has no duplicates.
                                if (!familyTypeNames.Contains(countKey.Value))
                                    familyTypeNames.Add(countKey.Value);
                                familyTypeCountInGroups.Add(countKey, 1);
                            }

                            break;
                        }

            // Start minus now gives a negative duration. The value is only written to the debug
            // output.
            TimeSpan dateDiff = sw4CountElements.Subtract(DateTime.Now);
            Debug.WriteLine("CountElements() took " + dateDiff.ToString());
        }

        /// <summary>
        /// 根据要分析的类型和系统设置初始化要分析的类型。
        /// </summary>
        private void Init()
        {
            // Builds categoriesAndGroups only when it is null. The value from
            // agaChoosedCategories.init() is used first, and the model categories are the
            // fallback.
            if (categoriesAndGroups == null)
            {
                categoriesAndGroups = agaChoosedCategories.init();
                if (categoriesAndGroups == null)
                {
                    // In the fallback, each model category of the Categories4AnalyseData set
                    // becomes a chosen category with its own category filter. This matches what
                    // InformationDetailing1 adds when no filtering fields exist.
                    categoriesAndGroups = agaChoosedCategories.DefaultValue;
                    Categories categories = _uiApp.ActiveUIDocument.Document.Settings.Categories;
                    Dictionary<int, string> cl =
                        MyCategories.GetModelCategories(ref categories,
                                                            MyCategories.CategorySetType.Categories4AnalyseData);
                    foreach (KeyValuePair<int, string> kvp in cl)
                    {
                        categoriesAndGroups.AddCategory(kvp.Key, kvp.Value);
                        categoriesAndGroups.dataFilters.Add(new ElementFilterInfo() { Category = kvp.Value });
                    }

                }
            }
        }

        /// <summary>
        /// 根据选择的类型初始化元素filter树，同时也初始化了分组filter。
        /// </summary>
        public void LoadElementsFromModel()
        {
            // Replaces both elementSetCS and groupingTreeRoot. GroupingFields must be non-null,
            // because its field names are projected to build the filter list.
            elementSetCS = MyBid.GetElements(_uiApp, categoriesAndGroups);
            // The root label becomes the first segment of every leaf FullPath. FillGlobalDataSet
            // skips that segment when it splits paths.
            groupingTreeRoot = new TreeNode("All elements");
            TreeNode nodeRoot;
            nodeRoot = groupingTreeRoot;
            //*** 根据分组标签创建树结构
            IEnumerable<string> filterNames = categoriesAndGroups.GroupingFields.Select(group => group.FieldName);
            // The filter list follows the order of GroupingFields, so the tree levels, and so the
            // path segments, follow that order too.
            List<ElementFilterInfo> filterList = ElementFilter.FormFilterList(filterNames);
            ElementFilter.FormFilterTree(nodeRoot, filterList, elementSetCS, null);       //*** 根据构件集elementSetCS和filter树创建构件集的树结构
        }

        /// <summary>
        /// 根据对分析数量窗体的操作得到的退出代码执行相应操作并返回布尔结果。
        /// </summary>
        /// <param name="form">分析数量窗体</param>
        /// <param name="categories">所选择的分析类型</param>
        /// <param name="legendBlock">操作的图例块对象</param>
        /// <returns>True:需要重新启用窗体;False:没有启动窗体</returns>
        private bool ProcessExitCode(ref FormAnalyseQuantity form, ref agaChoosedCategories categories, agaBidLegendBlock legendBlock)
        {
            // "AdjustView" lets the user pick an element and then reshows the dialog. "ArrayTable"
            // runs the legend command and then reshows it. "InsertComponents" and any other code,
            // including an empty one, end the loop.
            bool result = true;
            if (Operators.CompareString(form.ExitCode, "AdjustView", false) == 0)
                SelectionUtils.PickOne(_uiApp.ActiveUIDocument);
            else if (Operators.CompareString(form.ExitCode, "InsertComponents", false) == 0)
            {
                result = false;
            }
            else if (Operators.CompareString(form.ExitCode, "ArrayTable", false) == 0)
                ProcessArrayTableCommand(ref legendBlock, ref categories, ref form);
            else
                result = false;

            return result;
        }

        /// <summary>
        /// 根据统计的分组结果建立要填写的表数据
        /// </summary>
        internal void FillGlobalDataSet()
        {
            // Replaces _dsData with a new DataSet. It holds the element list, a "Columns" table of
            // sorted family type names and an "ElementCounts" table with one row per leaf.
            // Example: with grouping fields Level and Department and types A and B, the columns
            // are Level, Department, A, B, and leaf "All elements\L1\<Empty>" gives Level "L1" and
            // Department DBNull.
            DateTime sw4FillGlobalDataSet = DateTime.Now;

            _dsData = new DataSet();
            _dsData.Tables.Add(ElementInfoCS.ElementInfoList2DataTable(elementSetCS));
            DataTable dt = new DataTable("ElementCounts");
            foreach (agaChoosedCategoryGroupingField group in categoriesAndGroups.GroupingFields)
                dt.Columns.Add(group.FieldName);

            DataTable dtFamilyTypes = new DataTable("Columns");
            dtFamilyTypes.Columns.Add("Name");
            // Sorting here fixes both the count column order and the row order of the "Columns"
            // table. The legend later writes headers in this same order.
            familyTypeNames.Sort();
            foreach (string fName in familyTypeNames)
            {
                // Count columns are typed int, while the grouping columns above keep the default
                // string type.
                dt.Columns.Add(fName, typeof(int));
                DataRow r = dtFamilyTypes.NewRow();
                r["Name"] = fName;
                dtFamilyTypes.Rows.Add(r);
            }

            _dsData.Tables.Add(dtFamilyTypes);

            // Rows are added in FullPath order, so the table starts out sorted by the grouping
            // path text.
            IEnumerable<TreeNode> lastNodes = TreeNodeExtensions.GetLeafNodes(ref groupingTreeRoot);
            // Leaf paths have the form "All elements\\value1\\value2...". groups[0] is the root
            // label, so grouping field i reads groups[i]. The "<Empty>" node label is stored as
            // DBNull.
            foreach (string groupTag in lastNodes.OrderBy(group => group.FullPath).Select(group => group.FullPath))
            {
                DataRow row = dt.NewRow();
                string[] groups = groupTag.Split('\\');
                int i;
                // Each leaf path must have at least GroupingFields.Count segments after the root.
                // Otherwise groups[i] goes out of range.
                for (i = 1; i <= categoriesAndGroups.GroupingFields.Count; i++)
                    row[i - 1] = RuntimeHelpers.GetObjectValue(Interaction.IIf(groups[i] == "<Empty>", DBNull.Value, groups[i]));

                foreach (string fName in familyTypeNames)
                {
                    // A missing Hashtable key yields null, which converts to 0 and is then stored
                    // as DBNull, so empty cells show blank instead of 0.
                    int id = Conversions.ToInteger(familyTypeCountInGroups[new KeyValuePair<string, string>(groupTag, fName)]);
                    // Counts are looked up by the same (FullPath, type name) key that
                    // CountElements built.
                    row[fName] = RuntimeHelpers.GetObjectValue(Interaction.IIf(id == 0, DBNull.Value, id));
                }

                dt.Rows.Add(row);
            }
            _dsData.Tables.Add(dt);
            TimeSpan dateDiff = sw4FillGlobalDataSet.Subtract(DateTime.Now);
            Debug.WriteLine("FillGlobalDataSet() took " + dateDiff.ToString());
        }

        /// <summary>
        /// Places counts into a legend block. It works on copies of the count tables and
        /// categories, so the dialog's data stays as it was. Unsupported categories are dropped,
        /// and an existing complete legend is refreshed. Otherwise a second dialog runs in a
        /// sub-transaction, and its exit codes place the family header (Horizontal), the grouping
        /// header (HorizontalGrouping) and the quantity rows (Vertical) from window-selected
        /// template cells.
        /// </summary>
        private void ProcessArrayTableCommand(ref agaBidLegendBlock oLegendBlock, ref agaChoosedCategories oChoosedCategories, ref FormAnalyseQuantity sd)
        {

            // Categories are removed from this clone only. The caller's categoriesAndGroups keeps
            // all its categories.
            agaChoosedCategories myCategories = oChoosedCategories.Clone();
            DataTable dtFamilyTypes = _dsData.Tables["Columns"].Copy();
            DataTable dtElementCounts = _dsData.Tables["ElementCounts"].Copy();

            List<string> sT = new List<string>();

            int i = 0;
            // The index advances only when a category is kept. Removing a category shifts the next
            // one into the same slot.
            while (i < myCategories.Categories.Count)
            {
                agaChoosedCategory category = myCategories.Categories[i];
                if (!ElementsFilter.MyCategories.IsCategoryAllowed(category.Id, ElementsFilter.MyCategories.CategorySetType.Categories4TransmitData))
                {
                    sT.Add(category.Name);
                    // Only the first family-type column whose name contains the category name is
                    // dropped. The loop breaks right away, because removing a row while
                    // enumerating would invalidate the enumerator.
                    foreach (DataRow r in dtFamilyTypes.Rows)
                        if (r["Name"].ToString().Contains(category.Name))
                        {
                            // The count column and its "Columns" row go together, so both tables
                            // keep the same set of family types.
                            dtElementCounts.Columns.Remove(r["Name"].ToString());
                            dtFamilyTypes.Rows.Remove(r);
                            break;
                        }

                    // Removing the category shifts the list, which is why i is not advanced in
                    // this branch.
                    myCategories.RemoveCategory(category.Id, category.Name);
                }
                else
                    i++;
            }

            if (sT.Count > 0)
            {
                // The grouping columns come first in dtElementCounts, so count columns start at
                // index numOfGFs.
                int numOfGFs = myCategories.GroupingFields.Count;
                i = 0;
                // Rows whose count columns are all null after the removal above are dropped. The
                // index advances only when a row is kept.
                while (i < dtElementCounts.Rows.Count)
                {
                    bool bRemove = true;
                    DataRow row = dtElementCounts.Rows[i];
                    int lastColumn = dtElementCounts.Columns.Count - 1;
                    // Example: with columns Level, Department, A, B and numOfGFs 2, only columns 2
                    // and 3 are tested. A row with DBNull in both is removed.
                    for (int j = numOfGFs; j <= lastColumn; j++)
                        if (!(row[j] is DBNull))
                        {
                            bRemove = false;
                            break;
                        }

                    if (bRemove)
                        dtElementCounts.Rows.Remove(row);
                    else
                        i++;

                }

                // If every category was unsupported, nothing remains to place, so the command
                // stops after the warning.
                if (myCategories.Categories.Count == 0)
                {
                    MessageBoxUtilities.ShowMessage("messageNotSupprtedCategories", MessageBoxIcon.Warning);
                    return;
                }
            }

            // When a full legend already exists, it is rebuilt from the current data and the
            // method returns just below. The array dialog is shown only while some part has not
            // been arrayed yet.
            RefreshLegendBlock(oLegendBlock, dtElementCounts, myCategories, sd.dgData);
            //* - 检查重定位数据是否存在；
            //* - 已上载的文档中的重定位数据是否有效
            if ((oLegendBlock.Grouping.Arrayed.Count > 0)
                && (oLegendBlock.Family.Arrayed.Count > 0)
                && (oLegendBlock.Quantity.Arrayed.Count > 0))
            {
                return;

            }

            // The grid is passed by ref through a local, and the local is then written back to
            // sd.dgData.
            DataGridView dgData = sd.dgData;
            DataTable t4DataTable = CreateDataTable4Array(ref dtElementCounts, ref dgData);
            sd.dgData = dgData;
            DataTable t = t4DataTable;
            DataTable symbolsTable = GetFamilySymbolsData();
            // The old table is removed after its "LevelsData" relation and constraint. DataSet
            // refuses to remove a table that still takes part in a relation.
            if (_dsData.Tables.Contains("ElementCountsFiltered"))
            {
                if (_dsData.Relations.Contains("LevelsData"))
                    _dsData.Relations.Remove("LevelsData");
                if (_dsData.Tables["ElementCountsFiltered"].Constraints.Contains("LevelsData"))
                    _dsData.Tables["ElementCountsFiltered"].Constraints.Remove("LevelsData");
                _dsData.Tables.Remove("ElementCountsFiltered");
            }
            _dsData.Tables.Add(t);
            if (_dsData.Tables.Contains("Symbols"))
                _dsData.Tables.Remove("Symbols");
            _dsData.Tables.Add(symbolsTable);
            string legendUpdateButtonName = MuiLocalization.GetString("buttonUpdateLegend");
            // The form receives the counts of kept categories, remaining family types and element
            // rows, and works on the same legend block object.
            var formArrayForm = new FormArrayLevelDataTable(this, legendUpdateButtonName,
                ref oLegendBlock, myCategories.Categories.Count,
                dtFamilyTypes.Rows.Count, this._dsData.Tables["Elements"].Rows.Count);
            // The sub-transaction covers every change made while the array dialog is open, so
            // Cancel can undo them all.
            SubTransaction _trans = null;

            // Each pass shows the dialog and acts on its ExitCode. The action branches reset the
            // code and continue. OK, Cancel and any other code reach the final else and break.
            while (true)
            {
                formArrayForm.ShowDialog();
                // The sub-transaction is started only once, on the first dialog return. It stays
                // open across the AdjustView and re-array loops until OK commits it or Cancel
                // rolls it back.
                if (_trans == null)
                {
                    _trans = new SubTransaction(_uiApp.ActiveUIDocument.Document);
                    _trans.Start();
                }

                try
                {
                    // The commit comes before SaveData. SaveData is skipped only when nothing was
                    // selected in any of the three parts.
                    if (Operators.CompareString(formArrayForm.ExitCode, "OK", false) == 0)
                    {
                        if ((_trans != null) && _trans.GetStatus() == TransactionStatus.Started)
                            _trans.Commit();
                        // The non-short-circuit & evaluates all three counts. Nothing is saved
                        // when no part of the legend block was ever selected.
                        if ((oLegendBlock.Family.Selected.Count == 0) & (oLegendBlock.Grouping.Selected.Count == 0) & (oLegendBlock.Quantity.Selected.Count == 0))
                            return;

                        oLegendBlock.SaveData(_uiApp.ActiveUIDocument.Document.ActiveView);
                    }

                    // After a rollback the Cancel code falls through the checks below to the
                    // break.
                    if (Operators.CompareString(formArrayForm.ExitCode, "Cancel", false) == 0 && (_trans != null) && (_trans.GetStatus() == TransactionStatus.Started))
                        _trans.RollBack();

                    // The array dialog is shown again after the pick, with no change to the legend
                    // data.
                    if (Operators.CompareString(formArrayForm.ExitCode, "AdjustView", false) == 0)
                    {
                        SelectionUtils.PickOne(_uiApp.ActiveUIDocument);
                        formArrayForm.ExitCode = "";
                        continue;
                    }

                    if (Operators.CompareString(formArrayForm.ExitCode, "Horizontal", false) == 0)
                    {
                        // The selection is cleared so that WindowSelect leaves only the newly
                        // picked template cell selected. GetDirectiondistance and
                        // ArrayWithoutAssociate both read that selection.
                        SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                        if (SelectionUtils.WindowSelect(_uiApp.ActiveUIDocument, ""))
                        {
                            if (!CheckLegendTextList())
                            {
                                formArrayForm.ExitCode = "";
                                continue;
                            }

                            // The template elements are stored as the Family part's selection, so
                            // AddBidLegendElements can select them again later.
                            oLegendBlock.Family.AddSelected(SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument));
                            //*** 获取图例块构件Family的最小重复长度
                            double direction = GetDirectiondistance("H");
                            // GetDirectiondistance returns -1 when no matching detail line is
                            // found or the line lengths disagree. Throwing InvalidProgramException
                            // here ends the whole command with Cancelled.
                            if (direction < 0.0)
                                throw new InvalidProgramException();
                            // One cell is needed per count column. Example: a filtered table with
                            // 2 grouping columns and 5 type columns needs 5 Family cells.
                            int numOfGFs = myCategories.GroupingFields.Count;
                            // One copy is made for each count column. The Family part is arrayed
                            // horizontally, one cell per family type.
                            if ((t.Columns.Count - numOfGFs) > 200)
                            {
                                MessageBoxUtilities.ShowMessage("messageNoMoreThan200Rows", MessageBoxIcon.Information);
                                if ((_trans != null) && (_trans.GetStatus() == TransactionStatus.Started))
                                    _trans.RollBack();
                                return;
                            }

                            ProgressUtilities.ShowProgressByMlCode("messageUpdatingLegend");
                            // The copies are made from the current window selection and spaced by
                            // the common length of its horizontal detail lines.
                            List<Element> arrayedFamily = ArrayWithoutAssociate("H", direction, t.Columns.Count - numOfGFs);


                            ProgressUtilities.Hide();
                            //*** 添加图例块族构件 
                            oLegendBlock.Family.AddArrayed(arrayedFamily);

                            //*** 将数据表dtData的表头填写到图例块各文本构件中
                            SetTextNoteFromDataTable(arrayedFamily, ref t, numOfGFs);

                            //*** 将数据表dtData的明细行从对应的列的首行开始填写到图例块各构件构件中 
                            DataTable dtData = _dsData.Tables["Elements"];
                            // Each arrayed legend component is pointed at the type of its column.
                            // The Elements table supplies the element that carries that type.
                            SetLegendComponentsFromDataTable(arrayedFamily, ref t, ref dtData, numOfGFs);
                        }
                    }
                    else if (Operators.CompareString(formArrayForm.ExitCode, "HorizontalGrouping", false) == 0)
                    {
                        SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                        if (SelectionUtils.WindowSelect(_uiApp.ActiveUIDocument, ""))
                        {
                            if (!CheckLegendTextList())
                            {
                                formArrayForm.ExitCode = "";
                                continue;
                            }
                            oLegendBlock.Grouping.AddSelected(SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument));
                            // Grouping headers are arrayed in the negative X direction, so they
                            // grow to the left of the selection. That is why the grouping captions
                            // are written in reverse order.
                            double direction = GetDirectiondistance("H") * -1.0;
                            // A failed lookup returns -1, which the negation turns into +1. A
                            // valid length L becomes -L, so a positive value here means no length
                            // was found.
                            if (direction > 0.0)
                                throw new InvalidProgramException();
                            // Grouping cells are capped by the number of grouping fields, checked
                            // before any copy is made.
                            if (myCategories.GroupingFields.Count > 200)
                            {
                                MessageBoxUtilities.ShowMessage("messageNoMoreThan200Parameters", MessageBoxIcon.Information);
                                if ((_trans != null) && (_trans.GetStatus() == TransactionStatus.Started))
                                    _trans.RollBack();
                                return;
                            }
                            int numOfGFs = myCategories.GroupingFields.Count;
                            ProgressUtilities.ShowProgressByMlCode("messageUpdatingLegend");
                            List<Element> arrayedGrouping = ArrayWithoutAssociate("H", direction, myCategories.GroupingFields.Count);
                            ProgressUtilities.Hide();
                            oLegendBlock.Grouping.AddArrayed(arrayedGrouping);
                            // Captions are taken from the grid before being written, so the header
                            // matches what the dialog shows.
                            myCategories.SetCaptions4GroupingFieldsField(sd.dgData);
                            SetTextNoteFromGroupingFields(arrayedGrouping, myCategories);
                        }
                    }
                    else if (Operators.CompareString(formArrayForm.ExitCode, "Vertical", false) == 0)
                    {
                        // Unlike the two header branches, this branch places the templates without
                        // first checking for legend text.
                        SelectionUtils.ClearSelection(_uiApp.ActiveUIDocument);
                        if (SelectionUtils.WindowSelect(_uiApp.ActiveUIDocument, ""))
                        {
                            oLegendBlock.Quantity.AddSelected(SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument));
                            // This is the common length of the vertical detail lines in the
                            // template, used as the row pitch.
                            double dDistance = GetDirectiondistance("V");
                            if (dDistance < 0.0)
                                throw new InvalidProgramException();

                            // Clearing RowFilter and sorting by every grouping field makes rows
                            // with the same first-field value adjacent. The fill loop below relies
                            // on that.
                            DataView dvSort = t.DefaultView;
                            dvSort.RowFilter = "";
                            dvSort.Sort = myCategories.GetGroupingFieldsSortString();
                            // Levels are distinct values of the first grouping field only.
                            // Subtotals therefore break on that field, whatever the other grouping
                            // fields are.
                            DataTable dtLevels = dvSort.ToTable(true, new[]
                            {
                                    myCategories.GroupingFields[0].FieldName
                            });
                            // The table name must match the relation name used below and the table
                            // removed on repeat runs.
                            dtLevels.TableName = "LevelsData";
                            // Every level row gets the same constant "T", so all of them become
                            // children of the single GrandTotal row.
                            dtLevels.Columns.Add("GrandTotal");
                            // One constant value makes GrandTotal a single-row parent for all
                            // level rows.
                            foreach (DataRow r in dtLevels.Rows)
                                r["GrandTotal"] = "T";
                            if (_dsData.Relations.Contains("LevelsData"))
                                _dsData.Relations.Remove("LevelsData");
                            if (_dsData.Relations.Contains("GrandTotal"))
                                _dsData.Relations.Remove("GrandTotal");
                            if (_dsData.Tables.Contains("LevelsData"))
                            {
                                _dsData.Tables["LevelsData"].Constraints.Clear();
                                _dsData.Tables.Remove("LevelsData");
                            }
                            // The old table is removed only after its constraints are cleared and
                            // the relations above are dropped.
                            _dsData.Tables.Add(dtLevels);

                            // Distinct on the constant column gives exactly one row when dtLevels
                            // has any rows.
                            DataTable dtTotal = dtLevels.DefaultView.ToTable(true, new[]
                            {
                                "GrandTotal"
                            });
                            dtTotal.TableName = "GrandTotal";
                            if (_dsData.Tables.Contains("GrandTotal"))
                            {
                                _dsData.Tables["GrandTotal"].Constraints.Clear();
                                _dsData.Tables.Remove("GrandTotal");
                            }
                            _dsData.Tables.Add(dtTotal);

                            // LevelsData is the parent of ElementCountsFiltered, keyed on the
                            // first grouping field, and GrandTotal in turn is the parent of
                            // LevelsData. The old relations and tables are removed first, because
                            // a second run would otherwise hit duplicate names.
                            DataSetUtilities.AddRelation(ref _dsData, "LevelsData", "LevelsData",
                                myCategories.GroupingFields[0].FieldName, "ElementCountsFiltered",
                                myCategories.GroupingFields[0].FieldName);
                            DataSetUtilities.AddRelation(ref _dsData, "GrandTotal", "GrandTotal", "GrandTotal",
                                "LevelsData", "GrandTotal");

                            // i is the method-level counter. Each count column becomes an int
                            // column in dtLevels and a Sum(Child) expression column in dtTotal.
                            for (i = myCategories.GroupingFields.Count; i <= t.Columns.Count - 1; i++)
                            {
                                string newColumnName = t.Columns[i].ColumnName;
                                dtLevels.Columns.Add(newColumnName, typeof(int));
                                // Each count column of GrandTotal is an expression summing the
                                // matching column of its LevelsData children. The expression only
                                // resolves because the GrandTotal relation is added before these
                                // columns.
                                dtTotal.Columns.Add(newColumnName, typeof(int), "Sum(Child.[" + newColumnName + "])");
                            }

                            // Level subtotals are computed by hand with a row filter on the first
                            // grouping field. Example: level L1 rows holding 2 and 3 in column A
                            // give 5.
                            foreach (DataRow row in dtLevels.Rows)
                            {
                                string countColumn = "";
                                string columnName = dtLevels.Columns[0].ColumnName;
                                // The filter string is built by MyDataSet from the column name and
                                // the level value, which may be DBNull.
                                string rowFilter = MyDataSet.GetString4RowFilter(columnName,
                                    RuntimeHelpers.GetObjectValue(row[columnName]));
                                DataView dvCount = new DataView(t, rowFilter, "", DataViewRowState.CurrentRows);
                                for (int k = myCategories.GroupingFields.Count; k <= t.Columns.Count - 1; k++)
                                {
                                    countColumn = t.Columns[k].ColumnName;
                                    int count = 0;
                                    foreach (DataRowView rv in dvCount)
                                        count += MyDataSet.GetIntegerValue(RuntimeHelpers.GetObjectValue(rv.Row[countColumn]));
                                    row[countColumn] = count;
                                }
                            }

                            //*** 获取图例块构件Quantity的最小重复行数
                            int rowCount = t.Rows.Count + (dtLevels.Rows.Count * 5) + 5;
                            // Example budget: 8 data rows over 3 levels need 8 + 3×5 + 5 = 28
                            // rows. Each level adds a five-row subtotal block and the total adds
                            // one more.
                            List<Element> arrayedQuantity = null;
                            // The row budget is checked before anything is arrayed. Hitting the
                            // limit rolls back the sub-transaction and returns without reopening
                            // the array dialog.
                            if (rowCount > 200)
                            {
                                MessageBoxUtilities.ShowMessage("messageNoMoreThan200Rows", MessageBoxIcon.Information);
                                if ((_trans != null) && (_trans.GetStatus() == TransactionStatus.Started))
                                    _trans.RollBack();
                                return;
                            }
                            try
                            {
                                ProgressUtilities.ShowProgressByMlCode("messageUpdatingLegend");
                                // "V" copies are offset by -dDistance in Y, so rows run downward
                                // from the template.
                                arrayedQuantity = ArrayWithoutAssociate("V", dDistance, rowCount);
                                ProgressUtilities.Hide();
                                oLegendBlock.Quantity.AddArrayed(arrayedQuantity);
                            }
                            catch (Exception objException)
                            {
                                // An arraying failure hides progress, closes the array form and
                                // leaves the command directly.
                                ProjectData.SetProjectError(objException);
                                ProgressUtilities.Hide();
                                if (formArrayForm != null)
                                    formArrayForm.Close();
                                ProjectData.ClearProjectError();
                                return;
                            }
                            if (arrayedQuantity != null)
                            {
                                string currentLevel;
                                string oldLevel;

                                Dictionary<int, Element> ComponentList = new Dictionary<int, Element>();
                                Dictionary<int, Element> TextList = new Dictionary<int, Element>();
                                Dictionary<int, Element> DetailItems = new Dictionary<int, Element>();


                                // Only the text list is used from the copied rows. The legend
                                // components and detail items it also finds are not used here.
                                this.GetLegendElements(arrayedQuantity, ref ComponentList, ref TextList, ref DetailItems);
                                // Text elements are bucketed into legend rows using half the
                                // vertical spacing as the tolerance.
                                agaElementsLocationPoints oLocationPoints = new agaElementsLocationPoints(TextList, (Math.Abs(dDistance) / 2.0));
                                string groupingFieldName = myCategories.GroupingFields[0].FieldName;
                                // dvSort[0] throws when the filtered table has no rows. The outer
                                // catch then rolls back the sub-transaction and shows the message.
                                oldLevel = DataSetUtilities.GetStringValue(RuntimeHelpers.GetObjectValue(dvSort[0][groupingFieldName]));
                                // Starting at -1 makes the first increment point at legend row 0.
                                int textListRowNum = -1;      //*** 当前行中已转填的值（数据源中）的构件编号，对应于legend中的文本构件
                                //*** 向图例块填入图例信息没有Assocate的构件组中
                                int textListColumnNum = -1;   //*** 当前行中将要转填的值（数据源中）的构件编号，对应于legend中的文本构件
                                // dvSort is sorted by the grouping fields, so rows with the same
                                // first-field value are adjacent. A change of value marks the end
                                // of a group.
                                foreach (DataRowView data in dvSort)
                                {
                                    DataRow dataRow = data.Row;
                                    // Within one data row the columns run left to right: all
                                    // grouping values first, then every count. Example: 2 grouping
                                    // fields and 3 types fill text columns 0 to 4.
                                    textListColumnNum = -1;
                                    textListRowNum += 1;
                                    DataView countRow = oLocationPoints.GetRowElements(textListRowNum);
                                    // A change in the first grouping value closes the previous
                                    // group. Example: L1 data in rows 0 to 2. The first L2 row
                                    // moves the counter to 3, it is stepped back to 2, the
                                    // subtotal block fills rows 3 to 7, and the L2 row lands in
                                    // row 8.
                                    currentLevel = DataSetUtilities.GetStringValue(RuntimeHelpers.GetObjectValue(dataRow[groupingFieldName]));
                                    if (Operators.CompareString(currentLevel, oldLevel, false) != 0)
                                    {
                                        //*** 级统计行的填写
                                        textListRowNum -= 1;
                                        // SetLevelSubtotal moves the row counter by ref and leaves
                                        // it on the last cleared row of its block.
                                        SetLevelSubtotal(oLocationPoints, ref textListRowNum, ref dtLevels, ref oldLevel,
                                            ref myCategories, ref t, ref groupingFieldName);
                                        oldLevel = Conversions.ToString(dataRow[groupingFieldName]);
                                        textListRowNum += 1;
                                        // The row elements are fetched again because the counter
                                        // moved past the subtotal block.
                                        countRow = oLocationPoints.GetRowElements(textListRowNum);
                                    }

                                    string cellValue;
                                    foreach (agaChoosedCategoryGroupingField group in myCategories.GroupingFields)
                                    {
                                        //*** 给layout行中构件信息行中的GroupingField列中填写信息
                                        textListColumnNum += 1;
                                        cellValue = DataSetUtilities.GetStringValue(RuntimeHelpers.GetObjectValue(dataRow[group.FieldName]));
                                        // Text cells are addressed by their position in the row
                                        // view, not by their data column name.
                                        this.SetLegendAnnotationParameters(countRow, ref textListColumnNum, cellValue);
                                    }

                                    int lastColumn = t.Columns.Count - 1;
                                    for (int columnIndex = myCategories.GroupingFields.Count; columnIndex <= lastColumn; columnIndex++)
                                    {
                                        //*** 给layout行中构件信息行中的NumberOfElements列中填写信息
                                        textListColumnNum += 1;
                                        string countColumnName = t.Columns[columnIndex].ColumnName;
                                        cellValue = DataSetUtilities.GetStringValue(RuntimeHelpers.GetObjectValue(dataRow[countColumnName]));
                                        this.SetLegendAnnotationParameters(countRow, ref textListColumnNum, cellValue);
                                    }
                                }
                                //*** 级统计行的填写
                                SetLevelSubtotal(oLocationPoints, ref textListRowNum, ref dtLevels, ref oldLevel,
                                    ref myCategories, ref t, ref groupingFieldName);
                                // The last group's subtotal comes first, then the total block.
                                // Together they end exactly at the row budget computed before
                                // arraying.
                                SetTotal(oLocationPoints, ref textListRowNum, ref dtTotal, ref myCategories, ref t);
                            }
                        }
                    }
                    else
                        break;

                    // Resetting the code keeps an old value from repeating an action on the next
                    // pass.
                    formArrayForm.ExitCode = "";
                    continue;
                }

                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    Exception e = ex;
                    // The non-short-circuit & still calls GetStatus when _trans is null. The
                    // rollback is therefore guarded only in effect, since _trans is always set by
                    // this point.
                    if ((_trans != null) & (_trans.GetStatus() == TransactionStatus.Started))
                        _trans.RollBack();
                    ProgressUtilities.Hide();
                    MessageBoxUtilities.ShowMessage1(e.Message, MessageBoxIcon.Hand);
                    ProjectData.ClearProjectError();
                    return;
                }
            }

            // Reached after OK or Cancel. A committed or rolled-back transaction is no longer
            // Started, so this rolls back only a transaction still open.
            if ((_trans != null) & (_trans.GetStatus() == TransactionStatus.Started))
                _trans.RollBack();
            ProgressUtilities.Hide();
        }

        /// <summary>
        /// Deletes, for each legend part, the arrayed elements whose UID is not among that part's
        /// selected templates. Each part has its own try, so a failure in one part does not stop
        /// the others, and errors are swallowed.
        /// </summary>
        private void RemoveArrayedElements(agaBidLegendBlock oLegendBlock)
        {
            try
            {

                if (oLegendBlock != null)
                {
                    try
                    {
                        if (oLegendBlock.Family != null & oLegendBlock.Family.Arrayed != null & oLegendBlock.Family.Arrayed.Count > 0)
                        {
                            // The filter is lazy. It runs when the UIDs are listed for deletion.
                            IEnumerable<euid> p = oLegendBlock.Family.Arrayed.Where(uid => !oLegendBlock.Family.Selected.Any(x => Operators.CompareString(x.UID, uid.UID, false) == 0));
                            DocumentUtils.DeleteElements(_uiApp.ActiveUIDocument.Document, p.Select(uid => uid.UID).ToList());
                        }

                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }

                    try
                    {

                        if (oLegendBlock.Grouping != null & oLegendBlock.Grouping.Arrayed != null & oLegendBlock.Grouping.Arrayed.Count > 0)
                        {
                            IEnumerable<euid> p = oLegendBlock.Grouping.Arrayed.Where(uid => !oLegendBlock.Grouping.Selected.Any(x => Operators.CompareString(x.UID, uid.UID, false) == 0));
                            DocumentUtils.DeleteElements(_uiApp.ActiveUIDocument.Document, p.Select(uid => uid.UID).ToList());
                        }

                    }
                    catch (Exception ex2)
                    {
                        ProjectData.SetProjectError(ex2);
                        ProjectData.ClearProjectError();
                    }

                    try
                    {

                        if (oLegendBlock.Quantity != null & oLegendBlock.Quantity.Arrayed != null & oLegendBlock.Quantity.Arrayed.Count > 0)
                        {
                            IEnumerable<euid> p = oLegendBlock.Quantity.Arrayed.Where(uid => !oLegendBlock.Quantity.Selected.Any(x => Operators.CompareString(x.UID, uid.UID, false) == 0));
                            DocumentUtils.DeleteElements(_uiApp.ActiveUIDocument.Document, p.Select(uid => uid.UID).ToList());
                        }

                    }
                    catch (Exception ex3)
                    {
                        ProjectData.SetProjectError(ex3);
                        ProjectData.ClearProjectError();
                    }
                }
            }
            catch (Exception ex4)
            {
                ProjectData.SetProjectError(ex4);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// 检查所选构件中是否有绘制图例用的文本
        /// </summary>
        /// <returns></returns>
        private bool CheckLegendTextList()
        {
            // Returns true only when the current selection holds at least one legend text
            // annotation, as classified by GetLegendElements. Otherwise it shows a warning naming
            // LegendFamilyNameShort and returns false.
            Dictionary<int, Element> componentList = new Dictionary<int, Element>();
            Dictionary<int, Element> textList = new Dictionary<int, Element>();
            Dictionary<int, Element> detailItemList = new Dictionary<int, Element>();
            GetLegendElements(SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument), ref componentList,
                ref textList, ref detailItemList);
            try
            {

                // Only the text list decides. Components and detail items in the selection do not
                // count.
                if (textList.Count == 0)
                {
                    MessageBoxUtilities.ShowMessage1(MuiLocalization.GetString("messgeNoGA", LegendFamilyNameShort),
                                                    MessageBoxIcon.Warning);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }

            return false;
        }

        /// <summary>
        /// 移动方向的距离
        /// </summary>
        /// <param name="direction">移动方向</param>
        private double GetDirectiondistance(string direction)
        {
            // Returns the common length of all horizontal ("H") or vertical ("V") detail lines in
            // the selection. A line counts as horizontal or vertical when its endpoints differ by
            // less than 0.001 in Y or X. Two lengths differing by more than 0.001 give -1, and so
            // does finding no line.
            double result = -1.0;

            // Only DetailLine elements with straight Line geometry are looked at. Arcs and other
            // selected elements are ignored.
            List<Element> oSelectedElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);
            foreach (var item in oSelectedElements)
            {
                // Example for "H": two horizontal lines of lengths 3.0 and 3.0005 give 3.0.
                // Lengths 3.0 and 3.01 give -1.
                if (item is DetailLine)
                {
                    DetailLine currentItem = (DetailLine)item;
                    if (currentItem.GeometryCurve != null)
                        if (currentItem.GeometryCurve is Line)
                        {
                            Line l = (Line)currentItem.GeometryCurve;
                            XYZ p1 = BelveTra.Geometry.CurveUtils.GetEndPoint(l, 0);
                            XYZ p2 = BelveTra.Geometry.CurveUtils.GetEndPoint(l, 1);
                            switch (direction)
                            {
                                case "H":
                                    {
                                        if (Math.Abs(p1.Y - p2.Y) < 0.001)
                                        {
                                            if (result < 0.0)
                                                result = l.Length;
                                            else if (Math.Abs(result - l.Length) > 0.001)
                                                return -1.0;
                                        }
                                    }

                                    // The continue and the break in the "V" case both just move on
                                    // to the next selected element.
                                    continue;

                                case "V":
                                    {
                                        if (Math.Abs(p1.X - p2.X) < 0.001)
                                        {

                                            if (result < 0.0)
                                                result = l.Length;
                                            else if (Math.Abs(result - l.Length) > 0.001)
                                                return -1.0;

                                        }
                                    }

                                    break;
                            }
                        }
                }
            }

            return result;
        }

        /// <summary>
        /// 填写级统计行
        /// </summary>
        private void SetLevelSubtotal(agaElementsLocationPoints oLocationPoints, ref int textListRowNum, ref DataTable dtLevels,
            ref string oldLevel, ref agaChoosedCategories oChoosedCategories, ref DataTable dtData, ref string LevelFieldName)
        {
            // The subtotal row always sits between two pairs of cleared rows. ClearRow advances
            // the row counter by itself, so the counter ends on the last cleared row of the block.
            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
            // The label column gets "Subtotal" and the remaining grouping columns are blanked. The
            // count columns follow in data-column order.
            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
            textListRowNum += 1;
            DataView rowTextLists = oLocationPoints.GetRowElements(textListRowNum);
            int textListColumnNum = 0;
            // Column 0 takes the label, so the blanking loop below starts at 1.
            SetLegendAnnotationParameters(rowTextLists, ref textListColumnNum, "Subtotal");
            int lastGroupingField = oChoosedCategories.GroupingFields.Count - 1;
            for (int k = 1; k <= lastGroupingField; k++)
            {
                textListColumnNum += 1;
                SetLegendAnnotationParameters(rowTextLists, ref textListColumnNum, "");
            }

            DataView dvLevel;
            // An empty group value stands for a null first grouping field, so the matching is done
            // with "is NULL" and not with a string compare.
            if (Operators.CompareString(oldLevel, "", false) == 0)
                dvLevel = new DataView(dtLevels, "[" + LevelFieldName + "] is NULL", "", DataViewRowState.CurrentRows);
            else
                dvLevel = new DataView(dtLevels, "[" + LevelFieldName + "]='" + DataSetUtilities.SqlEncode(oldLevel) + "'", "",
                    DataViewRowState.CurrentRows);

            // Counts are written only when exactly one group row matches. If none match, the count
            // cells of the subtotal row keep their previous text.
            if (dvLevel.Count == 1)
            {
                // Counts come from the matching dtLevels row. A null cell is written as "0".
                int lastColumn = dtData.Columns.Count - 1;
                for (int k = oChoosedCategories.GroupingFields.Count; k <= lastColumn; k++)
                {
                    textListColumnNum += 1;
                    string columnName = dtData.Columns[k].ColumnName;
                    SetLegendAnnotationParameters(rowTextLists, ref textListColumnNum,
                        DataSetUtilities.GetStringValue(RuntimeHelpers.GetObjectValue(dvLevel[0][columnName]), "0"));
                }
            }

            // The two trailing blank rows keep each subtotal block at five rows, which the
            // vertical row budget assumes.
            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
        }

        /// <summary>
        /// 清空图例中的下一行
        /// </summary>
        private void ClearRow(agaElementsLocationPoints oLocationPoints, ref int textListRowNum,
            ref agaChoosedCategories oChoosedCategories, ref DataTable dtData)
        {
            // Moves to the next legend row first, then blanks every text element in it, whatever
            // the column count.
            textListRowNum += 1;
            DataView rowTextLists = oLocationPoints.GetRowElements(textListRowNum);
            int lastColumn = rowTextLists.Count - 1;
            for (int k = 0; k <= lastColumn; k++)
                SetLegendAnnotationParameters(rowTextLists, ref k, "");
        }

        /// <summary>
        /// 填写图例行中指定列的文本构件
        /// </summary>
        private void SetLegendAnnotationParameters(DataView dvRowTextLists, ref int textListColumnNum, string value)
        {
            // dvRowTextLists is one legend row, and each entry carries an element "Id". The column
            // index must be within that row, or the DataView indexer throws.
            Parameter param = null;
            DataRowView rowView = dvRowTextLists[textListColumnNum];
            // The lookup is late-bound by method name. A different overload or a renamed
            // GetElement only fails at run time.
            Element textElement = (Element)NewLateBinding.LateGet(null, typeof(CollectorUtils), "GetElement",
                new object[] { _uiApp.ActiveUIDocument, rowView["Id"] }, null, null, null);
            if (textElement != null)
            {
                int nParamCount = ParameterUtilsAc.ParametersSet(textElement).Size;
                // The same rule as the static overload applies: a single parameter is used
                // whatever its name, and otherwise a string "Text" parameter is required.
                if (nParamCount != 1)
                {
                    param = ParameterUtilsAc.GetParameter(textElement, "Text");
                    if (param == null || param.StorageType != StorageType.String)
                        return;
                }
                else
                {
                    foreach (Parameter p in ParameterUtilsAc.ParametersSet(textElement))
                        param = p;
                }

                if (param != null)
                    if (param.StorageType == StorageType.String)
                        param.Set(value);
            }
        }

        /// <summary>
        /// 将数据表的表头从指定列开始填写到文本构件中
        /// </summary>
        private void SetTextNoteFromDataTable(List<Element> oElementSet, ref DataTable dtData, int iStarFromColumn)
        {
            // Writes data column names into the TextNote copies in order, starting at
            // iStarFromColumn. Non-TextNote elements do not use up a column.
            int columnIndex = iStarFromColumn;
            foreach (Element oElement in oElementSet)
                try
                {
                    if (oElement is TextNote)
                    {
                        TextNote textNote = (TextNote)oElement;
                        textNote.Text = dtData.Columns[columnIndex].ColumnName;
                        // When there are more notes than columns, the index runs out of range. The
                        // error is caught and swallowed for each such note.
                        columnIndex++;
                    }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
        }

        /// <summary>
        /// 将分组字段的标题倒序填写到文本构件中
        /// </summary>
        private void SetTextNoteFromGroupingFields(List<Element> oElementSet, agaChoosedCategories oChoosedCategories)
        {
            // Notes left over after all fields are used make the index negative. Those errors are
            // swallowed for each note.
            int k = 0;
            int numOfGFs = oChoosedCategories.GroupingFields.Count;
            foreach (Element oElement in oElementSet)
                try
                {
                    if (oElement is TextNote)
                    {
                        TextNote textNote = (TextNote)oElement;
                        // The arrayed copies run right to left, so the last grouping field is
                        // placed first. Worked example: with fields Level, Department, Room, the
                        // first note gets the Room caption.
                        textNote.Text = oChoosedCategories.GroupingFields[numOfGFs - 1 - k].Caption;
                        k++;
                    }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
        }

        /// <summary>
        /// 将数据表的明细列对应的构件类型设置到图例构件中
        /// </summary>
        private void SetLegendComponentsFromDataTable(List<Element> oElementSet, ref DataTable dtData,
            ref DataTable dtElements, int iStarFromColumn)
        {
            // Points each arrayed legend component at the type for its data column, starting at
            // iStarFromColumn. The column index advances only for components that have a
            // LEGEND_COMPONENT parameter.
            int legendComponentCategoryId = (int)BuiltInCategory.OST_LegendComponents;
            int columnIndex = iStarFromColumn;
            // This counts every legend-component element met, including ones without the
            // parameter. The hide-or-delete choice below depends on it.
            int componentNum = 0;
            foreach (Element oElement in oElementSet)
                try
                {
                    if (oElement.Category != null)
                        if (oElement.Category.Id.IntegerValue == legendComponentCategoryId)
                        {
                            componentNum++;
                            Parameter p = oElement.get_Parameter(BuiltInParameter.LEGEND_COMPONENT);
                            if (p != null)
                            {
                                string typeName = dtData.Columns[columnIndex].ColumnName;
                                // Elements are matched to the column by their Name. The first
                                // matching row that leads to a decision ends the search with
                                // break.
                                DataView dvElements = new DataView(dtElements,
                                    "[Name] = '" + DataSetUtilities.SqlEncode(typeName) + "'", "",
                                    DataViewRowState.CurrentRows);
                                foreach (DataRowView rowView in dvElements)
                                {
                                    Element element = (Element)rowView.Row["Element"];
                                    Element typeElement = ElementInfoUtils.GetObjectTypeAsElement(element, null);
                                    // Legend component types are set directly only for elements of
                                    // the active document. Elements from linked documents are
                                    // matched by family name against the Symbols table.
                                    if (DocumentUtils.IsActiveUIDocument(_uiApp, element.Document))
                                    {
                                        if (typeElement != null)
                                        {
                                            p.Set(typeElement.Id);
                                            break;
                                        }
                                        // In the active document, a legend component whose element
                                        // has no type is deleted.
                                        DocumentUtils.DeleteElement(_uiApp.ActiveUIDocument.Document, oElement);
                                        break;
                                    }

                                    // For elements from other documents the type is found again by
                                    // family name in the Symbols table, which must already be in
                                    // _dsData.
                                    string familyName = ParameterUtilsAc.GetParameterValueString(typeElement, BuiltInParameter.ALL_MODEL_FAMILY_NAME);
                                    if (!string.IsNullOrEmpty(familyName))
                                    {
                                        Element symbol = GetSymbol(familyName);
                                        if (symbol == null)
                                        {
                                            if (p.Element != null)
                                            {
                                                // p.Element is the element that owns the parameter,
                                                // which is the legend component itself.
                                                Element legendElement = p.Element;
                                                // The first unmatched legend component is only
                                                // hidden, not deleted. The template cell stays
                                                // available for later runs.
                                                if (componentNum != 1)
                                                    DocumentUtils.DeleteElement(_uiApp.ActiveUIDocument.Document, legendElement);
                                                else
                                                    ViewUtils.HideElement(_uiApp.ActiveUIDocument.Document.ActiveView, legendElement);
                                            }
                                            break;
                                        }
                                        p.Set(symbol.Id);
                                        break;
                                    }
                                }
                                columnIndex++;
                            }
                        }
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
        }

        /// <summary>
        /// 按名称查找族类型
        /// </summary>
        private Element GetSymbol(string name)
        {
            // Returns the element from the first Symbols row whose Name equals name, or null when
            // there is no match or the lookup throws.
            try
            {
                DataView dvSymbols = new DataView(_dsData.Tables["Symbols"],
                    "[Name] = '" + DataSetUtilities.SqlEncode(name) + "'", "", DataViewRowState.CurrentRows);
                if (dvSymbols.Count > 0)
                    return (Element)dvSymbols[0]["ElementObject"];
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }

            return null;
        }

        /// <summary>
        /// 填写总计行
        /// </summary>
        private void SetTotal(agaElementsLocationPoints oLocationPoints, ref int textListRowNum, ref DataTable dtTotal,
            ref agaChoosedCategories oChoosedCategories, ref DataTable dtData)
        {
            // The total block has the same five-row shape as a subtotal block, so its height
            // matches the +5 term in the row budget of the vertical array.
            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
            // The total values come from the single dtTotal row, whose Sum(Child) columns add up
            // the level rows. A null value is written as "0".
            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
            textListRowNum += 1;
            DataView rowTextLists = oLocationPoints.GetRowElements(textListRowNum);
            int textListColumnNum = 0;
            // The total row is laid out like a subtotal row: the label in column 0, blanks for the
            // other grouping columns, then counts.
            SetLegendAnnotationParameters(rowTextLists, ref textListColumnNum, "Total");
            int lastGroupingField = oChoosedCategories.GroupingFields.Count - 1;
            for (int k = 1; k <= lastGroupingField; k++)
            {
                textListColumnNum += 1;
                SetLegendAnnotationParameters(rowTextLists, ref textListColumnNum, "");
            }

            int lastColumn = dtData.Columns.Count - 1;
            for (int k = oChoosedCategories.GroupingFields.Count; k <= lastColumn; k++)
            {
                textListColumnNum += 1;
                string columnName = dtData.Columns[k].ColumnName;
                SetLegendAnnotationParameters(rowTextLists, ref textListColumnNum,
                    DataSetUtilities.GetStringValue(RuntimeHelpers.GetObjectValue(dtTotal.Rows[0][columnName]), "0"));
            }

            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
            ClearRow(oLocationPoints, ref textListRowNum, ref oChoosedCategories, ref dtData);
        }

        /// <summary>
        /// 根据dtData的表头创建table4Array
        /// </summary>
        /// <param name="dtElementCounts">数据源表</param>
        /// <param name="oDataGridView">窗口中显示数据的表视图</param>
        /// <returns></returns>
        private DataTable CreateDataTable4Array(ref DataTable dtElementCounts, ref DataGridView oDataGridView)
        {
            // The clone takes only the structure. Columns hidden in the grid are removed, and rows
            // are copied from the grid, so sorting or filtering in the grid carries into the
            // legend.
            DataTable dataTable = dtElementCounts.Clone();
            // The name must be "ElementCountsFiltered", because the callers add this table to
            // _dsData and the "LevelsData" relation uses it as the child.
            dataTable.TableName = "ElementCountsFiltered";
            foreach (DataGridViewColumn oColumn in oDataGridView.Columns)
                if (!oColumn.Visible)
                    if (dataTable.Columns.Contains(oColumn.Name))
                        dataTable.Columns.Remove(oColumn.Name);
            dataTable.AcceptChanges();
            // Grid cells are copied by column name, so only columns that still exist in the table
            // are filled.
            foreach (DataGridViewRow oRow in oDataGridView.Rows)
            {
                DataRow newRow = dataTable.NewRow();
                foreach (DataGridViewColumn oCol in oDataGridView.Columns)
                    if (dataTable.Columns.Contains(oCol.Name))
                        newRow[oCol.Name] = RuntimeHelpers.GetObjectValue(oRow.Cells[oCol.Name].Value);
                dataTable.Rows.Add(newRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Builds a "Symbols" table of every FamilySymbol with its family name, sorted by that
        /// name. It returns null if the collection step throws, and skips single rows that fail.
        /// </summary>
        public DataTable GetFamilySymbolsData()
        {
            DataTable NullReference;
            try
            {
                HashSet<Element> familySymbols = CollectorUtils.GetElementsByType(_uiApp, typeof(FamilySymbol));
                var elements = familySymbols
                    .Select(element => new { element, elementName = ParameterUtilsAc.GetParameterValueString(element, BuiltInParameter.ALL_MODEL_FAMILY_NAME) })
                    .Select(c => new { c.element, c.elementName })
                    .OrderBy(c => c.elementName);

                DataTable dataTable = new DataTable("Symbols");
                dataTable.Columns.Add("ElementObject", typeof(Element));
                dataTable.Columns.Add("Name");
                foreach (var tuple in elements)
                    try
                    {
                        DataRow r = dataTable.NewRow();
                        r["ElementObject"] = tuple.element;
                        string elementName = tuple.elementName;
                        r["Name"] = elementName;
                        dataTable.Rows.Add(r);
                    }
                    catch (Exception ex)
                    {
                        ProjectData.SetProjectError(ex);
                        ProjectData.ClearProjectError();
                    }

                NullReference = dataTable;
            }
            catch (Exception ex3)
            {
                ProjectData.SetProjectError(ex3);
                NullReference = null;
                ProjectData.ClearProjectError();
            }

            return NullReference;
        }

        /// <summary>
        /// 录入到table中的数据（表格视图中）的计数放到位图块中数据表的值中去
        /// </summary>
        /// <param name="dtElementCounts">录入到table中的数据（表格视图中）的计数</param>
        /// <param name="oLegendBlock">位图块对象</param>
        /// <param name="oChoosedCategories">分析范围信息对象</param>
        /// <param name="oDataGridView">显示数据的界面</param>
        private void RefreshLegendBlock(agaBidLegendBlock oLegendBlock, DataTable dtElementCounts,
                                        agaChoosedCategories oChoosedCategories, DataGridView oDataGridView)
        {
            //* - 检查重定位数据是否存在；
            //* - 已上载的文档中的重定位数据是否有效
            if ((oLegendBlock.Grouping.Arrayed.Count > 0)
                && (oLegendBlock.Family.Arrayed.Count > 0)
                && (oLegendBlock.Quantity.Arrayed.Count > 0))
            {
                //*** 删除原来的数据
                oLegendBlock.DeleteArrayedElements(_uiApp, oLegendBlock.Quantity);
                // All three arrayed parts are deleted before the Family and Grouping parts are
                // arrayed again. The Quantity selection is cleared and is not rebuilt by this
                // method.
                oLegendBlock.DeleteArrayedElements(_uiApp, oLegendBlock.Family);
                oLegendBlock.DeleteArrayedElements(_uiApp, oLegendBlock.Grouping);
                oLegendBlock.Quantity.Selected.Clear();
                // Re-arraying depends on the stored template selections that AddBidLegendElements
                // selects again.
                AddBidLegendElements(dtElementCounts, oLegendBlock, oChoosedCategories, oDataGridView);
            }
        }

        /// <summary>
        /// 填写表格
        /// </summary>
        /// <param name="dtElements">录入到table中的数据（表格视图中）的计数</param>
        /// <param name="oLegendBlock">位图块对象</param>
        /// <param name="oChoosedCategories">分析范围信息对象</param>
        /// <param name="oDataGridView">显示数据的界面</param>
        public void AddBidLegendElements(DataTable dtElements, agaBidLegendBlock oLegendBlock,
            agaChoosedCategories oChoosedCategories, DataGridView oDataGridView)
        {
            // 在放置构件之前设置好标注信息
            DataTable dt = GetFamilySymbolsData();
            // The Symbols table and the filtered table are put into _dsData before the components
            // are set, because GetSymbol reads Symbols from the DataSet.
            DataTable table2 = CreateDataTable4Array(ref dtElements, ref oDataGridView);
            DataTable t = table2;
            if (_dsData.Tables.Contains("ElementCountsFiltered"))
            {
                if (_dsData.Relations.Contains("LevelsData"))
                    _dsData.Relations.Remove("LevelsData");
                if (_dsData.Tables["ElementCountsFiltered"].Constraints.Contains("LevelsData"))
                    _dsData.Tables["ElementCountsFiltered"].Constraints.Remove("LevelsData");
                _dsData.Tables.Remove("ElementCountsFiltered");
            }
            _dsData.Tables.Add(t);
            if (_dsData.Tables.Contains("Symbols"))
                _dsData.Tables.Remove("Symbols");
            _dsData.Tables.Add(dt);

            // Selecting the stored Family templates again makes them the source for
            // GetDirectiondistance and ArrayWithoutAssociate.
            oLegendBlock.Family.SelectSelected(_uiApp.ActiveUIDocument);
            double dDistance = GetDirectiondistance("H");
            int numOfGFs = oChoosedCategories.GroupingFields.Count;
            List<Element> arrayedFamily = ArrayWithoutAssociate("H", dDistance, table2.Columns.Count - numOfGFs);
            //*** 添加图例块族构件
            oLegendBlock.Family.AddArrayed(arrayedFamily);

            //*** 将数据表dtData的表头填写到图例块各文本构件中
            SetTextNoteFromDataTable(arrayedFamily, ref t, numOfGFs);

            //*** 将数据表dtData的明细行从对应的列的首行开始填写到图例块各构件构件中 
            var elementsTable = _dsData.Tables["Elements"];
            SetLegendComponentsFromDataTable(arrayedFamily, ref t, ref elementsTable, numOfGFs);

            // The Grouping templates are selected and then arrayed to the left, using the negated
            // horizontal line length.
            oLegendBlock.Grouping.SelectSelected(_uiApp.ActiveUIDocument);
            double groupingDirection = GetDirectiondistance("H") * -1.0;
            List<Element> arrayedGrouping = ArrayWithoutAssociate("H", groupingDirection, oChoosedCategories.GroupingFields.Count);
            oLegendBlock.Grouping.AddArrayed(arrayedGrouping);

            oChoosedCategories.SetCaptions4GroupingFieldsField(oDataGridView);
            SetTextNoteFromGroupingFields(arrayedGrouping, oChoosedCategories);
        }

        /// <summary>
        /// 检查位图中所需算量统计的构件是否创建了
        /// </summary>
        /// <returns></returns>
        public bool CheckLegendElements(string libraryLocation)
        {
            // Checks that families starting with both legend names are loaded. If not, it offers
            // to load them from libraryLocation as "<name>.rfa". legendFamilyCount counts the
            // missing families, 0 to 2, and picks the prompt text.
            string chkMessage = "";
            int legendFamilyCount = 0;
            // The dialog asks to load a family only when none whose name starts with the legend
            // name is found. The return value is always true, whatever the user answers.
            List<Family> legendFamilies = CollectorUtils.GetFamiliesByNameStart(_uiApp.ActiveUIDocument.Document, LegendFamilyNameShort);
            if (legendFamilies == null || legendFamilies.Count == 0)
            {
                legendFamilyCount += 1;
                chkMessage += MuiLocalization.GetString("messgeNoGAP", LegendFamilyNameShort) + "\r\n";
            }

            List<Family> componentFamilies = CollectorUtils.GetFamiliesByNameStart(_uiApp.ActiveUIDocument.Document, LegendDetailItemName);
            if (componentFamilies == null || componentFamilies.Count == 0)
            {
                legendFamilyCount++;
                chkMessage += MuiLocalization.GetString("messgeNoDIP", LegendDetailItemName) + "\r\n";
            }

            if (!string.IsNullOrEmpty(chkMessage))
            {
                if (legendFamilyCount == 2)
                    chkMessage += "\r\n\r\n" + MuiLocalization.GetString("message101");
                else
                    chkMessage += "\r\n\r\n" + MuiLocalization.GetString("messageDoYouWantToLoadIt");
                DialogResult chkResult = MessageBoxUtilities.ShowTextYesNoVB(chkMessage);
                if (chkResult == DialogResult.Yes)
                {
                    if (legendFamilies == null || legendFamilies.Count == 0)
                    {
                        // Example: in a metric document the file is "M_SM_Legend Parameter
                        // Text.rfa" joined to libraryLocation.
                        string familyName = Path.Combine(libraryLocation, LegendFamilyNameShort + ".rfa");
                        LoadFamilyResult loadResult = LoadFamilyResult.Loaded;
                        FamilyLoaderUtilities.LoadFamily(_uiApp, familyName, true,
                                                            ref loadResult,
                                                            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), false);
                    }
                    if (componentFamilies == null || componentFamilies.Count == 0)
                    {
                        string familyName = Path.Combine(libraryLocation, LegendDetailItemName + ".rfa");
                        LoadFamilyResult loadResult = LoadFamilyResult.Loaded;
                        FamilyLoaderUtilities.LoadFamily(_uiApp, familyName, true,
                                                            ref loadResult,
                                                            BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), false);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 按照给定方向和长度生成指定数量的构件克隆
        /// </summary>
        /// <param name="vectorDirection">方向</param>
        /// <param name="vectorLength">长度</param>
        /// <param name="count">构件的副本个数</param>
        /// <returns>起始构件的副本</returns>
        private List<Element> ArrayWithoutAssociate(string vectorDirection, double vectorLength, int count)
        {
            // Copies the current selection count times along a vector. "H" offsets by
            // +vectorLength in X and "V" by -vectorLength in Y. A negative length therefore
            // reverses the direction.
            List<Element> oElements = null;
            List<Element> oSelectedElements = SelectionUtils.GetSelectionElements(_uiApp.ActiveUIDocument);


            // With a count of 1 the selection itself is the only cell, so no copy is made.
            if (count == 1)
            {
                oElements = new List<Element>();
                foreach (var se in oSelectedElements)
                    oElements.Add(se);
                return oElements;
            }

            // A null selection or a direction other than "H" or "V" leaves the result null.
            if (oSelectedElements != null)
                switch (vectorDirection)
                {
                    case "H":
                        oElements = TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView,
                            oSelectedElements, count, new XYZ(vectorLength, 0.0, 0.0));
                        break;
                    case "V":
                        oElements = TransformationUtils.ArrayElementsWithoutAssociation(_uiApp.ActiveUIDocument.ActiveView,
                            oSelectedElements, count, new XYZ(0.0, vectorLength * -1.0, 0.0));
                        break;
                }

            return oElements;
        }
        #endregion
    }
}
