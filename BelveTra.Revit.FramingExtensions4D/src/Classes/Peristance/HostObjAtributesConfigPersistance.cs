using System;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Peristance
{
    /// <summary>
    /// The extensible-storage schema that keeps a host type's layer-to-configuration links
    /// (HostObjectAttrbutesAndLayerInfo as XML) in a string map on the type.
    /// </summary>
    public static class HostObjAtributesConfigPersistance
    {
        public const string FieldName = "HostTypeConfiguration";

        private static readonly AgaSchemaBase _schema = new AgaSchemaBase(new Guid("9b7c3e21-5d4a-4f08-a6e2-1c8d0f3b5a47"), "BelveTra_HostTypeLayerLinks", null, FieldName);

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
