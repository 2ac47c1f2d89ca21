/*
 * Keeps a key-value table in a DataSet stored as XML in a string field of an extensible storage
 * entity on ProjectInformation, so the values travel with the Revit model. Init binds to a
 * document and loads the set through SetData. When nothing readable is stored, SetData first
 * writes an empty entity and then a new set. GetValue and GetValueDateTime look a key up in the
 * table named after a PersistenceTypes member. SetValue changes that table and at once writes the
 * whole set back through Serialize.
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
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common {
    public class RvtPersistence {
        /// <summary>
        /// DataSet с информацией.
        /// </summary>
        private DataSet _dataSet;

        /// <summary>
        /// UI-документ.
        /// </summary>
        private UIApplication _uiApp;

        /// <summary>
        /// Документ.
        /// </summary>
        private Document _document;

        /// <summary>
        /// Схема.
        /// </summary>
        private Schema _schema;

        /// <summary>
        /// Типы данных для сохранения.
        /// </summary>
        public enum PersistenceTypes {
            /// <summary>
            /// Неопределенный тип.
            /// </summary>
            Undefined,
            /// <summary>
            /// Пары ключи - значения.
            /// </summary>
            KeyValue
        }

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="uiApp">UIApplication.</param>
        /// <returns>RvtPersistence.</returns>
        public static RvtPersistence Init(UIApplication uiApp) {
            // Failures in SetData are swallowed and the object is still returned; if no set was
            // loaded, GetValue then gives null and SetValue false, because the lookup throws and
            // is caught.
            RvtPersistence parameterDataManager = new RvtPersistence();

            parameterDataManager._uiApp    = uiApp;
            parameterDataManager._document = uiApp.ActiveUIDocument.Document;

            try {
                parameterDataManager.SetData();
            } catch (Exception ex) { }

            return parameterDataManager;
        }

        /// <summary>
        /// Binds an existing instance to a document without a UIApplication, leaving _uiApp unset;
        /// failures while loading are swallowed as in the static Init.
        /// </summary>
        public void Init(Document doc, bool useProjectUnit = false) {
            this._document = doc;
            try {
                SetData();
            } catch (Exception ex) { }
        }
        /// <summary>
        /// Установка информации.
        /// </summary>
        private void SetData() {
            // Same read-or-create sequence as in ParameterDataManager, under the RvtPersistence
            // schema name, which is also the field name.
            Autodesk.Revit.DB.ProjectInfo projectInfo = this._document.ProjectInformation;
            this._schema = SchemaUtils.GetOrCreateSchema(
                                                         Common.MySchema.RvtPersistenceSchemaData.SchemaName,
                                                         new Autodesk.Revit.DB.Element[1] { projectInfo },
                                                         Autodesk.Revit.DB.SpecTypeId.Number,
                                                         Common.MySchema.RvtPersistenceSchemaData.SchemaName,
                                                         "RvtPersistenceSchemaData schema", typeof(string));
            BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(this._document);

            string       retrievedData   = null;
            Entity retrievedEntity = projectInfo.GetEntity(this._schema);

            // A failed read writes an entity holding an empty string and reads it back; that write
            // needs an open transaction.
            try {
                // получим данные
                // make sure we get the same data back.
                retrievedData = retrievedEntity.Get<string>(
                                                            this._schema.GetField(Common.MySchema
                                                                                         .RvtPersistenceSchemaData
                                                                                         .SchemaName));
            } catch (Exception ex) {
                Entity entity = new Entity(this._schema);
                Field field = this._schema.GetField(Common.MySchema.RvtPersistenceSchemaData.SchemaName);
                entity.Set(field, "");
                projectInfo.SetEntity(entity);
                BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(this._document);

                retrievedEntity = projectInfo.GetEntity(this._schema);
                retrievedData = retrievedEntity.Get<string>(
                                                            this._schema.GetField(Common.MySchema
                                                                                         .RvtPersistenceSchemaData
                                                                                         .SchemaName));
            }

            // The stored set is used as it deserializes, without checking its tables; only an
            // exception leads to InitNewDataSet.
            try {
                this._dataSet =
                    BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(retrievedData, typeof(System.Data.DataSet), true) as DataSet;
            } catch (Exception ex) {
                // Init
                this.InitNewDataSet();
            }
        }

        private void InitNewDataSet() {
            // The new set is written to the model at once; if that write throws, the exception
            // leaves SetData and is swallowed by Init, while the empty set stays in memory.
            this._dataSet = new DataSet("Data");
            this._dataSet.Tables.Add(this.InitNewKeyValue());
            this.Serialize();
        }

        private DataTable InitNewKeyValue() {
            // Keys compare case-sensitively, so Date and date are separate entries; the Value
            // column is typed object so it can hold values of any type.
            DataTable dataTable = new DataTable("KeyValue");
            dataTable.Columns.Add("Key");
            dataTable.Columns.Add("Value", typeof(object));

            dataTable.CaseSensitive = true;
            return dataTable;
        }

        /// <summary>
        /// Сериализация данных в модель.
        /// </summary>
        private void Serialize() {
            try {
                Autodesk.Revit.DB.ProjectInfo projectInfo = this._document.ProjectInformation;
                string strData = Revit.Extentions.Utilities.Serializer.SerializeXml(this._dataSet);

                Entity entity = new Entity(this._schema);
                Field field = this._schema.GetField(Common.MySchema.RvtPersistenceSchemaData.SchemaName);
                entity.Set(field, strData);

                projectInfo.SetEntity(entity);
                BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(this._document);
            } catch (System.Exception ex) { throw; }
        }

        /// <summary>
        /// Выборка значения как DateTime.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="persistenceTypes">Тип данных.</param>
        /// <returns>Значение.</returns>
        public DateTime GetValueDateTime(string key, PersistenceTypes persistenceTypes) {
            // A missing key, a duplicate key, an empty cell (DBNull) or any non-DateTime value
            // gives DateTime.MinValue, since the unboxing cast throws for other types and the
            // exception is swallowed.
            try {
                object value = this.GetValue(key, persistenceTypes);
                if (value != null) {
                    return (DateTime)value;
                }
            } catch (System.Exception ex) { }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Выборка значения.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="persistenceTypes">Тип данных.</param>
        /// <returns>Значение.</returns>
        public object GetValue(string key, PersistenceTypes persistenceTypes) {
            // Only a single match returns a value; none, several or a lookup error return null,
            // and an empty cell comes back as DBNull.Value rather than null.
            try {
                DataView dataView = this.GetDataView(key, persistenceTypes);
                if (dataView.Count == 1) {
                    return dataView[0]["Value"];
                }
            } catch (System.Exception ex) { }

            return null;
        }

        /// <summary>
        /// Выборка DataView.
        /// </summary>
        /// <param name="key">Название параметра.</param>
        /// <param name="persistenceTypes">Категория.</param>
        /// <returns>Строка с описанием. Или null.</returns>
        private DataView GetDataView(string key, PersistenceTypes persistenceTypes) {
            // Выборка данных
            string tableName = persistenceTypes.ToString();

            // The table name is the enum member's name, so KeyValue selects the table made by
            // InitNewKeyValue, while Undefined names no table created here.
            System.Data.DataView dataView =
                Utilities.DataSetUtilities.GetDataView(this._dataSet.Tables[tableName], "Key", key);

            return dataView;
        }

        /// <summary>
        /// Запись значения.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="persistenceTypes">Тип данных.</param>
        /// <param name="value">Значение.</param>
        /// <returns>Результат записи. true/false</returns>
        public bool SetValue(string key, PersistenceTypes persistenceTypes, object value) {
            try {
                DataView dataView = this.GetDataView(key, persistenceTypes);
                // One match is overwritten and no match adds a row to the view's table; with
                // several matches nothing changes, yet the set is still written and true is
                // returned.
                if (dataView.Count == 1) {
                    dataView[0]["Value"] = value;
                } else if (dataView.Count == 0) {
                    DataRow newRow = dataView.Table.NewRow();
                    newRow["Key"]   = key;
                    newRow["Value"] = value;
                    dataView.Table.Rows.Add(newRow);
                }

                // Every SetValue rewrites the whole set in the model and needs an open
                // transaction. A failed write to the model returns false, though the in-memory
                // table keeps the value.
                this.Serialize();
                return true;
            } catch (System.Exception ex) { }

            return false;
        }
    }
}
