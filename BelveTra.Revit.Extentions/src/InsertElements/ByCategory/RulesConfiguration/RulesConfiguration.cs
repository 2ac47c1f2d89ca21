using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>
    /// The insertion rules: one row a rule, with its name, the category it relates to, the host type
    /// its family is placed on, the rule and one column a rule parameter (RuleParameterName). The
    /// rules are edited in the rules grid (029's ConfigureRulesControl) and kept in
    /// "_RulesConfiguration.xml" in the application data, whose default is RulesConfiguration.xml
    /// in the library.
    /// </summary>
    public class RulesConfiguration
    {
        public static string FileName = "RulesConfiguration.xml";
        public static string Name_ColumnName = "Name";
        public static string Category_ColumnName = "Category";
        public static string HostType_ColumnName = "HostType";
        public static string Rule_ColumnName = "Rule";
        public static string RowIndex_ColumnName = "__RowIndex";

        /// <summary>The rules, one row a rule.</summary>
        public DataTable Rules;

        /// <summary>The grid columns, in order: name, category, host type, rule, then the rule parameters.</summary>
        public static List<string> ColumnNames
        {
            get
            {
                var names = new List<string> { Name_ColumnName, Category_ColumnName, HostType_ColumnName, Rule_ColumnName };
                names.AddRange(Enum.GetNames(typeof(RuleParameterName)));
                return names;
            }
        }

        /// <summary>
        /// Loads the rules from fileName, or from the location when it is a file; else from the
        /// application data, where the library's default is copied first when missing. Null when
        /// nothing readable is found.
        /// </summary>
        public static RulesConfiguration init(UIApplication uiApp, string libraryLocation, string fileName = null)
        {
            string path = fileName;
            if (path == null && File.Exists(libraryLocation))
                path = libraryLocation;
            if (path == null)
            {
                path = ApplicationData.GetFileName("_" + FileName, false);
                string defaultFile = libraryLocation == null ? null : Path.Combine(libraryLocation, FileName);
                if (!File.Exists(path) && defaultFile != null && File.Exists(defaultFile))
                    File.Copy(defaultFile, path);
            }
            return Load(path);
        }

        /// <summary>The rules saved in the application data; null when there are none.</summary>
        public static RulesConfiguration Deserialize()
        {
            return Load(ApplicationData.GetFileName("_" + FileName, false));
        }

        private static RulesConfiguration Load(string path)
        {
            try
            {
                var table = NewTable();
                table.ReadXml(path);
                return new RulesConfiguration { Rules = table };
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static DataTable NewTable()
        {
            var table = new DataTable("Rules");
            table.Columns.Add(Name_ColumnName);
            table.Columns.Add(Category_ColumnName, typeof(int));
            table.Columns.Add(HostType_ColumnName, typeof(int));
            table.Columns.Add(Rule_ColumnName, typeof(int));
            foreach (string name in Enum.GetNames(typeof(RuleParameterName)))
                table.Columns.Add(name);
            return table;
        }

        /// <summary>
        /// The rules for the family types hosted as given that relate to the category, each with
        /// its parameters; the rule's name is the set's name.
        /// </summary>
        public List<RulesConfigurationItem> GetRules(Category relatedCategory, FamilyHostingBehavior familyHostingBehavior)
        {
            var rules = new List<RulesConfigurationItem>();
            foreach (DataRow row in Rules.Rows)
            {
                if (relatedCategory == null || (int)row[Category_ColumnName] != relatedCategory.Id.IntegerValue)
                    continue;
                var hostType = (HostType)(int)row[HostType_ColumnName];
                // The child hosts below LocationPoint name the related element's host, which the
                // in-wall rule places by, not a hosting of the family.
                if (hostType >= HostType.LocationPoint && hostType.ToString() != familyHostingBehavior.ToString() && !(familyHostingBehavior == FamilyHostingBehavior.None && hostType == HostType.LocationPoint))
                    continue;
                var parameters = new RuleParameterSet { Name = row[Name_ColumnName].ToString(), RuleParameters = new List<RuleParameter>() };
                foreach (string name in Enum.GetNames(typeof(RuleParameterName)))
                    if (!(row[name] is DBNull))
                        parameters.AddRuleParameter(name, name, row[name].ToString());
                rules.Add(new RulesConfigurationItem { Rule = (ElementInserRulesType)(int)row[Rule_ColumnName], InsertFamilyType = hostType, RuleParameters = parameters });
            }
            return rules;
        }

        /// <summary>
        /// Id (the built-in category as int) and Name of the categories a rule can relate to: the
        /// elements the insertion rules place by (walls, windows, doors, rooms, ceilings, columns),
        /// and the sprinklers and air terminals the interference rules check with the pipe elements
        /// they connect to.
        /// </summary>
        public static DataTable GetRelatedCategories()
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name");
            foreach (var category in new[] { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Windows, BuiltInCategory.OST_Doors,
                BuiltInCategory.OST_Rooms, BuiltInCategory.OST_Ceilings, BuiltInCategory.OST_StructuralColumns,
                BuiltInCategory.OST_Sprinklers, BuiltInCategory.OST_DuctTerminal,
                BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_PipeAccessory })
                table.Rows.Add((int)category, LabelUtils.GetLabelFor(category));
            return table;
        }

        private static DataGridViewComboBoxColumn ComboBoxColumn(string name, DataTable items)
        {
            return new DataGridViewComboBoxColumn { Name = name, HeaderText = name, DataSource = items, ValueMember = "Id", DisplayMember = "Name", ValueType = typeof(int) };
        }

        private static DataTable EnumItems(Type enumType)
        {
            var table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name");
            foreach (object value in Enum.GetValues(enumType))
                table.Rows.Add((int)value, value.ToString());
            return table;
        }

        /// <summary>Builds the grid's columns and fills a row for each rule.</summary>
        public void SetDataSource(ref DataGridView dataGridView)
        {
            dataGridView.Rows.Clear();
            dataGridView.Columns.Clear();
            dataGridView.Columns.Add(Name_ColumnName, Name_ColumnName);
            dataGridView.Columns.Add(ComboBoxColumn(Category_ColumnName, GetRelatedCategories()));
            dataGridView.Columns.Add(ComboBoxColumn(HostType_ColumnName, EnumItems(typeof(HostType))));
            dataGridView.Columns.Add(ComboBoxColumn(Rule_ColumnName, EnumItems(typeof(ElementInserRulesType))));
            foreach (string name in Enum.GetNames(typeof(RuleParameterName)))
            {
                if (name == RuleParameterName.DistributionBy.ToString())
                    dataGridView.Columns.Add(ComboBoxColumn(name, EnumItems(typeof(DistributionBy))));
                else if (name == RuleParameterName.DistributionOn.ToString())
                    dataGridView.Columns.Add(ComboBoxColumn(name, EnumItems(typeof(DistributionOn))));
                else
                    dataGridView.Columns.Add(name, name);
            }
            foreach (DataRow rule in Rules.Rows)
            {
                var row = dataGridView.Rows[dataGridView.Rows.Add()];
                foreach (DataColumn column in Rules.Columns)
                    row.Cells[column.ColumnName].Value = ToCellValue(column.ColumnName, rule[column]);
                SetDistributionBy(ref row);
            }
        }

        /// <summary>The combo-box columns keep ints; the others text.</summary>
        private static object ToCellValue(string columnName, object value)
        {
            if (value is DBNull) return null;
            bool isCombo = columnName == Category_ColumnName || columnName == HostType_ColumnName || columnName == Rule_ColumnName ||
                columnName == RuleParameterName.DistributionBy.ToString() || columnName == RuleParameterName.DistributionOn.ToString();
            return isCombo ? (object)Convert.ToInt32(value) : value.ToString();
        }

        /// <summary>The line to distribute on is chosen only when the elements are distributed by a curve.</summary>
        public void SetDistributionBy(ref DataGridViewRow row)
        {
            var distributionOn = row.Cells[RuleParameterName.DistributionOn.ToString()];
            bool byCurve = row.Cells[RuleParameterName.DistributionBy.ToString()].Value is int by && by == (int)DistributionBy.Curve;
            distributionOn.ReadOnly = !byCurve;
            if (!byCurve)
                distributionOn.Value = null;
        }

        /// <summary>A new rule places its family at its location point, distributed along the axis line.</summary>
        public void SetDefaultValues(ref DataGridViewRow row)
        {
            row.Cells[HostType_ColumnName].Value = (int)HostType.LocationPoint;
            row.Cells[RuleParameterName.DistributionBy.ToString()].Value = (int)DistributionBy.Curve;
            row.Cells[RuleParameterName.DistributionOn.ToString()].Value = (int)DistributionOn.AxisLine;
        }

        /// <summary>A rule needs its name, category, host type and rule.</summary>
        public bool CheckRow(DataGridViewRow row)
        {
            foreach (string name in new[] { Name_ColumnName, Category_ColumnName, HostType_ColumnName, Rule_ColumnName })
            {
                object value = row.Cells[name].Value;
                if (value == null || value is DBNull || value.ToString() == "")
                {
                    row.DataGridView.CurrentCell = row.Cells[name];
                    return false;
                }
            }
            return true;
        }

        /// <summary>Adds a copy of the row at the end of the grid.</summary>
        public void CopyRow(DataGridViewRow row)
        {
            DataGridView dataGridView = row.DataGridView;
            var copy = dataGridView.Rows[dataGridView.Rows.Add()];
            foreach (DataGridViewCell cell in row.Cells)
                copy.Cells[cell.ColumnIndex].Value = cell.Value;
            SetDistributionBy(ref copy);
        }

        /// <summary>
        /// The grid's rules as shown (the combo boxes by their names), with the index of each grid
        /// row in __RowIndex, for filtering the grid by the tree.
        /// </summary>
        public DataTable ToDataTable(DataGridView dataGridView)
        {
            var table = new DataTable();
            foreach (DataGridViewColumn column in dataGridView.Columns)
                table.Columns.Add(column.Name);
            table.Columns.Add(RowIndex_ColumnName, typeof(int));
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (row.IsNewRow) continue;
                DataRow dataRow = table.NewRow();
                foreach (DataGridViewCell cell in row.Cells)
                    dataRow[cell.OwningColumn.Name] = cell.FormattedValue?.ToString() ?? "";
                dataRow[RowIndex_ColumnName] = row.Index;
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>Saves the grid's rules to the file, or to the application data when no file is given.</summary>
        public void Serialize(DataGridView dataGridView, string fileName)
        {
            var table = NewTable();
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (row.IsNewRow) continue;
                DataRow rule = table.NewRow();
                foreach (DataColumn column in table.Columns)
                    rule[column] = row.Cells[column.ColumnName].Value ?? (object)DBNull.Value;
                table.Rows.Add(rule);
            }
            table.WriteXml(fileName ?? ApplicationData.GetFileName("_" + FileName, false), XmlWriteMode.WriteSchema);
            Rules = table;
        }
    }
}
