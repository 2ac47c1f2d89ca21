using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Peristance
{
    /// <summary>
    /// The extensible-storage schema that keeps the frame data of a host (its framed layers and
    /// each layer's frame parts as XML) in a string map on the host.
    /// </summary>
    public static class WallFrameDataPerisistance
    {
        private static readonly Guid _schemaGuid = new Guid("d2f6a8c4-7e31-4b59-8c0d-5a9e3f1b2c64");
        private const string _schemaName = "BelveTra_WallFrameData";

        public const string FieldName = "WallFrameData";

        /// <summary>
        /// Null when no host has stored frame data in this session yet.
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
