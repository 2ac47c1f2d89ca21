/*
 * Stores and reads HipValley records as XML strings in Revit extensible storage, using the schema
 * from GetOrCreateSchema whose field holds a string-to-string map. Each record sits in that map
 * under the key FieldName, which is also the field's name. Persist writes into one DataStorage.
 * GetAllPersisted returns only the decoded values, and GetAllDataStoragesWithEntities returns each
 * value with its storage element so callers can delete both.
 */
using BelveTra.ElementUtils.PersistanceUtils;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.Utilities;
using BelveTra.Utilities.SerializationUtils;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyPeristance : HipValleySchema
    {
        public static void Persist<T>(Document doc, T info, DataStorage dataStorage)
        {
            // When the storage already has an entity of this schema, its map is reused, so other
            // keys survive and only FieldName is overwritten. Otherwise a fresh entity with an
            // empty map is written.
            var schema = GetOrCreateSchema();
            var entity = new Entity(schema);
            var exEntity = dataStorage.GetEntity(schema);
            IDictionary<string, string> vd = new Dictionary<string, string>();
            var field = schema.GetField(FieldName);

            if (exEntity.IsValid())
            {
                entity = exEntity;
                vd = entity.Get<IDictionary<string, string>>(field);
            }

            if (vd.ContainsKey(FieldName))
            {
                vd[FieldName] = Serializer.SerializeXml(info);
            }
            else
            {
                vd.Add(FieldName, Serializer.SerializeXml(info));
            }

            entity.Set(field, vd);
            dataStorage.SetEntity(entity);
        }

        /// <summary>
        /// Entities that are invalid, lack the key or fail to deserialize are skipped silently, so
        /// the list can be shorter than the stored entity count. A failure outside the loop returns
        /// whatever was gathered so far.
        /// </summary>
        public static List<T> GetAllPersisted<T>(Document doc)
        {
            List<T> retVal = new List<T>();

            try
            {
                var exists = DataStorageUtils.GetSchemaEntities(doc, GetOrCreateSchema());

                if (!CollectionUtils.IsNullOrEmptyIList(exists))
                {
                    foreach (var entt in exists)
                    {
                        try
                        {
                            if (entt == null || !entt.IsValid())
                            {
                                continue;
                            }

                            var dict = entt.Get<IDictionary<string, string>>(FieldName);

                            try
                            {
                                T inf = (T)Serializer.DeserializeXml(dict[FieldName], typeof(T), true);
                                if (inf != null)
                                {
                                    retVal.Add(inf);
                                }
                            }
                            catch { }

                        }
                        catch { }
                    }
                }
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// Returns default(T), which is null for classes, when the key is missing or the XML cannot
        /// be read.
        /// </summary>
        private static T GetEntityValue<T>(Entity entity)
        {
            try
            {
                var inf = entity.Get<IDictionary<string, string>>(FieldName);
                try
                {
                    return (T)Serializer.DeserializeXml(inf[FieldName], typeof(T), true);
                }
                catch { }
            }
            catch { }

            return default(T);
        }

        /// <summary>
        /// Unlike GetAllPersisted, entries that fail to decode are kept with a default Value, so
        /// callers have to handle null.
        /// </summary>
        public static List<DataStorageAndEntityAndValue<T>> GetAllDataStoragesWithEntities<T>(Document doc)
        {
            List<DataStorageAndEntityAndValue<T>> result = new List<DataStorageAndEntityAndValue<T>>();
            var dss = DataStorageUtils.GetSchemaDataStoragesWithEntities(doc, GetOrCreateSchema());
            dss.ForEach(x =>
                result.Add(new DataStorageAndEntityAndValue<T>(x, GetEntityValue<T>(x.Entity)))
            );

            return result;
        }
    }
}
