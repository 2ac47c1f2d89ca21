/*
 * Defines a second extensible-storage schema, under its own GUID, that records an instance's place
 * in a virtual grid as string fields and writes them one at a time. Creation, lookup and the
 * single-field write follow the same get-or-create and update-existing-entity pattern as
 * GroupingSchema. SetSchemaFieldsSubComponents stores the group id, space, grid XML, element XML
 * and optional extend-info XML. GetSchema lets VirtualGridSubcomponent read the group id back.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.Revit.Extentions.Utilities;
using System.Security.Policy;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.InsertElements.Grouping;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas
{
    public class VGridSchema
    {
        public const string groupName = "GroupName";
        public const string groupID = "GroupID";
        public const string gridInfo = "GridInfo";
        public const string elementInfo = "ElementInfo";
        public const string spaceInfo = "SpaceInfo";
        public const string extendInfo = "ExtendInfo";

        /// <summary>
        /// All six fields are strings, so structured data such as grid info is written as
        /// serialized text.
        /// </summary>
        public static Schema CreateSchema(string SchemaName, System.Guid guid)
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(guid);
            // set the read access level.
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

            // set the write access level.
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);

            // set the vendor id.
            schemaBuilder.SetVendorId("NORSATIA");

            // Unique Group Name strting
            FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(groupName, typeof(string));

            // Group ID
            schemaBuilder.AddSimpleField(groupID, typeof(string));

            // Grid Info
            schemaBuilder.AddSimpleField(gridInfo, typeof(string));

            // Element Info
            schemaBuilder.AddSimpleField(elementInfo, typeof(string));

            // Space Info
            schemaBuilder.AddSimpleField(spaceInfo, typeof(string));

            // Extend Info
            schemaBuilder.AddSimpleField(extendInfo, typeof(string));

            // set the name.
            schemaBuilder.SetSchemaName(SchemaName);

            // the schema is built 
            return schemaBuilder.Finish();
        }
        /// <summary>
        /// Reuses a schema already registered under the GUID and builds one only when the lookup
        /// finds none.
        /// </summary>
        public static Schema CreateAccesSchema(string SchemaName, System.Guid guid)
        {
            Schema s = Schema.Lookup(guid);
            if (s == null)
            {
                s = CreateSchema(SchemaName, guid);
            }
            return s;
        }
        /// <summary>
        /// Updates the element's valid entity when present, so earlier fields survive; otherwise a
        /// fresh entity holds only this field. Every field here is a string, so only the string
        /// branch matches a declared field type. Unmatched types, including null, leave the entity
        /// as it was before it is stored again.
        /// </summary>
        public static void SetSchemaEntity(Element element, string schemaField, object fieldData,
                                    string schemaName = "PalcementGrid",
                                    string schemaGuid = "580F22B8-8B8D-4C39-B7D4-88547D14CA57")
        {
            Schema s = CreateAccesSchema(schemaName, new System.Guid(schemaGuid));  //get or create schema
            Entity schemaEntity = new Entity(s);  //create new entity
            Field field;

            if (s != null)
            {
                Entity entity = element.GetEntity(s);
                if (entity.IsValid())
                {
                    schemaEntity = entity;
                }
            }

            field = s.GetField(schemaField);

            if (fieldData is int) schemaEntity.Set<int>(schemaField, (int)fieldData);
            else if (fieldData is short) schemaEntity.Set<short>(schemaField, (short)fieldData);
            else if (fieldData is byte) schemaEntity.Set<byte>(schemaField, (byte)fieldData);
            else if (fieldData is double) schemaEntity.Set<double>(schemaField, (double)fieldData, Autodesk.Revit.DB.UnitTypeId.Meters);
            else if (fieldData is float) schemaEntity.Set<float>(schemaField, (float)fieldData);
            else if (fieldData is bool) schemaEntity.Set<bool>(schemaField, (bool)fieldData);
            else if (fieldData is string) schemaEntity.Set<string>(schemaField, (string)fieldData);
            else if (fieldData is System.Guid) schemaEntity.Set<System.Guid>(schemaField, (System.Guid)fieldData);
            else if (fieldData is ElementId) schemaEntity.Set<ElementId>(schemaField, (ElementId)fieldData);
            else if (fieldData is XYZ) schemaEntity.Set<XYZ>(schemaField, (XYZ)fieldData);
            else if (fieldData is UV) schemaEntity.Set<UV>(schemaField, (UV)fieldData);

            element.SetEntity(schemaEntity);  //set the entity with the schema on the element
        }
        /// <summary>
        /// Writes up to five fields in order: the group id, the space's UniqueId when a space is
        /// given, the grid XML as passed, and XML for a MepSchemaSubclass with x, y and the
        /// binding. Extend-info XML follows only when extendInfoObj is not null. The group name
        /// field is not written here. Unlike GroupingSchema, the space is kept as a UniqueId
        /// string.
        /// </summary>
        public static void SetSchemaFieldsSubComponents(FamilyInstance newFi, 
            string groupId, int x, int y, string xmlGridInfo, SpatialElement spatialElement,
            GroupToGroupBinding binding, LockedGroupExtendInfo extendInfoObj)
        {
            SetSchemaEntity(newFi, groupID, groupId, "PalcementGrid", "580F22B8-8B8D-4C39-B7D4-88547D14CA57");
            if (spatialElement != null)
            {
                SetSchemaEntity(newFi, spaceInfo, spatialElement.UniqueId, "PalcementGrid", "580F22B8-8B8D-4C39-B7D4-88547D14CA57");
            }

            SetSchemaEntity(newFi, gridInfo, xmlGridInfo, "PalcementGrid", "580F22B8-8B8D-4C39-B7D4-88547D14CA57");

            // Grid and extend info go into their own fields instead, so both are null inside the
            // element XML.
            MepSchemaSubclass mepObjectClass = new MepSchemaSubclass(x, y, false, null, null);
            mepObjectClass.binding = binding;
            string typeName = Serializer.SerializeXml(mepObjectClass);
            SetSchemaEntity(newFi, elementInfo, typeName, "PalcementGrid", "580F22B8-8B8D-4C39-B7D4-88547D14CA57");

            if (extendInfoObj != null)
            {
                string extendInfo = Serializer.SerializeXml(extendInfoObj);
                SetSchemaEntity(newFi, VGridSchema.extendInfo, extendInfo, "PalcementGrid", "580F22B8-8B8D-4C39-B7D4-88547D14CA57");
            }
        }

        /// <summary>
        /// Finds the schema by the default GUID; GetUniqueGroupsFromElements reads groupID through
        /// it and skips all work when it is null.
        /// </summary>
        public static Schema GetSchema()
        {
            return SchemaUtils.GetSchema(new System.Guid("580F22B8-8B8D-4C39-B7D4-88547D14CA57"));
        }
    }
}
