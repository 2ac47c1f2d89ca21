/*
 * Stores HostInfo records as XML strings in standalone DataStorage elements of the document, not
 * on the hosts themselves. Save first deletes every storage element whose record has the same
 * HostGuid, so each host keeps at most one record. GetAll reads back every valid record. The
 * schema's GUID, name, field and documentation come from properties that a factory such as
 * CreateRoofSplitHostDataSchema sets.
 */
using Autodesk.Revit.DB;
using BelveTra.SplitExtentions.Models;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Utilities;
using SerializationUtils = BelveTra.Utilities.SerializationUtils;

namespace BelveTra.SplitExtentions.Persistance.Schemas
{
    public class HostInfoPersistanceSchema
    {
        #region "Fields"
        public Guid SchemaGuid { get; set; }
        public string SchemaName { get; set; }
        public string Documentation { get; set; }
        public string FieldName { get; set; }
        #endregion

        #region "Methods"
        public Schema GetOrCreateSchema()
        {
            // Every read and write needs SchemaGuid, SchemaName and FieldName set first; the
            // object from the factory has them.
            return SchemaUtils.GetOrCreateSchema(this.SchemaName, this.SchemaGuid, this.FieldName, this.Documentation);
        }
        /// <summary>
        /// Needs an open transaction, because it deletes and creates elements. The record is
        /// written as one string value under FieldName, not as a map.
        /// </summary>
        public void Save(Document doc, HostInfo info)
        {
            this.DeleteAllFrom(doc, info.HostGuid);

            DataStorage dsM = DataStorage.Create(doc);
            Entity entity = new Entity(this.GetOrCreateSchema());
            entity.Set(this.FieldName, SerializationUtils.Serializer.SerializeXml(info));
            dsM.SetEntity(entity);
        }
        /// <summary>
        /// Calls GetOrCreateSchema, so even a delete registers the schema when it is missing.
        /// </summary>
        public void DeleteAllFrom(Document doc, string hostGuid)
        {
            try
            {
                var schema = this.GetOrCreateSchema();
                FilteredElementCollector dataStorageCollector = new FilteredElementCollector(doc);
                var dataStorages = dataStorageCollector.OfClass(typeof(DataStorage));

                var itemIds = new List<string>();
                // Each storage element is checked on its own; one that fails to read or
                // deserialize is skipped and does not stop the scan.
                foreach (DataStorage dsM in dataStorages)
                {
                    try
                    {
                        Entity entity = dsM.GetEntity(schema);
                        if (entity is null || (entity != null && !entity.IsValid()))
                        {
                            continue;
                        }

                        var hI = SerializationUtils.Serializer.DeserializeXml(entity.Get<string>(this.FieldName).ToString(), typeof(HostInfo), true) as HostInfo;
                        if (hI != null && hI.HostGuid == hostGuid)
                        {
                            // Unique ids are gathered first and deleted after the loop, so the
                            // collection being read is not changed while it is enumerated.
                            itemIds.Add(dsM.UniqueId);
                        }
                        
                    }
                    catch { }
                }

                if (!itemIds.IsNullOrEmptyIList())
                {
                    DocumentUtils.DeleteElements(doc, itemIds);
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns an empty list, never null, when nothing is stored or when reading fails; records
        /// that fail to deserialize are left out.
        /// </summary>
        public List<HostInfo> GetAll(Document doc)
        {
            List<HostInfo> returnData = new List<HostInfo>();
            try
            {
                var schema = this.GetOrCreateSchema();

                List<Entity> entities = DataStorageUtils.GetSchemaEntities(doc, schema);
                if (!entities.IsNullOrEmptyIList())
                {
                    foreach (Entity entity in entities)
                    {
                        if (entity is null || !entity.IsValid())
                        {
                            continue;
                        }

                        var hI = SerializationUtils.Serializer.DeserializeXml(entity.Get<string>(this.FieldName).ToString(), typeof(HostInfo), true) as HostInfo;
                        if (hI != null)
                        {
                            returnData.Add(hI);
                        }
                    }
                }
            }
            catch { }

            return returnData;
        }
        #endregion

        #region "Factories"
        public static HostInfoPersistanceSchema CreateRoofSplitHostDataSchema()
        {
            HostInfoPersistanceSchema returnObj = new HostInfoPersistanceSchema()
            {
                SchemaGuid = new Guid("C9BA1345-8A4B-4CD5-A934-FE3B6686E059"),
                SchemaName = "Tools4Revit_RoofLayoutInfo",
                Documentation = "Schema for Roof Layout Information.",
                FieldName = "RoofLayoutInfo"
            };
            return returnObj;
        }
        #endregion
    }
}
