/*
 * Stores a LayoutCurve on an element in extensible storage, as XML in a string-to-string map
 * field. GUID, schema name, field name and documentation are properties, so one class serves both
 * factory-made schemas. Their GUIDs differ, so an element can carry paneling and framing curve
 * data side by side. SaveInfo registers the schema when needed; the reads and the delete use
 * GetSchema and find nothing until it exists. All public methods swallow exceptions.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.SplitExtentions.Models;
using SerializationUtils = BelveTra.Utilities.SerializationUtils;

namespace BelveTra.SplitExtentions.Persistance.Schemas
{
    public class LayoutCurvePersistanceSchema
    {
        #region "Fields"
        public Guid SchemaGuid { get; set; }
        public string SchemaName { get; set; }
        public string Documentation { get; set; }
        public string FieldName { get; set; }
        #endregion

        #region "Methods"
        /// <summary>
        /// Builds a schema with public read and write access and one map field named FieldName from
        /// string to string.
        /// </summary>
        private Schema CreateSchema()
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetVendorId("NORSATIA");
            schemaBuilder.SetSchemaName(SchemaName);

            if (Documentation != null)
            {
                schemaBuilder.SetDocumentation(Documentation);
            }

            FieldBuilder fieldBuilder = schemaBuilder.AddMapField(FieldName, typeof(string), typeof(string));
            fieldBuilder.SetDocumentation(Documentation);

            Autodesk.Revit.DB.ExtensibleStorage.Schema schema = schemaBuilder.Finish();

            return schema;
        }
        /// <summary>
        /// Gives null when no schema with SchemaGuid is registered or the lookup throws.
        /// </summary>
        public Schema GetSchema()
        {
            try
            {
                return Schema.Lookup(SchemaGuid);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public Schema GetOrCreateSchema()
        {
            try
            {
                Schema schema = Schema.Lookup(SchemaGuid);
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
        /// Deletes only this schema's entity from the element; other schemas' data on it stays.
        /// </summary>
        public void DeleteAllFrom(Autodesk.Revit.DB.Element element)
        {
            try
            {
                var schema = this.GetSchema();
                if (schema != null)
                {
                    element.DeleteEntity(schema);
                }
            }
            catch { }
        }
        /// <summary>
        /// True only when the element holds a valid entity of this schema, whatever the map holds.
        /// </summary>
        public bool HasHostInfo(Autodesk.Revit.DB.Element element)
        {
            try
            {
                if (element != null)
                {
                    var schema = this.GetSchema();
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
        /// Needs an open transaction; without one the exception is swallowed and nothing is saved.
        /// </summary>
        public void SaveInfo(Autodesk.Revit.DB.Element element, LayoutCurve info)
        {
            try
            {
                Schema schema = GetOrCreateSchema();
                if (schema != null)
                {
                    Entity entity;
                    Entity ent = element.GetEntity(schema);

                    IDictionary<string, string> typeInfo= new Dictionary<string, string>();

                    Field field = schema.GetField(FieldName);
                    // Reusing the existing entity keeps any other keys already in its map.
                    if (ent.IsValid())
                    {
                        entity = ent;
                        typeInfo = entity.Get<IDictionary<string, string>>(field);
                    }
                    else
                    {
                        entity = new Entity(schema);
                    }

                    // The map key is the literal "LayoutCurveInfo" whatever FieldName is, so the
                    // framing schema also stores its curve under that key, and reader and writer
                    // must agree on it.
                    if (typeInfo.ContainsKey("LayoutCurveInfo"))
                    {
                        typeInfo["LayoutCurveInfo"] = SerializationUtils.Serializer.SerializeXml(info);
                    }
                    else
                    {
                        typeInfo.Add("LayoutCurveInfo", SerializationUtils.Serializer.SerializeXml(info));
                    }

                    entity.Set(field, typeInfo);
                    element.SetEntity(entity);
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns null when the element is null, the schema is unregistered, no valid entity
        /// exists, the key is missing or deserialization fails.
        /// </summary>
        public LayoutCurve GetLayoutCurveInfoFromElement(Autodesk.Revit.DB.Element element)
        {
            LayoutCurve returnInfo = null;
            try
            {
                if (element != null)
                {
                    var schema = this.GetSchema();
                    if (schema != null)
                    {
                        Entity entityTypeInfo = element.GetEntity(schema);
                        if (entityTypeInfo != null && entityTypeInfo.IsValid())
                        {
                            IDictionary<string, string> typeInfo = entityTypeInfo.Get<IDictionary<string,string>>(FieldName);
                            try
                            {
                                returnInfo = SerializationUtils.Serializer.DeserializeXml(typeInfo["LayoutCurveInfo"], typeof(LayoutCurve), true) as LayoutCurve;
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

        #region "Factories"
        /// <summary>
        /// The paneling schema's field name matches the map key that SaveInfo writes.
        /// </summary>
        public static LayoutCurvePersistanceSchema CreatePanelingLayoutCurveDataSchema()
        {
            LayoutCurvePersistanceSchema returnObj = new LayoutCurvePersistanceSchema()
            {
                SchemaGuid = new Guid("6940A09D-46EF-43DF-B021-7BDB05EF7A7D"),
                SchemaName = "Tools4Revit_LayoutCurveInfo",
                Documentation = "Schema for Layout Curve Information.",
                FieldName = "LayoutCurveInfo"
            };
            return returnObj;
        }
        /// <summary>
        /// This schema has its own GUID and field name but uses the same map key as the paneling
        /// one.
        /// </summary>
        public static LayoutCurvePersistanceSchema CreateFramigLayoutCurveDataSchema()
        {
            LayoutCurvePersistanceSchema returnObj = new LayoutCurvePersistanceSchema()
            {
                SchemaGuid = new Guid("C1E87DE3-3A42-4623-97DA-2FF16F4A78EE"),
                SchemaName = "Tools4Revit_FramingLayoutCurveInfo",
                Documentation = "Schema for Framing Layout Curve Information.",
                FieldName = "FramingLayoutCurveInfo"
            };
            return returnObj;
        }
        #endregion
    }
}
