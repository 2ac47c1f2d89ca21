/*
 * Keeps a code-to-value table in Revit extensible storage on the project information element,
 * stored as the XML of a DataSet named Data that holds a table Main with Code and Value columns.
 * InitData or InitDataIfExists must run first: they set the schema and read the stored string,
 * then either deserialize it or start an empty table. InitData creates the schema when it is
 * missing, while InitDataIfExists only looks it up. Subclasses reach the table through GetDataView
 * and GetDataTableMain, and Serialize writes the whole DataSet back. DeleteElement collects unique
 * ids, and RefreshSerialization then drops the rows with those ids.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Utilities.SerializationUtils;
using System;
using System.Collections.Generic;
using System.Data;

namespace BelveTra.Revit.Extentions.Common.Persistence
{
    public class ProjectInfoPersistence
    {

        public static string Code_FieldName = "Code";
        public static string Value_FieldName = "Value";
        public static string Main_TableName = "Main";
        public static string DataSet_Name = "Data";

        protected Document _document;
        protected Element _schemaElement;
        protected Schema _schema;
        /// <summary>
        /// Null until an Init method succeeds; _dataTable also stays unassigned when the stored XML
        /// has no Main table.
        /// </summary>
        protected DataSet _dataSet;
        protected DataTable _dataTable;

        protected string _schemaName;
        protected System.Guid _schemaGuid;
        protected string _schemaFieldName;
        protected string _schemaDocumentation;


        public void InitData(Document document, string schemaName, System.Guid schemaGuid, 
            string schemaFieldName, string schemaDocumentation)
        {
            try
            {
                _schemaName = schemaName;
                _schemaGuid = schemaGuid;
                _schemaFieldName = schemaFieldName;
                _schemaDocumentation = schemaDocumentation;

                _document = document;
                _schemaElement = document.ProjectInformation;
                // After this call the schema exists, even when no data was ever stored.
                _schema = BelveTra.ElementUtils.ExtensibleStorageUtils.SchemaUtils.GetOrCreateSchema(schemaName, schemaGuid, schemaFieldName, schemaDocumentation);

                string info = BelveTra.ElementUtils.ExtensibleStorageUtils.SchemaUtils.GetEntityValueString(_schema, _schemaElement, schemaFieldName);

                // No stored string: start a fresh DataSet with an empty Code/Value table, so
                // Serialize can write it later.
                if (string.IsNullOrEmpty(info))
                {
                    _dataSet = new System.Data.DataSet(DataSet_Name);
                    _dataTable = new System.Data.DataTable(Main_TableName);
                    _dataTable.Columns.Add(Code_FieldName);
                    _dataTable.Columns.Add(Value_FieldName);
                    _dataSet.Tables.Add(_dataTable);
                }
                else
                {
                    // The stored XML replaces the DataSet; without a Main table in it, _dataTable
                    // is not assigned.
                    _dataSet = Serializer.DeserializeXml(info, typeof(System.Data.DataSet), true) as DataSet;

                    if (_dataSet.Tables.Contains(Main_TableName))
                    {
                        _dataTable = _dataSet.Tables[Main_TableName];
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }


        public void InitDataIfExists(Document document, string schemaName, System.Guid schemaGuid,
            string schemaFieldName, string schemaDocumentation)
        {
            try
            {
                _schemaName = schemaName;
                _schemaGuid = schemaGuid;
                _schemaFieldName = schemaFieldName;
                _schemaDocumentation = schemaDocumentation;

                _document = document;
                _schemaElement = document.ProjectInformation;
                // Unlike InitData, this looks the schema up by GUID without creating it; Revit's
                // Lookup returns null for a schema that is not registered.
                _schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(schemaGuid);

                string info = BelveTra.ElementUtils.ExtensibleStorageUtils.SchemaUtils.GetEntityValueString(_schema, _schemaElement, schemaFieldName);

                if (string.IsNullOrEmpty(info))
                {
                    _dataSet = new System.Data.DataSet(DataSet_Name);
                    _dataTable = new System.Data.DataTable(Main_TableName);
                    _dataTable.Columns.Add(Code_FieldName);
                    _dataTable.Columns.Add(Value_FieldName);
                    _dataSet.Tables.Add(_dataTable);
                }
                else
                {
                    _dataSet = Serializer.DeserializeXml(info, typeof(System.Data.DataSet), true) as DataSet;

                    if (_dataSet.Tables.Contains(Main_TableName))
                    {
                        _dataTable = _dataSet.Tables[Main_TableName];
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// Filters _dataTable to current rows whose Code equals CodeId, using the filter string
        /// from GetString4RowFilter; any exception returns null.
        /// </summary>
        protected System.Data.DataView GetDataView(string CodeId)
        {
            try
            {
                System.Data.DataView view = new System.Data.DataView(_dataTable, BelveTra.Revit.Extentions.Utilities.DataSetUtilities.GetString4RowFilter(Code_FieldName, CodeId),
                    "", System.Data.DataViewRowState.CurrentRows);
                return view;
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Writes the whole DataSet as XML into the schema field on the project information
        /// element, then regenerates; like any document change, this needs an open transaction. If
        /// the schema, DataSet or table is missing, nothing is written unless
        /// forceNullSerialization, which stores an empty string instead.
        /// </summary>
        public void Serialize(bool forceNullSerialization = false)
        {
            try
            {
                if (_schema != null && _dataSet != null && _dataTable != null)
                {
                    string serializedSmg = BelveTra.Revit.Extentions.Utilities.Serializer.SerializeXml(_dataSet);
                    BelveTra.ElementUtils.ExtensibleStorageUtils.SchemaUtils.SetSchemaEntity(_schema, _schemaElement, _schemaFieldName, serializedSmg);

                    DocumentRefreshUtils.RegenerateDocument(_document);
                }
                else
                {
                    if (forceNullSerialization)
                    {
                        BelveTra.ElementUtils.ExtensibleStorageUtils.SchemaUtils.SetSchemaEntity(_schema, _schemaElement, _schemaFieldName, "");
                        BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(_document);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }


        public DataTable GetDataTableMain()
        {
            try
            {
                return _dataTable;
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// The UniqueId is read while the element is still valid and is added only when the
        /// deletion does not throw, so deletedUids lists just the elements actually removed.
        /// </summary>
        public void DeleteElement(Element radiator, ref List<string> deletedUids)
        {
            try
            {
                string uid = radiator.UniqueId;
                BelveTra.ElementUtils.DocumentUtils.DeleteElement(radiator);
                deletedUids.Add(uid);
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// For each deleted id, removes the row whose Code equals it when exactly one row matches;
        /// zero or several matches leave the rows as they are. AcceptChanges then drops the deleted
        /// rows before Serialize writes the table.
        /// </summary>
        public void RefreshSerialization(List<string> deletedUids)
        {
            try
            {
                foreach (string uid in deletedUids)
                {
                    DataView view = this.GetDataView(uid);
                    if (view.Count == 1)
                    {
                        view[0].Delete();
                    }
                }

                this._dataTable.AcceptChanges();
                this.Serialize();
            }
            catch (System.Exception)
            {
            }
        }


    }
}
