using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Peristance
{
    /// <summary>
    /// The extensible-storage schema that keeps a host type's layer-to-configuration links
    /// (HostObjectAttrbutesAndLayerInfo as XML) in a string map on the type.
    /// </summary>
    public static class HostObjAtributesConfigPersistance
    {
        private static readonly Guid _schemaGuid = new Guid("9b7c3e21-5d4a-4f08-a6e2-1c8d0f3b5a47");
        private const string _schemaName = "BelveTra_HostTypeLayerLinks";

        public const string FieldName = "HostTypeConfiguration";

        /// <summary>
        /// Null when no type has stored links in this session yet.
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
