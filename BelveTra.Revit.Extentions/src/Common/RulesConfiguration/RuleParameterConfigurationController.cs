/*
 * Builds a DataGridView editor for rule parameter settings from an XML configuration and saves the
 * grid back into that format. Init links the controller and the control, then loads the
 * configuration from application data. If that load fails or has the wrong version, it copies the
 * file from the library location and loads once more, and after that falls back to
 * SetDefaultConfiguration. It then calls the overridable steps SetFieldDataSources, SetFields and
 * SetFieldsData in that order, since combo columns look up tables that the first step must create.
 * Serialize turns the grid rows into a new configuration whose Data table columns come from
 * SetDataFields, and GetFieldValue reads single values back out of the loaded Data by key.
 */
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.RulesConfiguration
{
    public class RuleParameterConfigurationController
    {
        /// <summary>
        /// Configuration currently in use; it is null until Init or InitRuleParameterConfiguration
        /// loads it.
        /// </summary>
        public RuleParameterConfiguration RulesConfiguration;
        public string RulesConfigurationFileName = "RuleParameterConfiguration.xml";
        /// <summary>
        /// Used as the name of both the DataSet and the DataTable that Serialize builds.
        /// </summary>
        protected string Data_FieldName = "Data";
        /// <summary>
        /// Suffix for the column of a field whose Serialize flag is set; SetDataFields, AddRow and
        /// GetFieldValue must all use it, e.g. field "Filter" is stored in column "Filter_S".
        /// </summary>
        protected string Serialize_Postfix = "_S";
        protected ConfigureRulesControl RulesControl;
        protected UIApplication _uiApp;
        protected Document _document;
        /// <summary>
        /// Expected configuration version: Init discards a loaded configuration whose Version
        /// differs, and Serialize stamps it into saved files.
        /// </summary>
        protected int Version;

        protected string _libraryLocation;

        //Инициализация
        public bool Init(UIApplication uiApp, ConfigureRulesControl ucConfigureRules, string libraryLocation)
        {
            // Any exception during setup ends in the catch below, and Init returns false.
            try
            {
                RulesControl = ucConfigureRules;
                // Back-reference so the control can reach this controller.
                RulesControl.Controller = this;

                SetRulesControlExternalCellValidating();

                // Clearing first keeps a repeated Init from adding the columns a second time.
                RulesControl.dgData.Rows.Clear();
                RulesControl.dgData.Columns.Clear();

                _uiApp = uiApp;
                _document = uiApp.ActiveUIDocument.Document;

                _libraryLocation = libraryLocation;

                bool isRecoverRetry = false;

                // At most two passes: the first loads, and if that fails it copies the library
                // file; the second pass loads again and always exits at the break below.
                do
                {

                    //Загружаем установки
                    RulesConfiguration = RuleParameterConfiguration.InitFromApplicationData(RulesConfigurationFileName);

                    //Если хоть что-то не получилось и это первый проход - пробуем восстановить
                    if (isRecoverRetry)
                    {
                        break;
                    }

                    if (RulesConfiguration != null && Version == RulesConfiguration.Version)
                    {
                        break;
                    }

                    isRecoverRetry = true;//Следующий проход должен быть попыткой восстановить старую установку
                    // The copy target is the "_"-prefixed name, the same name Serialize uses when
                    // no file is given; RenameWithSuffix sets how an existing file of that name is
                    // handled.
                    string targetFileName = ApplicationData.GetFileName("_" + RulesConfigurationFileName, ApplicationData.FileExistsAction.RenameWithSuffix);
                    string sourceFileName = Path.Combine(_libraryLocation, RulesConfigurationFileName);
                    // File.Copy without overwrite throws if the source is missing or the target
                    // exists, which sends Init to its catch.
                    File.Copy(sourceFileName, targetFileName);
                }
                while (true);



                // The second load may still carry the wrong version, so it is dropped here in
                // favour of the defaults.
                if (RulesConfiguration != null && Version != RulesConfiguration.Version)
                {
                    RulesConfiguration = null;
                }

                if (RulesConfiguration == null)
                {
                    // The base version returns null, so without an override Init fails whenever no
                    // valid file is found.
                    RulesConfiguration = SetDefaultConfiguration();
                }

                if (RulesConfiguration == null)
                {
                    return false;
                }

                // Must run before SetFields, because AddComboBoxColumn reads a table from
                // FieldDataSources for each combo field.
                SetFieldDataSources();

                if (RulesConfiguration.FieldDataSources == null)
                {
                    return false;
                }


                SetFields();

                // Runs once every column exists, so overrides can fill rows.
                SetFieldsData();

                //Установим default
                RulesControl.ruleParameterSetControlMain.Visible = false;
                return true;

            }
            catch (Exception)
            {
            }

            // Reached only after an exception.
            return false;
        }

        public virtual void SetFieldsData()
        {

        }

        public virtual void SetRulesControlExternalCellValidating()
        {
        }

        //Создание полей управления
        public virtual void SetFields()
        {
            // Each field gives one column, in field order; a FieldType not listed in the switch
            // gives no column.
            foreach (RuleParameterConfigurationField f in RulesConfiguration.Fields.Fields)
            {
                DataGridViewColumn column = null;

                switch (f.FieldType)
                {
                    case RuleParameterConfigurationFieldType.Text:
                        column = AddTextBoxColumn(f);
                        break;
                    case RuleParameterConfigurationFieldType.ComboBox:
                        column = AddComboBoxColumn(f, true);
                        break;
                    case RuleParameterConfigurationFieldType.ComboBoxCell:
                        column = AddComboBoxColumn(f, false);
                        break;
                    case RuleParameterConfigurationFieldType.Boolean:
                        column = AddBooleanColumn(f);
                        break;
                }

                // Hidden fields still get a column, so their values are kept and saved but not
                // shown.
                if (f.Hidden && column != null)
                {
                    column.Visible = false;
                }
            }
        }

        private DataGridViewColumn AddTextBoxColumn(RuleParameterConfigurationField f)
        {
            var dgData = RulesControl.dgData;

            var column = new DataGridViewTextBoxColumn();
            column.Name = f.Name;
            column.HeaderText = f.Caption;
            column.ValueType = typeof(string);
            dgData.Columns.Add(column);

            return column;
        }

        private DataGridViewColumn AddBooleanColumn(RuleParameterConfigurationField f)
        {
            var dgData = RulesControl.dgData;

            var column = new DataGridViewCheckBoxColumn();
            column.Name = f.Name;
            column.HeaderText = f.Caption;
            column.ValueType = typeof(bool);
            dgData.Columns.Add(column);

            return column;
        }

        /// <summary>
        /// initData is true for ComboBox, which binds the column to the whole table; for
        /// ComboBoxCell the column receives only its value type and no item list.
        /// </summary>
        private DataGridViewColumn AddComboBoxColumn(RuleParameterConfigurationField f, bool initData)
        {
            var dgData = RulesControl.dgData;

            var column = new DataGridViewComboBoxColumn();
            column.Name = f.Name;
            column.HeaderText = f.Caption;

            // A missing table gives null here, and the next line then throws.
            var dataTable = RulesConfiguration.FieldDataSources.Tables[f.Name];
            // Cell values must match ValueMember's type; with GetDataTableStructureInt tables this
            // is int.
            column.ValueType = dataTable.Columns["Id"].DataType;

            if (initData)
            {
                column.DataSource = dataTable.DefaultView;
                column.ValueMember = "Id";
                column.DisplayMember = "Name";
            }

            dgData.Columns.Add(column);

            return column;
        }


        //Получение/создание таблиц для загрузки
        public virtual void SetFieldDataSources()
        {
            // Overrides should add one table per combo field, named after the field.
            RulesConfiguration.FieldDataSources = new DataSet();
        }


        //Таблица для загрузки c id
        public DataTable GetDataTableStructureInt(string tableName)
        {
            DataTable dt = new DataTable(tableName);
            dt.Columns.Add("Id", typeof(int));
            // No type is given, so Name is a string column.
            dt.Columns.Add("Name");
            return dt;
        }


        //Установки по-умолчанию
        public virtual RuleParameterConfiguration SetDefaultConfiguration()
        {
            //Обязательно заполнить, если отсутствует файл с параметрами

            return null;
        }


        /// <summary>
        /// Hides the detail control whenever the grid selection changes; errors are swallowed.
        /// </summary>
        public virtual void SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                //Установим default
                RulesControl.ruleParameterSetControlMain.Visible = false;

            }
            catch (Exception)
            {
            }
        }

        public virtual void CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Сохранение данных в файл или AppData, если имя не задано
        /// </summary>
        public virtual void Serialize(DataGridView dgData, string fileName = null)
        {
            try
            {
                // A grid holding only the placeholder new row saves nothing, so an earlier file
                // stays as it was.
                if (dgData.Rows.Count == 1)
                {
                    if (dgData.Rows[0].IsNewRow)
                    {
                        return;
                    }
                }

                RuleParameterConfiguration rpc = new RuleParameterConfiguration();
                rpc.Version = Version;
                rpc.Fields = RulesConfiguration.Fields;
                rpc.Data = new DataSet(Data_FieldName);

                DataTable dt = new DataTable(Data_FieldName);
                rpc.Data.Tables.Add(dt);

                // Columns have to exist before AddRow writes values into them by name.
                SetDataFields(ref dt, dgData);

                bool addRowsSuccess = true;

                for (int i = 0; i <= dgData.Rows.Count - 1; i++)
                {
                    DataGridViewRow row = dgData.Rows[i];
                    // The new-row placeholder is always last, so stopping here skips only it.
                    if (row.IsNewRow)
                    {
                        break;
                    }

                    // The first row that fails stops the whole save, and nothing is written.
                    if (!AddRow(row, dt))
                    {
                        addRowsSuccess = false;
                        break;
                    }
                }

                if (addRowsSuccess)
                {
                    // With no name the file goes to application data under the "_"-prefixed name;
                    // otherwise it goes to the given path.
                    if (fileName == null)
                    {
                        ApplicationData.SerializeXml(rpc, "_" + RulesConfigurationFileName);
                    }
                    else
                    {
                        Serializer.SerializeXml(rpc, fileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies one grid row into a new DataRow, and returns false if any cell is empty or a
        /// write throws.
        /// </summary>
        public virtual bool AddRow(DataGridViewRow row, DataTable dt)
        {
            try
            {
                DataRow dr = dt.NewRow();

                foreach (DataGridViewCell cell in row.Cells)
                {
                    // Hidden columns count too, so an empty hidden cell also blocks the save.
                    if ((cell.Value == null) || (cell.Value is DBNull))
                    {
                        // Only the offending cell is left selected, so the user sees which value
                        // is missing.
                        foreach (DataGridViewCell c in cell.DataGridView.SelectedCells)
                        {
                            c.Selected = false;
                        }

                        cell.Selected = true;

                        return false;
                    }

                    var field = RulesConfiguration.Fields.GetField(cell.OwningColumn.Name);

                    if (field.Serialize)
                    {
                        // The cell value is stored as an XML string in the suffixed column.
                        string serializeValue = Serializer.SerializeXml(cell.Value);
                        dr[cell.OwningColumn.Name + Serialize_Postfix] = serializeValue;
                    }
                    else
                    {
                        dr[cell.OwningColumn.Name] = cell.Value;
                    }
                }

                dt.Rows.Add(dr);

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// One column per field: serialized fields get an untyped (string) column with the suffix,
        /// and the others take the matching grid column's ValueType.
        /// </summary>
        public virtual void SetDataFields(ref DataTable dt, DataGridView dgData)
        {
            try
            {
                //Создаем таблицу данных
                foreach (RuleParameterConfigurationField field in RulesConfiguration.Fields.Fields)
                {
                    // Each field has its own try, so one failure, such as a missing grid column,
                    // skips only that field; AddRow then fails when it writes to that column.
                    try
                    {
                        if (field.Serialize)
                        {
                            dt.Columns.Add(field.Name + Serialize_Postfix);
                        }
                        else
                        {
                            dt.Columns.Add(field.Name, dgData.Columns[field.Name].ValueType);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public virtual void RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
        }

        /// <summary>
        /// Reloads only the stored configuration; it does not check the version or rebuild the
        /// grid.
        /// </summary>
        public virtual void InitRuleParameterConfiguration()
        {
            RulesConfiguration = RuleParameterConfiguration.InitFromApplicationData(RulesConfigurationFileName);
        }

        /// <summary>
        /// Scans the first Data table row by row, compares the key column as text, and answers from
        /// the first match; no match or any exception returns null.
        /// </summary>
        public object GetFieldValue(string key, string fieldName)
        {
            try
            {
                var field = RulesConfiguration.Fields.GetField(fieldName);

                foreach (DataRow row in RulesConfiguration.Data.Tables[0].Rows)
                {
                    // ToString turns DBNull into an empty string, so a row with no key matches
                    // only an empty key.
                    string k = row[RulesConfiguration.Fields.KeyFieldName].ToString();

                    if (k == key)
                    {
                        if (field.Serialize)
                        {
                            string val = row[fieldName + Serialize_Postfix].ToString();
                            // Serialized fields pass through DeserializeValue, which returns null
                            // unless it is overridden.
                            return DeserializeValue(fieldName, val);
                        }
                        else
                        {
                            return row[fieldName];
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Overrides turn a stored XML string back into a value of the field's type.
        /// </summary>
        public virtual object DeserializeValue(string fieldName, string val)
        {
            return null;
        }
    }
}
