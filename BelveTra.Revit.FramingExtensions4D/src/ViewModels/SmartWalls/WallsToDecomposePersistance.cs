/*
 * Defines the extensible-storage schema for decompose-walls configuration data: one
 * string-to-string map field under a fixed GUID. GetSchema only looks the schema up and returns
 * null when it is absent or the lookup throws. GetOrCreateSchema builds and registers the schema
 * when it is missing, and also returns null on any exception.
 */
using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingExtensions4D.ViewModels.SmartWalls
{
    public static class WallsToDecomposePersistance
    {
        /// <summary>
        /// Lookup goes by this GUID, so changing it leaves data stored under the old schema out of
        /// reach of these methods.
        /// </summary>
        private static Guid _schemaGuid = new Guid("528D0C1D-E8A1-412F-A3E7-C764703C3FEB");
        private static string _schemaName = "tools4Revit_DecomposeWallsConfigurations";
        private static string _documentation = "Schema for decompose walls configuration";
        private static string _fieldName = "LinkInfo";

        /// <summary>
        /// Name of the map field of the schema
        /// </summary>
        public static string FieldName
        {
            get { return _fieldName; }
        }

        /// <summary>
        /// Creates validation schema for data storage
        /// </summary>
        /// <returns></returns>
        private static Schema CreateSchema()
        {
            SchemaBuilder schemaBuilder = new SchemaBuilder(_schemaGuid);

            //AccessLevel read
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);

            //AccessLevel Write
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

            schemaBuilder.SetVendorId("NORSATIA");

            //Set Schema Name
            schemaBuilder.SetSchemaName(_schemaName);

            //check if documentation exists e.a. not null
            if (_documentation != null)
                schemaBuilder.SetDocumentation(_documentation);

            // Both keys and values are strings. The field name is exposed through FieldName for
            // code that reads or writes entities.
            FieldBuilder fieldBuilder = schemaBuilder.AddMapField(_fieldName, typeof(string), typeof(string));
            fieldBuilder.SetDocumentation(_documentation);

            // Finish registers the schema in the session, so later Lookup calls with the same GUID
            // find it instead of building it again.
            return schemaBuilder.Finish();
        }

        public static Schema GetSchema()
        {
            try
            {
                return Schema.Lookup(_schemaGuid);
            }
            catch (Exception)
            { }
            return null;
        }

        public static Schema GetOrCreateSchema()
        {
            try
            {
                var sc = Schema.Lookup(_schemaGuid);
                if (sc == null)
                {
                    sc = CreateSchema();
                }
                return sc;
            }
            catch (Exception)
            { }
            return null;
        }
    }
}
