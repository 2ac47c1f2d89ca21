/*
 * Defines the extensible-storage schema that tags placed family instances with grouping data, and
 * writes its fields one at a time. CreateAccesSchema reuses a schema already registered under the
 * GUID or builds one through CreateSchema. SetSchemaEntity uses that schema for every write and
 * updates the element's existing entity when there is one. SetSchemaFieldsXY chains such writes,
 * and GetSchema lets readers such as VirtualGridSubcomponent find the same schema.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.InsertElements.Grouping;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas
{
    public class GroupingSchema
    {
        /// <summary>
        /// Writers and readers share these field names. CreateSchema adds no xIndex or yIndex
        /// field; the grid indices travel in the XML of the typeName field.
        /// </summary>
        public const string groupName = "GroupName";
        public const string spaceID = "SpaceID";
        public const string typeID = "TypeID";
        public const string typeName = "TypeName";
        public const string FlowValue = "FlowValue";
        public const string xIndex = "XIndex";
        public const string yIndex = "YIndex";

        /// <summary>
        /// Any add-in may read the schema, but only the matching vendor may write it. The fields
        /// are group name and type name as strings, space and type as ElementIds, and FlowValue as
        /// a double.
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
            FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(GroupingSchema.groupName, typeof(string));

            // Revit Document ID
            schemaBuilder.AddSimpleField(GroupingSchema.spaceID, typeof(ElementId));

            // Revit Document ID
            schemaBuilder.AddSimpleField(GroupingSchema.typeID, typeof(ElementId));

            // Type Name
            schemaBuilder.AddSimpleField(GroupingSchema.typeName, typeof(string));

            FieldBuilder fieldFlowValue = schemaBuilder.AddSimpleField(GroupingSchema.FlowValue, typeof(double));
            // Revit requires a spec on floating-point fields, and Length fits the meters unit that
            // SetSchemaEntity passes when it writes a double.
            fieldFlowValue.SetSpec(SpecTypeId.Length);

            // set the name.
            schemaBuilder.SetSchemaName(SchemaName);

            // the schema is built 
            return schemaBuilder.Finish();
        }
        /// <summary>
        /// Looks the schema up first, so an already registered schema is reused and a new one is
        /// built only when none exists.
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
        /// Each call resolves the schema again and starts from the element's current entity when it
        /// is valid, so fields from earlier calls stay and only the named field changes.
        /// </summary>
        public static void SetSchemaEntity(Element element, string schemaField, object fieldData,
                                    string schemaName = "GroupingSchemaV01", string schemaGuid = "AC2D1A6E-012E-487D-A751-B81D63F92ADC")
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

            // The value's runtime type picks the Set overload, which must match the field's
            // declared type; doubles are given in meters and converted to internal units. Values
            // of any other type, including null, set nothing, but the entity is still stored
            // below.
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
        /// Writes the group name, the space's ElementId when a space is given, and the instance's
        /// type id. It then writes XML to the typeName field holding x, y, the binding and, when
        /// vgManager is set, its GridInfo and ExtendedInfo; otherwise those two are null.
        /// </summary>
        public static void SetSchemaFieldsXY(FamilyInstance newFi,
            string xParameterName,
            int x, int y, GroupToGroupBinding binding, SpatialElement spatialElement,
            string groupName = "", IVirtualGridManager vgManager = null)
        {
            SetSchemaEntity(newFi, GroupingSchema.groupName, groupName, "GroupingSchemaV01", "AC2D1A6E-012E-487D-A751-B81D63F92ADC");
            if (spatialElement != null)
            {
                SetSchemaEntity(newFi, GroupingSchema.spaceID, spatialElement.Id, "GroupingSchemaV01", "AC2D1A6E-012E-487D-A751-B81D63F92ADC");
            }
            SetSchemaEntity(newFi, GroupingSchema.typeID, newFi.GetTypeId(), "GroupingSchemaV01", "AC2D1A6E-012E-487D-A751-B81D63F92ADC");
            VirtualGridInfo vgridInfo = null;
            LockedGroupExtendInfo lgExtendInfo = null;
            if(vgManager != null)
            {
                vgridInfo = vgManager.GridInfo;
                lgExtendInfo = vgManager.ExtendedInfo;
            }
            MepSchemaSubclass mepObjectClass = new MepSchemaSubclass(x, y, false, vgridInfo, lgExtendInfo);
            mepObjectClass.binding = binding;
            string typeName = Serializer.SerializeXml(mepObjectClass);
            SetSchemaEntity(newFi, GroupingSchema.typeName, typeName, "GroupingSchemaV01", "AC2D1A6E-012E-487D-A751-B81D63F92ADC");
        }

        /// <summary>
        /// Uses the same GUID as the writes; VirtualGridSubcomponent treats a null result as
        /// nothing stored.
        /// </summary>
        public static Schema GetSchema()
        {
            return SchemaUtils.GetSchema(new System.Guid("AC2D1A6E-012E-487D-A751-B81D63F92ADC"));
        }
    }
}
