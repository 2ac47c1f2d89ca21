/*
 * Stores one SidePanel per element in Revit extensible storage, as an XML string in a
 * string-to-string map field. The map key is the same text as the field name. Reads use GetSchema,
 * so they find nothing until the schema is registered; SaveInfo uses GetOrCreateSchema and
 * registers it on first use. Every public method swallows exceptions, so failures come back as
 * false, null or nothing saved.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.SplitExtentions.Models;
using SerializationUtils = BelveTra.Utilities.SerializationUtils;
namespace BelveTra.SplitExtentions.Persistance.Schemas
{
    public static class CreatedPanelPersistanceSchema
    {

        /// <summary>
        /// The fixed GUID identifies the schema, so entities written earlier can only be found
        /// again if it stays the same.
        /// </summary>
        static Guid _schemaGuid = new Guid("0FD68E87-9BBF-4CF6-8A62-F70069A70F41");
        static string _schemaName = "Tools4Revit_CreatedPanelInfo";
        static string _documentation = "Schema for created panel Information.";
        static string _fieldName = "CreatedPanelInfo";

        public static string FieldName { get { return _fieldName; } }
        #region "Methods"
        /// <summary>
        /// Read and write access are public, and the single field is a map of string keys to string
        /// values.
        /// </summary>
        static Schema CreateSchema()
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(_schemaGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetVendorId("NORSATIA");
            schemaBuilder.SetSchemaName(_schemaName);

            if (_documentation != null)
            {
                schemaBuilder.SetDocumentation(_documentation);
            }

            FieldBuilder fieldBuilder = schemaBuilder.AddMapField(_fieldName, typeof(string), typeof(string));
            fieldBuilder.SetDocumentation(_documentation);

            Schema schema = schemaBuilder.Finish();

            return schema;
        }
        /// <summary>
        /// Returns null when no schema with this GUID is registered yet, and also when the lookup
        /// throws.
        /// </summary>
        public static Schema GetSchema()
        {
            try
            {
                return Schema.Lookup(_schemaGuid);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public static Schema GetOrCreateSchema()
        {
            try
            {
                Schema schema = Schema.Lookup(_schemaGuid);
                if (schema is null)
                {
                    schema = CreateSchema();
                }

                return schema;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Removes this schema's whole entity from the element; when the schema is not registered
        /// nothing is done.
        /// </summary>
        public static void DeleteAllFrom(Autodesk.Revit.DB.Element element)
        {
            try
            {
                var schema = GetSchema();
                if (schema != null)
                {
                    element.DeleteEntity(schema);
                }
            }
            catch { }
        }
        /// <summary>
        /// True only for a non-null element that holds a valid entity of this schema; an element
        /// with no entity yields an entity whose IsValid is false.
        /// </summary>
        public static bool HasHostInfo(Autodesk.Revit.DB.Element element)
        {
            try
            {
                if (element != null)
                {
                    var schema = GetSchema();
                    if (schema != null)
                    {
                        Entity entity = element.GetEntity(schema);
                        if (entity != null && entity.IsValid())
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
        /// Writing to an element needs an open transaction; without one the exception is swallowed
        /// and nothing is stored.
        /// </summary>
        public static void SaveInfo(Autodesk.Revit.DB.Element element, SidePanel panelInfo)
        {
            try
            {
                Schema schema = GetOrCreateSchema();
                if (schema != null)
                {
                    Entity entity;
                    Entity ent = element.GetEntity(schema);

                    IDictionary<string, string> elementInfo = new Dictionary<string, string>();

                    Field field = schema.GetField(FieldName);
                    // An existing entity keeps its map, so other keys in it survive and only the
                    // panel entry is replaced or added.
                    if (ent.IsValid())
                    {
                        entity = ent;
                        elementInfo = entity.Get<IDictionary<string, string>>(field);
                    }
                    else
                    {
                        entity = new Entity(schema);
                    }

                    if (elementInfo.ContainsKey(FieldName))
                    {
                        elementInfo[FieldName] = SerializationUtils.Serializer.SerializeXml(panelInfo);
                    }
                    else
                    {
                        elementInfo.Add(FieldName, SerializationUtils.Serializer.SerializeXml(panelInfo));
                    }

                    entity.Set(field, elementInfo);
                    element.SetEntity(entity);
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns null when the element is null, the schema is unregistered, no valid entity
        /// exists, the key is missing or the XML does not deserialize.
        /// </summary>
        public static SidePanel GetInfoFromElement(Autodesk.Revit.DB.Element element)
        {
            SidePanel returnInfo = null;
            try
            {
                if (element != null)
                {
                    var schema = GetSchema();
                    if (schema != null)
                    {
                        Entity entityTypeInfo = element.GetEntity(schema);
                        if (entityTypeInfo != null && entityTypeInfo.IsValid())
                        {
                            IDictionary<string, string> typeInfo = entityTypeInfo.Get<IDictionary<string, string>>(FieldName);
                            try
                            {
                                returnInfo = SerializationUtils.Serializer.DeserializeXml(typeInfo[FieldName], typeof(SidePanel), true) as SidePanel;
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }

            return returnInfo;
        }
        #endregion
    }
}
