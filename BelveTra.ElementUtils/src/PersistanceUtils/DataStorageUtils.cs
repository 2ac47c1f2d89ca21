/*
 * Finds and removes DataStorage elements in a Revit document by whether they carry a valid entity
 * of a given schema. Each public method repeats the same scan: collect all DataStorage elements
 * and ask each one for its entity of the schema. Missing or invalid entities are skipped, and the
 * method then returns the first match, gathers all matches or deletes. DataStorageAndEntity pairs
 * a storage element with its entity, so callers can read the data and act on the element. Null doc
 * or schema yields null from the guarded methods; the unguarded ones pass those values straight to
 * the Revit API.
 */
namespace BelveTra.ElementUtils.PersistanceUtils
{
    using System.Collections.Generic;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;
    using System;
    using BelveTra.Utilities;

    public class DataStorageUtils
    {
        /// <summary>
        /// Returns the entity of the first matching DataStorage in collector order; when several
        /// match, the others are not reported.
        /// </summary>
        public static Entity GetSchemaEntity(Document doc, Schema schema)
        {
            if(doc != null && schema != null)
            {
                FilteredElementCollector filteredCollectorForExistingElements = new FilteredElementCollector(doc);
                FilteredElementCollector existingElements = filteredCollectorForExistingElements.OfClass(typeof(DataStorage));

                foreach (DataStorage ds in existingElements)
                {
                    Entity e = ds.GetEntity(schema);
                    // GetEntity returns an invalid entity for an element that has none of this
                    // schema, so an invalid entity counts as no match.
                    if (e == null || (e != null && !e.IsValid()))
                    {
                        continue;
                    }
                    return e;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when doc and schema are given but nothing matches, and null only
        /// when either argument is null, so callers must handle both.
        /// </summary>
        public static List<Entity> GetSchemaEntities(Document doc, Schema schema)
        {
            if (doc != null && schema != null)
            {
                List<Entity> entities = new List<Entity>();

                FilteredElementCollector filteredCollectorForExistingElements = new FilteredElementCollector(doc);
                FilteredElementCollector existingElements = filteredCollectorForExistingElements.OfClass(typeof(DataStorage));

                foreach (DataStorage ds in existingElements)
                {
                    Entity e = ds.GetEntity(schema);
                    if (e == null || (e != null && !e.IsValid()))
                    {
                        continue;
                    }
                    entities.Add(e);
                }
                return entities;
            }

            return null;
        }

        /// <summary>
        /// Like GetSchemaEntity, but returns the storage element itself; doc and schema are not
        /// null-checked here.
        /// </summary>
        public static DataStorage GetDataStorage(Document doc, Schema schema)
        {
            FilteredElementCollector filteredCollectorForExistingElements = new FilteredElementCollector(doc);
            FilteredElementCollector existingElements = filteredCollectorForExistingElements.OfClass(typeof(DataStorage));

            foreach (DataStorage ds in existingElements)
            {
                Entity e = ds.GetEntity(schema);
                if (e == null || (e != null && !e.IsValid()))
                {
                    continue;
                }
                return ds;
            }

            return null;
        }

        /// <summary>
        /// Removes the schema's entity from every DataStorage that carries one and keeps the
        /// elements themselves; the return value is always null.
        /// </summary>
        public static Entity DeleteSchemaEntity(Document doc, Schema schema)
        {
            FilteredElementCollector filteredCollectorForExistingElements = new FilteredElementCollector(doc);
            FilteredElementCollector existingElements = filteredCollectorForExistingElements.OfClass(typeof(DataStorage));

            foreach (DataStorage ds in existingElements)
            {
                Entity e = ds.GetEntity(schema);
                if (e == null || (e != null && !e.IsValid()))
                    continue;

                ds.DeleteEntity(schema);
            }

            return null;
        }


        /// <summary>
        /// Deletes the matching DataStorage elements entirely. UniqueIds are gathered during the
        /// scan and deleted afterwards, so the collector is not iterated while elements are
        /// removed.
        /// </summary>
        public static void DeleteDataStorageElementsForSchema(Document doc, Schema schema)
        {
            try
            {
                FilteredElementCollector filteredCollectorForExistingElements = new FilteredElementCollector(doc);
                FilteredElementCollector existingElements = filteredCollectorForExistingElements.OfClass(typeof(DataStorage));
                List<string> elementsToDelete = new List<string>();
                foreach (DataStorage ds in existingElements)
                {
                    try
                    {
                        Entity e = ds.GetEntity(schema);
                        if (e == null || (e != null && !e.IsValid()))
                        {
                            continue;
                        }

                        elementsToDelete.Add(ds.UniqueId);
                    }
                    catch
                    {
                        // A failure on one storage element skips only that element; a failure
                        // outside the loop abandons the whole delete silently.
                        continue;
                    }
                }

                // DocumentUtils.DeleteElements is called only when at least one match was found.
                if (!CollectionUtils.IsNullOrEmptyIList(elementsToDelete))
                {
                    DocumentUtils.DeleteElements(doc, elementsToDelete);
                }
            }
            catch { }
        
        }

        /// <summary>
        /// Besides having a valid entity, the match must have an entity SchemaGUID equal to guid
        /// when both are compared as lowercase strings; guid must not be null.
        /// </summary>
        private DataStorage GetSettingsDataStorage(Document doc, Schema schema, string guid)
        {
            FilteredElementCollector filteredCollectorForExistingElements = new FilteredElementCollector(doc);
            FilteredElementCollector existingElements = filteredCollectorForExistingElements.OfClass(typeof(DataStorage));

            foreach (DataStorage ds in existingElements)
            {
                Entity e = ds.GetEntity(schema);
                if (e == null || (e != null && !e.IsValid()))
                {
                    continue;
                }

                if (e.SchemaGUID.ToString().ToLower() != guid.ToLower())
                {
                    continue;
                }

                return ds;
            }

            return null;
        }

        /// <summary>
        /// Same null contract as GetSchemaEntities: an empty list when nothing matches, and null
        /// for a null doc or schema.
        /// </summary>
        public static List<DataStorageAndEntity> GetSchemaDataStoragesWithEntities(Document doc, Schema schema)
        {
            if (doc != null && schema != null)
            {
                List<DataStorageAndEntity> dataStoragesandEntities = new List<DataStorageAndEntity>();

                FilteredElementCollector filteredCollectorForExistingElements = new FilteredElementCollector(doc);
                FilteredElementCollector existingElements = filteredCollectorForExistingElements.OfClass(typeof(DataStorage));


                foreach (DataStorage ds in existingElements)
                {
                    Entity e = ds.GetEntity(schema);
                    if (e == null || (e != null && !e.IsValid()))
                    {
                        continue;
                    }
                    dataStoragesandEntities.Add(new DataStorageAndEntity(ds, e));
                }
                return dataStoragesandEntities;
            }

            return null;
        }
    }

    /// <summary>
    /// A plain holder with settable properties; the constructor does no validation and accepts
    /// nulls.
    /// </summary>
    public class DataStorageAndEntity
    {
        public DataStorage DataStorage { get; set;}
        public Entity Entity { get; set;}
        public DataStorageAndEntity(DataStorage dataStorage, Entity entity)
        {
            DataStorage = dataStorage;
            Entity = entity;
        }
    }
}
