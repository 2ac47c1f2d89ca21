using System;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Peristance
{
    /// <summary>
    /// The extensible-storage schema that keeps the frame data of a host (its framed layers and
    /// each layer's frame parts as XML) in a string map on the host.
    /// </summary>
    public static class WallFrameDataPerisistance
    {
        public const string FieldName = "WallFrameData";

        private static readonly AgaSchemaBase _schema = new AgaSchemaBase(new Guid("d2f6a8c4-7e31-4b59-8c0d-5a9e3f1b2c64"), "BelveTra_WallFrameData", null, FieldName);

        /// <summary>
        /// Null until the schema has been created in this session or came with a loaded document.
        /// </summary>
        public static Schema GetSchema()
        {
            return _schema.GetSchema();
        }

        public static Schema GetOrCreateSchema()
        {
            return _schema.GetOrCreateSchema();
        }
    }
}
