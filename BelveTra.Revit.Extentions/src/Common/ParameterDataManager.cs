/*
 * Keeps parameter tool tips, keyed by parameter name and category, in a DataSet stored as XML in a
 * string field of an extensible storage entity on the document's ProjectInformation. Init binds a
 * manager to the active document and calls SetData, which gets or creates the schema and reads the
 * stored text. Whenever that text cannot be read back as the expected ToolTipsData table, SetData
 * rebuilds a fresh set through InitNew. The tool tip methods change only the in-memory table, and
 * Serialize writes the whole set back to the model. Category is set by Init only when exactly one
 * category is passed, and it gates SetToolTips.
 */
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.SerializationUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common {
    public class ParameterDataManager {
        /// <summary>
        /// DataSet с информацией.
        /// </summary>
        private DataSet _dataSet;

        /// <summary>
        /// Информация о всплывающих подсказках параметров.
        /// </summary>
        private DataTable _toolTipsData;

        /// <summary>
        /// Схема.
        /// </summary>
        private Schema _schema;

        /// <summary>
        /// UI-документ.
        /// </summary>
        private UIApplication _uiApp;

        /// <summary>
        /// Документ.
        /// </summary>
        private Document _document;

        /// <summary>
        /// Категория.
        /// </summary>
        public BuiltInCategory Category = BuiltInCategory.INVALID;

        /// <summary>
        /// Вывод подсказок.
        /// </summary>
        /// <param name="uiApp">UIApplication.</param>
        public static void ShowToolTips(UIApplication uiApp) {
            // Builds a manager for the active document, which reads or creates the stored set,
            // then shows its tool tips in a modal dialog.
            ParameterDataManager parameterDataManager = ParameterDataManager.Init(uiApp);
            parameterDataManager.ShowToolTips();
        }

        /// <summary>
        /// Вывод подсказок.
        /// </summary>
        public void ShowToolTips() {
            // This method makes no Serialize call, so nothing here is written to the model by it.
            FormShowData formShowData = new FormShowData(this._toolTipsData.DefaultView, "Tool Tips",
                                                         DataGridViewSelectionMode.FullRowSelect,
                                                         new bool[] { true, true }, new int[] { 100, 300 }, null);
            formShowData.ShowDialog();
        }

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="uiApp">UIApplication.</param>
        /// <param name="categories">Словарь выбранных категорий.</param>
        /// <returns>ParameterDataManager.</returns>
        public static ParameterDataManager Init(UIApplication                       uiApp,
                                                System.Collections.Generic.Dictionary<int, Category>
                                                categories) {
            ParameterDataManager parameterDataManager = ParameterDataManager.Init(uiApp);

            // Category is set only for exactly one entry, whose int key is cast to
            // BuiltInCategory; for zero or several entries it stays INVALID and SetToolTips then
            // does nothing.
            if (categories.Count == 1) {
                parameterDataManager.Category = (BuiltInCategory)categories.FirstOrDefault().Key;
            }

            return parameterDataManager;
        }

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="uiApp">UIApplication.</param>
        /// <returns>ParameterDataManager.</returns>
        public static ParameterDataManager Init(UIApplication uiApp) {
            ParameterDataManager parameterDataManager = new ParameterDataManager();

            parameterDataManager._uiApp    = uiApp;
            // This line sits outside the try, so a missing active UI document throws out of Init.
            parameterDataManager._document = uiApp.ActiveUIDocument.Document;

            // When SetData fails, the manager falls back to an empty in-memory _dataSet and
            // _toolTipsData.
            try {
                parameterDataManager.SetData();
            } catch (Exception ex) {
                parameterDataManager.InitToolTipsDataSet();
            }

            return parameterDataManager;
        }

        /// <summary>
        /// Установка информации.
        /// </summary>
        private void SetData() {
            // Reading needs no transaction, but the recovery paths below call SetEntity, which
            // Revit allows only inside an open transaction; without one they throw to Init.
            Autodesk.Revit.DB.ProjectInfo projectInfo = this._document.ProjectInformation;
            // The field name equals the schema name, which is why every GetField call below passes
            // SchemaName; the field holds a string.
            this._schema = SchemaUtils.GetOrCreateSchema(
                                                         Common.MySchema.ParameterDataManagerSchemaData.SchemaName,
                                                         new Autodesk.Revit.DB.Element[1] { projectInfo },
                                                         Autodesk.Revit.DB.SpecTypeId.Number,
                                                         Common.MySchema.ParameterDataManagerSchemaData.SchemaName,
                                                         "ParameterDataManager schema", typeof(string));
            BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(this._document);

            string       retrievedData   = null;
            Entity retrievedEntity = projectInfo.GetEntity(this._schema);

            // If reading the field fails, as when the element has no entity of this schema yet, an
            // entity holding an empty string is written and read back so the steps below get a
            // string.
            try {
                // получим данные
                // make sure we get the same data back.
                retrievedData = retrievedEntity.Get<string>(
                                                            this._schema.GetField(Common.MySchema
                                                                                         .ParameterDataManagerSchemaData
                                                                                         .SchemaName));
            } catch (Exception ex) {
                Entity entity = new Entity(this._schema);
                Field field = this._schema.GetField(Common.MySchema.ParameterDataManagerSchemaData.SchemaName);
                entity.Set(field, "");
                projectInfo.SetEntity(entity);
                BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(this._document);

                retrievedEntity = projectInfo.GetEntity(this._schema);
                retrievedData = retrievedEntity.Get<string>(
                                                            this._schema.GetField(Common.MySchema
                                                                                         .ParameterDataManagerSchemaData
                                                                                         .SchemaName));
            }

            try {
                // Empty or non-DataSet text either makes deserialization throw or makes the
                // as-cast give null, whose use on the next line throws; both paths end in the
                // catch, which calls InitNew.
                this._dataSet =
                    BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(retrievedData, typeof(System.Data.DataSet), true) as DataSet;

                // The stored ToolTipsData table is compared with a fresh template; on a mismatch
                // InitNew replaces the whole set, discarding stored tool tips, and the line after
                // the if reads the new table.
                bool isTableCorrect = Utilities.DataSetUtilities
                                               .CheckDataTableStructure(this._dataSet.Tables["ToolTipsData"],
                                                                        this.InitToolTipsDataTable());
                if (!isTableCorrect) {
                    this.InitNew(projectInfo, retrievedEntity, retrievedData);
                }

                this._toolTipsData = this._dataSet.Tables["ToolTipsData"];
            } catch (Exception ex) {
                // Init
                this.InitNew(projectInfo, retrievedEntity, retrievedData);
            }
        }

        /// <summary>
        /// Создание информации.
        /// </summary>
        /// <param name="pi">Проект.</param>
        /// <param name="retrievedEntity">Сущность.</param>
        /// <param name="retrievedData">Информация.</param>
        private void InitNew(Autodesk.Revit.DB.ProjectInfo pi,
                             Entity                        retrievedEntity,
                             string                        retrievedData) {
            // Builds an empty set, writes its XML into a new entity on ProjectInformation, then
            // reads it back and deserializes it, so the in-memory set is the one the model now
            // holds; the passed entity and text are reassigned only locally.
            this.InitToolTipsDataSet();
            // Writing uses Revit.Extentions.Utilities.Serializer while reading back uses
            // BelveTra.Utilities.SerializationUtils.Serializer, so the two have to agree on the
            // XML they produce and accept.
            string strData = Revit.Extentions.Utilities.Serializer.SerializeXml(this._dataSet);

            Entity entity = new Entity(this._schema);
            Field field = this._schema.GetField(Common.MySchema.ParameterDataManagerSchemaData.SchemaName);
            entity.Set(field, strData);

            pi.SetEntity(entity);
            BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(this._document);

            retrievedEntity = pi.GetEntity(this._schema);
            retrievedData =
                retrievedEntity.Get<string>(
                                            this._schema.GetField(Common.MySchema.ParameterDataManagerSchemaData
                                                                          .SchemaName));

            this._dataSet =
                BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(retrievedData, typeof(System.Data.DataSet), true) as DataSet;
            this._toolTipsData = this._dataSet.Tables["ToolTipsData"];
        }

        private void InitToolTipsDataSet() {
            // Creates the set in memory only; nothing is written to the model here.
            this._dataSet = new DataSet("Data");

            this._toolTipsData = this.InitToolTipsDataTable();
            this._dataSet.Tables.Add(this._toolTipsData);
        }

        private DataTable InitToolTipsDataTable() {
            DataTable dataTable = new DataTable("ToolTipsData");
            dataTable.Columns.Add("Name");
            dataTable.Columns.Add("ToolTip");
            dataTable.Columns.Add("Category");

            // String comparisons in this table, such as those in filters, are case-sensitive, so
            // Width and width are separate names.
            dataTable.CaseSensitive = true;
            return dataTable;
        }

        /// <summary>
        /// Обновление всплывающей подсказки.
        /// </summary>
        /// <param name="column">Параметр для обновления.</param>
        /// <param name="category">Категория.</param>
        public void UpdateParameterToolTip(DataGridViewColumn column,
                                           BuiltInCategory    category) {
            try {
                // Passes the grid column's Name and ToolTipText and the category's enum name, such
                // as OST_Walls; any exception is swallowed.
                this.UpdateParameterToolTip(column.Name, column.ToolTipText, category.ToString());
            } catch (Exception ex) { }
        }

        /// <summary>
        /// Обновление всплывающей подсказки.
        /// </summary>
        /// <param name="name">Название параметра.</param>
        /// <param name="columnToolTipText">Описание параметра.</param>
        /// <param name="category">Категория.</param>
        public void UpdateParameterToolTip(string name, string columnToolTipText, string category) {
            try {
                // Rows are matched on both name and category. No match adds a row, and one match
                // updates its text. Several matches delete rows from the view without storing the
                // new text. Changes stay in memory until Serialize.
                DataView dataView = this.GetDataView(name, category);

                if (dataView == null || dataView.Count == 0) {
                    DataRow newRow = this._toolTipsData.NewRow();
                    newRow["Name"]     = name;
                    newRow["ToolTip"]  = columnToolTipText;
                    newRow["Category"] = category;
                    this._toolTipsData.Rows.Add(newRow);
                } else if (dataView.Count == 1) {
                    string toolTip = dataView[0]["ToolTip"].ToString();
                    if (toolTip != columnToolTipText) {
                        dataView[0]["ToolTip"] = columnToolTipText;
                    }

                    string categoryFromData = dataView[0]["Category"].ToString();
                    if (categoryFromData != category) {
                        dataView[0]["Category"] = category;
                    }
                } else if (dataView.Count > 1) {
                    int i = 0;
                    while (i < dataView.Count) {
                        try {
                            dataView[0].Delete();
                        } catch {
                        }

                        ++i;
                    }
                }
            } catch (System.Exception ex) { }
        }

        /// <summary>
        /// Сериализация данных в модель.
        /// </summary>
        public void Serialize() {
            // Writes the whole DataSet back to ProjectInformation and needs an open transaction;
            // failures are passed on to the caller.
            try {
                // The stored entity is replaced as a whole with the current XML, so rows deleted
                // in memory also disappear from the model.
                Autodesk.Revit.DB.ProjectInfo projectInfo = this._document.ProjectInformation;
                string strData = Revit.Extentions.Utilities.Serializer.SerializeXml(this._dataSet);

                Entity entity = new Entity(this._schema);
                Field field = this._schema.GetField(Common.MySchema.ParameterDataManagerSchemaData.SchemaName);
                entity.Set(field, strData);

                projectInfo.SetEntity(entity);
                BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(this._document);
            } catch (System.Exception ex) {
                throw;
            }
        }

        /// <summary>
        /// Обновление всплывающих подсказок из DataTable.
        /// </summary>
        /// <param name="dataGridView">DataGrid</param>
        public void SetToolTips(ref DataGridView dataGridView) {
            try {
                // Runs only when Category was set by Init. Each column is looked up by its Name,
                // and only a single match replaces its tool tip, so columns with no entry or with
                // duplicates keep theirs. Errors are swallowed.
                if (Category != BuiltInCategory.INVALID) {
                    foreach (DataGridViewColumn item in dataGridView.Columns) {
                        DataView dataView = this.GetDataView(item.Name, Category.ToString());
                        if (dataView != null && dataView.Count == 1) {
                            item.ToolTipText = dataView[0]["ToolTip"].ToString();
                        }
                    }
                }
            } catch (Exception ex) { }
        }

        /// <summary>
        /// Выборка подсказки из набора.
        /// </summary>
        /// <param name="parameterName">Название.</param>
        /// <param name="category">Категория.</param>
        /// <returns>Строка с подсказкой. Или null.</returns>
        public string GetToolTip(string parameterName, string category) {
            try {
                // Returns null when no row or more than one row matches, or when the lookup
                // throws.
                DataView dataView = this.GetDataView(parameterName, category);

                if (dataView != null && dataView.Count == 1) {
                    return dataView[0]["ToolTip"].ToString();
                }
            } catch (Exception ex) { }

            return null;
        }

        /// <summary>
        /// Возвращает DataView по названию и категории.
        /// </summary>
        private DataView GetDataView(string name, string category) {
            // Выборка данных
            System.Data.DataView dataView =
                Utilities.DataSetUtilities.GetDataView(this._toolTipsData, new string[] { "Name", "Category" },
                                                       new string[] { name, category });

            return dataView;
        }
    }
}
