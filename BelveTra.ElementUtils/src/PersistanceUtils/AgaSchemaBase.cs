/*
 * Stores one serializable object per Revit element through extensible storage, under a schema
 * identified by a GUID with a single string-to-string map field. AgaSchemaBase holds the schema's
 * identity and builds the schema on demand. GetSchema only looks the schema up, while
 * GetOrCreateSchema builds it if it is absent. As a result, element reads and deletes never create
 * the schema, but saves do. GeneralElementSchema serializes the info object to XML and keeps it in
 * the map under a key equal to the field name, then reads it back the same way. Failures are
 * swallowed and surface as null, false or no change.
 */
namespace BelveTra.ElementUtils.PersistanceUtils
{
    using Autodesk.Revit.DB.ExtensibleStorage;
    using Autodesk.Revit.DB;
    using System;
    using BelveTra.Utilities.SerializationUtils;
    using System.Collections.Generic;

    /// <summary>
    /// The fields are protected so derived schemas can use FieldName both as the map field's name
    /// and as the key inside that map.
    /// </summary>
    public class AgaSchemaBase
    {
        protected Guid SchemaGuid;
        protected string SchemaName;
        protected string Documentation;
        protected string FieldName;

        public AgaSchemaBase(Guid schemaGuid, string schemaName, string documentation, string fieldName)
        {
            this.SchemaGuid = schemaGuid;
            this.SchemaName = schemaName;
            this.Documentation = documentation;
            this.FieldName = fieldName;
        }

        private Schema CreateSchema()
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);

            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetVendorId("AGAC");
            schemaBuilder.SetSchemaName(SchemaName);

            // Documentation is applied to the schema here and to the field below only when it is
            // non-null, so a null value leaves both without documentation.
            if(this.Documentation != null)
            {
                schemaBuilder.SetDocumentation(Documentation);
            }
            
            // The single field maps strings to strings; GeneralElementSchema keys it by FieldName,
            // so in practice it holds one entry per element.
            FieldBuilder fieldBuilder = schemaBuilder.AddMapField(FieldName, typeof(string), typeof(string));
            if (this.Documentation != null)
            {
                fieldBuilder.SetDocumentation(Documentation);
            }

            // Once Finish returns, Schema.Lookup with the same GUID finds this schema, so
            // GetOrCreateSchema does not build it again.
            return schemaBuilder.Finish();
        }

        /// <summary>
        /// Returns null both when no schema with this GUID is loaded and when the lookup throws.
        /// </summary>
        public Schema GetSchema()
        {
            try
            {
                return Schema.Lookup(SchemaGuid);
            }
            catch(Exception ex) { }

            return null;
        }

        /// <summary>
        /// An exception during lookup or creation also yields null, which callers treat as nothing
        /// to read or write.
        /// </summary>
        public Schema GetOrCreateSchema()
        {
            try
            {
                Schema schema = Schema.Lookup(SchemaGuid);
                if (schema == null)
                {
                    schema = CreateSchema();
                }
                return schema;
            }
            catch (Exception ex) { }

            return null;
        }


        /// <summary>
        /// Creates the schema if needed, then returns the first valid entity of it on any
        /// DataStorage element in doc, or null; it never creates a DataStorage.
        /// </summary>
        public Entity GetSchemaSingleDataSorageEntity(Document doc)
        {
            Schema schema = GetOrCreateSchema();
            if (schema != null)
            {
                return DataStorageUtils.GetSchemaEntity(doc, schema);
            }
            return null;
        }
    }

    /// <summary>
    /// TElementInfo must be a reference type so the as-cast after XML deserialization can produce
    /// null when the result does not match.
    /// </summary>
    public class GeneralElementSchema<TElementInfo> : AgaSchemaBase where TElementInfo : class
    {
        public GeneralElementSchema(Guid schemaGuid, string schemaName, string documentation, string fieldName) : base(schemaGuid, schemaName, documentation, fieldName)
        {
        }

        /// <summary>
        /// If the schema is not loaded, there is nothing to delete; any exception thrown by
        /// DeleteEntity is ignored.
        /// </summary>
        public void DeleteAllFrom(Element element)
        {
            try
            {
                Schema s = GetSchema();
                if (s != null)
                { 
                    element.DeleteEntity(s);
                }
            }
            catch{}
        }

        /// <summary>
        /// True only when the element is non-null, the schema is loaded and the element carries a
        /// valid entity of it; the map's contents are not checked.
        /// </summary>
        public bool HasInfo(Element element)
        {
            try
            {
                if (element != null)
                {
                    Schema schema = GetSchema();
                    if (schema != null)
                    {
                        Entity ent = element.GetEntity(schema);
                        if (ent != null && ent.IsValid())
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reuses the element's existing entity and its map when valid, so other keys in the map
        /// survive; otherwise it starts a fresh entity and an empty map.
        /// </summary>
        public void SaveInfo(Element element, TElementInfo info)
        {
            try
            {
                Schema schema = GetOrCreateSchema();
                if (schema != null)
                {
                    Entity ent = new Entity(schema);
                    Entity e = element.GetEntity(schema);

                    IDictionary<string, string> fieldInfo = new Dictionary<string, string>();

                    Field f = schema.GetField(FieldName);

                    // GetEntity gives an invalid entity rather than null when the element has
                    // none, so IsValid decides whether to merge.
                    if (e.IsValid())
                    {
                        ent = e;
                        fieldInfo = ent.Get<IDictionary<string, string>>(f);
                    }

                    // The XML for info replaces any earlier value under FieldName, so each element
                    // keeps only the latest info.
                    if (fieldInfo.ContainsKey(FieldName))
                    {
                        fieldInfo[FieldName] = Serializer.SerializeXml(info);
                    }
                    else
                    {
                        fieldInfo.Add(FieldName, Serializer.SerializeXml(info));
                    }

                    ent.Set(f, fieldInfo);


                    // SetEntity writes the whole entity back; exceptions are swallowed, so the
                    // caller gets no signal that a save failed.
                    element.SetEntity(ent);

                }
            }
            catch{}
        }

        /// <summary>
        /// Uses only a schema that is already loaded and returns null if there is none.
        /// </summary>
        public TElementInfo GetInfo(Element element)
        {
            return GetInfoFromElement(element, GetSchema());
        }


        /// <summary>
        /// Lets the caller pass a schema already in hand instead of looking it up by GUID; that
        /// schema must still contain a field named FieldName.
        /// </summary>
        public TElementInfo GetInfo(Element element, Schema schema)
        {
            return GetInfoFromElement(element, schema);
        }

        /// <summary>
        /// Returns default (null) when the element or schema is null, there is no valid entity, the
        /// key is missing (the indexer throws) or the XML does not deserialize to TElementInfo.
        /// </summary>
        private TElementInfo GetInfoFromElement(Element element, Schema schema)
        {
            TElementInfo ret = default(TElementInfo);
            try
            {
                if (element != null && schema != null)
                {
                    Entity ent = element.GetEntity(schema);
                    if (ent != null && ent.IsValid())
                    {
                        IDictionary<string, string> fieldInfo = ent.Get<IDictionary<string, string>>(FieldName);
                        try
                        {
                            ret = Serializer.DeserializeXml(fieldInfo[FieldName], typeof(TElementInfo), true) as TElementInfo;
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return ret;

        }
    }
}
