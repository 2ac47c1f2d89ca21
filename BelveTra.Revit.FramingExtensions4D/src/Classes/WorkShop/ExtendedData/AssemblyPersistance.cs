/*
 * Stores and reads data on Revit elements through one extensible storage schema with a fixed GUID,
 * whose only field is a map from string to string. GetSchema only looks the schema up, while
 * GetOrCreateSchema also builds and registers it when it is missing, so reads never create it and
 * writes can. Callers keep every entry as a key inside that single map, both the one named by
 * FieldName and the one named by ConfigurationFieldName. HasExtendedData tells whether an element
 * carries any entity of this schema at all.
 */
using System;
using Autodesk.Revit.DB.ExtensibleStorage;


namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData
{
	/// <summary>
	///     Assembly info persistance Document based
	/// </summary>
	public static class AssemblyPersistance
    {
        /// <summary>
        /// Both Lookup and SchemaBuilder use this GUID, so changing it means data written under the
        /// old value is no longer found through this class.
        /// </summary>
        private static Guid _schemaGuid = new Guid("0C881CE1-1CD3-4ACE-B67D-F0203F4CD53E");
        private const string _schemaName = "tools4Revit_SmartAssembliesInfo";
        private const string _documentation = "Schema for Smart Assemblies tool information.";
        /// <summary>
        /// The schema's only field; callers also use this value as a key inside the map, next to
        /// other keys such as ConfigurationFieldName.
        /// </summary>
        private const string _fieldName = "Info";
        /// <summary>
        /// Not a schema field: it is only a key inside the Info map.
        /// </summary>
        private const string _configurationFieldName = "Configuration";

        public static string FieldName
        {
            get
            {
                return _fieldName;
            }
        }
        public static string ConfigurationFieldName
        {
            get
            {
                return _configurationFieldName;
            }
        }
        /// <summary>
        ///     Creates schema
        /// </summary>
        /// <returns></returns>
        private static Schema CreateSchema()
        {
            // Builds a schema with a single map field of string keys and string values, registered
            // under the fixed GUID so later Lookup calls find it.
            var schemaBuilder = new SchemaBuilder(_schemaGuid);

            // set read and write access levels
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            // Public read and write levels let any add-in read and change these entities.
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

            // set a vendor id
            schemaBuilder.SetVendorId("NORSATIA");

            // set schema name
            schemaBuilder.SetSchemaName(_schemaName);

            // set documentation (optional)
            if ((_documentation != null))
            {
                schemaBuilder.SetDocumentation(_documentation);
            }

            // create a field
            var fieldBuilder = schemaBuilder.AddMapField(_fieldName, typeof(string), typeof(string));

            // set documentation (optional)
            fieldBuilder.SetDocumentation(_documentation);

            // finish
            return schemaBuilder.Finish();
        }
        /// <summary>
        ///     Gets schema
        /// </summary>
        /// <returns></returns>
        public static Schema GetSchema()
        {
            try
            {
                // Lookup returns null while no schema with this GUID exists in the session;
                // readers then treat every element as having no data.
                return Schema.Lookup(_schemaGuid);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        ///     Get or create schema
        /// </summary>
        /// <returns></returns>
        public static Schema GetOrCreateSchema()
        {
            try
            {
                var schema = Schema.Lookup(_schemaGuid);
                // Creating only when Lookup finds nothing means writers reuse the registered
                // schema instead of building it again.
                if (schema == null)
                {
                    schema = CreateSchema();
                }
                return schema;
            }
            catch (Exception)
            {
                // Any failure in lookup or creation yields null, and callers such as
                // AssemblyInfo.Persist then write nothing.
                return null;
            }
        }

        /// <summary>
        ///     Check if smart assembly information has extended data stored
        /// </summary>
        public static bool HasExtendedData(this Autodesk.Revit.DB.Element assembly)
        {
            try
            {
                if (assembly != null)
                {
                    var schema = GetSchema();
                    if (schema != null)
                    {
                        // IsValid separates an element that holds data of this schema from the
                        // empty entity returned when it holds none.
                        var entity = assembly.GetEntity(schema);
                        if (entity != null)
                        {
                            if (entity.IsValid())
                            {
                                // True only says an entity exists; it does not check which keys
                                // its map contains.
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }
            // A null element, a missing schema or any exception all count as no data.
            return false;
        }
    }
}
