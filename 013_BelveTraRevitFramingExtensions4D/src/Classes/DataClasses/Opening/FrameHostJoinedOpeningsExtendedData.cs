using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The extensible-storage schema that keeps a host's joined openings (JoinedOpeningManager as
    /// XML) in a string map on the host.
    /// </summary>
    public static class FrameHostJoinedOpeningsExtendedData
    {
        private static readonly Guid _schemaGuid = new Guid("4e1d9a6b-0c2f-4b7e-9d53-8a6f2c1e7b90");
        private const string _schemaName = "BelveTra_FrameHostJoinedOpenings";

        public const string FieldName = "JoinedOpenings";

        /// <summary>
        /// Null when no element has stored joined openings in this session yet.
        /// </summary>
        public static Schema GetSchema()
        {
            return Schema.Lookup(_schemaGuid);
        }

        public static Schema GetOrCreateSchema()
        {
            var schema = Schema.Lookup(_schemaGuid);
            if (schema != null)
                return schema;

            var schemaBuilder = new SchemaBuilder(_schemaGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetSchemaName(_schemaName);
            schemaBuilder.AddMapField(FieldName, typeof(string), typeof(string));
            return schemaBuilder.Finish();
        }
    }
}
