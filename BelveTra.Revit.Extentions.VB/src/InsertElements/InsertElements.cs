using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.BID;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.Revit.Extentions.VB.PelreLiaSerialization;
using Field = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.Field;
using Group = BelveTra.Revit.Extentions.Common.Controls.DataSerializations.Group;

namespace BelveTra.Revit.Extentions.VB.InsertElements
{
    /// <summary>
    /// Insertion of components by rule: the grid of chosen components (family types, each with
    /// the rules configured for it) and the grid of related elements that the controller holds,
    /// run through the VB insertion rules in one transaction.
    /// </summary>
    public class InsertElements : InsertElementsControler
    {
        internal static string ElementObject_ColumnName = "ElementObject";

        protected internal UIApplication _uiApp;
        protected internal string _transactionGroupName;
        protected string _libraryLocation;
        /// <summary>The categories and grouping fields the analysis works with.</summary>
        protected internal agaChoosedCategories categoriesAndGroups;
        /// <summary>The analysis tables: elements, counts by group, family types.</summary>
        protected internal DataSet _dsData;
        /// <summary>The elements grouped by the grouping fields, one tree level a field.</summary>
        protected TreeNode groupingTreeRoot;
        /// <summary>The file the chosen grouping fields are kept in.</summary>
        internal static string GroupingFileName = "_AnalyseQuantitiesGrouping.xml";

        public InsertElements(UIApplication uiApp, string transactionGroupName, string libraryLocation)
        {
            _uiApp = uiApp;
            _transactionGroupName = transactionGroupName;
            _libraryLocation = libraryLocation;

            _dataGridViewSelectedComponents = new DataGridView { AllowUserToAddRows = false };
            _dataGridViewSelectedComponents.Columns.Add("ID", "ID");
            _dataGridViewSelectedComponents.Columns.Add("Name", "Name");
            _dataGridViewSelectedComponents.Columns.Add(new DataGridViewComboBoxColumn { Name = "Rule", DisplayMember = "Name", ValueMember = "Id" });
            _dataGridViewSelectedComponents.Columns.Add("HostType", "HostType");
            _dataGridViewRules = new DataGridView();
            _dataGridViewParameters = new DataGridView();
            btRemovePlus = new Button();

            dtElements = new DataTable();
            dtElements.Columns.Add(ElementObject_ColumnName, typeof(Element));
            dgElements = new DataGridView { DataSource = dtElements };
            SetControls1();
        }

        /// <summary>
        /// Adds a component row for the family type with the rules configured for it; its first
        /// rule is the chosen one until another is chosen.
        /// </summary>
        public void AddComponent(FamilySymbol familySymbol, IEnumerable<KeyValuePair<string, RulesConfigurationItem>> rules, string hostType = "")
        {
            var rulesTable = new DataTable();
            rulesTable.Columns.Add("Id", typeof(Guid));
            rulesTable.Columns.Add("Name");
            rulesTable.Columns.Add("RulesConfigurationItem", typeof(RulesConfigurationItem));
            foreach (var rule in rules)
                rulesTable.Rows.Add(Guid.NewGuid(), rule.Key, rule.Value);

            int index = _dataGridViewSelectedComponents.Rows.Add();
            var row = _dataGridViewSelectedComponents.Rows[index];
            row.Cells["ID"].Value = familySymbol.Id.IntegerValue;
            row.Cells["Name"].Value = familySymbol.FamilyName + ": " + familySymbol.Name;
            ((DataGridViewComboBoxCell)row.Cells["Rule"]).DataSource = rulesTable;
            row.Cells["HostType"].Value = hostType;
        }

        /// <summary>Sets the elements the components are placed for.</summary>
        public void SetRelatedElements(IEnumerable<Element> elements)
        {
            dtElements.Rows.Clear();
            foreach (var element in elements)
                dtElements.Rows.Add(element);
        }

        /// <summary>
        /// Places every chosen component by its rule for the related elements, in one transaction
        /// that is committed when anything was placed and rolled back otherwise.
        /// </summary>
        public InsertedElementData InsertComponents()
        {
            var document = _uiApp.ActiveUIDocument.Document;
            using (var transaction = new Transaction(document, _transactionGroupName))
            {
                transaction.Start();
                var insertedElementData = new ElementInserRules(this).InsetElements_new(_dataGridViewSelectedComponents, ref dgElements, _uiApp);
                if (insertedElementData.Items.Count > 0)
                    transaction.Commit();
                else
                    transaction.RollBack();
                return insertedElementData;
            }
        }

        /// <summary>
        /// Lets the user choose and order the fields (of ElementFilterInfo) the elements are
        /// grouped by; they become the grouping fields of categoriesAndGroups. False when
        /// cancelled. x and y place the dialog when given.
        /// </summary>
        public bool ConfigureGrouping(int x = 0, int y = 0, string caption = "", Form owner = null)
        {
            var filter = new Common.Controls.DataSerializations.ElementFilter { Fields = new List<Field>(), Groups = new List<Group>(), SerializationName = GroupingFileName };
            foreach (var property in typeof(ElementFilterInfo).GetProperties().Where(p => p.PropertyType == typeof(string)))
                filter.Fields.Add(new Field { Name = property.Name, mlCode = property.Name, GroupCollection = new List<string> { "Common" } });
            var filterSelected = new ElementFilterSelected { Fields = categoriesAndGroups?.GroupingFields?.Select(g => g.FieldName).ToList() ?? new List<string>(), Groups = new List<string>() };
            filter.SerializeSelected(filterSelected);
            var form = new FormConfgirueFilterModify2(filter, filterSelected, caption);
            if (x != 0 || y != 0)
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Location = new System.Drawing.Point(x, y);
            }
            if (form.ShowDialog(owner) != DialogResult.OK)
                return false;
            filterSelected = filter.DeserializeSelected();
            categoriesAndGroups = categoriesAndGroups ?? agaChoosedCategories.DefaultValue;
            categoriesAndGroups.GroupingFields = new List<agaChoosedCategoryGroupingField>();
            foreach (string field in filterSelected.Fields)
                categoriesAndGroups.AddGroupingField(field);
            return true;
        }

        /// <summary>
        /// Lets the user choose the categories to analyse (those given preselected); they replace
        /// the categories of categoriesAndGroups, each with a filter of its own when addFilters,
        /// and are returned, also under "Categories" in parameters. Null when cancelled.
        /// </summary>
        public object ChooseCategory(List<Category> preselectedCategories, ref Dictionary<string, object> parameters, bool multiSelect, bool addFilters, string windowCaption)
        {
            var form = new ModifyElementsCategories(_uiApp.ActiveUIDocument.Document) { MultiSelect = multiSelect, PreselectedCategories = preselectedCategories, WindowCaption = windowCaption };
            if (!form.PromptSelectCategory() || form.SelectedCategories == null || form.SelectedCategories.Count == 0)
                return null;
            categoriesAndGroups = categoriesAndGroups ?? agaChoosedCategories.DefaultValue;
            categoriesAndGroups.Categories.Clear();
            if (addFilters)
                categoriesAndGroups.dataFilters.Clear();
            foreach (Category category in form.SelectedCategories)
            {
                categoriesAndGroups.AddCategory(category.Id.IntegerValue, category.Name);
                if (addFilters)
                    categoriesAndGroups.dataFilters.Add(new ElementFilterInfo { Category = category.Name });
            }
            parameters = parameters ?? new Dictionary<string, object>();
            parameters["Categories"] = form.SelectedCategories;
            return form.SelectedCategories;
        }
    }
}
