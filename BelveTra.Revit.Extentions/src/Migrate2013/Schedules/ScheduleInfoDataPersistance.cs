using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Migrate2013.Schedules
{
    /// <summary>
    /// Additional sсhedule data saver and loader
    /// </summary>
    public static class ScheduleInfoDataPersistance
    {
        // If you make changes to an existing schema,
        // the original stored data will be via an older version of the schema. 
        // You cannot change the name of the schema,
        // remove or change the type of any existing fields,
        // or change the layout of tuples or supported containers of tuples
        // without creating a new Schema GUID.
        // When writing a schema that extends an existing schema (that is, it adds new fields),
        // keep in mind the following points.
        // Any existing SchemaGUIDs must be different for every schema version.
        // You cannot write extended data to an Element loaded as a link.
        //
        // universally unique identifier (UUID), also known as a globally unique identifier
        // (GUID), for this schema
        //
        private static Guid _schemaGuid = new Guid("0DCC32FB-D56E-458B-9AA1-642019A48480");
        // The schema name has to start with a letter and can contain only letters, digits, and underscores.
        private static string _schemaName = "tools4Revit_ScheduleInfo";
        /// <summary>
        /// Also set on the map field itself, so the null check below can only skip the schema-level
        /// text.
        /// </summary>
        private static string _documentation = "Schema for Additional Schedule information.";
        //
        private static string _fieldName = "ScheduleInfo";

        public static string FieldName { get => _fieldName; }


        /// <summary>
        /// Create Extended Data Schema
        /// </summary>
        /// <returns></returns>
        private static Schema CreateSchema()
        {
            // Schema.Lookup finds a schema only by this GUID, so it must stay fixed for data
            // already written to load.
            SchemaBuilder sb = new SchemaBuilder(_schemaGuid);
            // set the level of read access: AccessLevel.Public for all applications to read
            sb.SetReadAccessLevel(AccessLevel.Public);

            // set the level of write access
            sb.SetWriteAccessLevel(AccessLevel.Public);
            // The vendor id is part of the registered schema definition and cannot be changed
            // later for the same GUID.
            sb.SetVendorId("AGAC");
            sb.SetSchemaName(_schemaName);
            if (_documentation != null)
                sb.SetDocumentation(_documentation);
            // add extended data fields
            FieldBuilder fieldBuilder = sb.AddMapField(
                FieldName, // name of the field  
                typeof(string), // type of the storage unit  ///     inner \/               \/   outer   
                typeof(string)); // data type of the field - Inner and OuterType may be different
            fieldBuilder.SetDocumentation(_documentation); // set the documentation string
            // Finish registers the schema for the session, so a second CreateSchema with the same
            // GUID is avoided by the Lookup in GetOrCreateSchema.
            return sb.Finish(); // register and return the Schema
        }

        /// <summary>
        /// Read-only lookup: returns null when no element has stored data of this schema yet, or
        /// when the lookup throws.
        /// </summary>
        public static Schema GetSchema()
        {
            try
            {
                return Schema.Lookup(_schemaGuid);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Creates the schema on first use, so a non-null result is guaranteed only when
        /// registration succeeds.
        /// </summary>
        public static Schema GetOrCreateSchema()
        {
            try
            {
                // Find schema
                Schema schema = Schema.Lookup(_schemaGuid);
                // A null Lookup result means the schema is not yet registered in this session.
                if (schema == null)
                {
                    // If not found - create schema
                    schema = CreateSchema();
                }
                return schema;
            }
            catch (Exception)
            {
            }
            // Any failure in lookup or creation collapses to null, so callers must check for it.
            return null;
        }
        /// <summary>
        /// You can restore ViewSchedule configuration from Entity of ViewSchedule using SchemaSettings UID
        /// </summary>
        /// <param name="document"></param>
        /// <param name="configurationUID"></param>
        /// <returns></returns>
        public static ViewSchedule GetScheduleByExtendedDataScheduleInfo(Document document, string configurationUID)
        {
            try
            {
                // Uses GetSchema, not GetOrCreateSchema, so searching a model with no stored data
                // never registers the schema.
                Schema schema = GetSchema();
                if (schema != null)
                {
                    ElementClassFilter filter = new ElementClassFilter(typeof(ViewSchedule));
                    FilteredElementCollector schedules = new FilteredElementCollector(document);
                    schedules.WherePasses(filter);

                    foreach (Element element in schedules)
                    {
                        if (element != null)
                        {
                            Entity entity = element.GetEntity(schema);
                            // GetEntity returns an invalid entity for elements that carry no data
                            // for this schema.
                            if (entity != null && entity.IsValid())
                            {
                                // The map is keyed by the same name as the field, so each schedule
                                // stores one XML string under "ScheduleInfo".
                                IDictionary<string, string> map = entity.Get<IDictionary<string, string>>(FieldName);

                                // The first schedule whose stored ScheduleInfo has a matching
                                // ConfigurationUID wins; a missing key or failed deserialization
                                // throws and ends the whole search with null.
                                if ((Serializer.DeserializeXml(map[FieldName], typeof(ScheduleInfo), true) as ScheduleInfo).ConfigurationUID == configurationUID)
                                    return element as ViewSchedule;
                            }
                        }
                    }
                }
            } catch (Exception)
            {

            }
            // Null covers no schema, no match, and any exception during the scan.
            return null;
        }
    }
}
