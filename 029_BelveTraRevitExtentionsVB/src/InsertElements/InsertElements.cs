using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.Revit.Extentions.VB.PelreLiaSerialization;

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

        protected UIApplication _uiApp;
        protected string _transactionGroupName;
        protected string _libraryLocation;
        /// <summary>The categories and grouping fields the analysis works with.</summary>
        protected agaChoosedCategories categoriesAndGroups;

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
    }
}
