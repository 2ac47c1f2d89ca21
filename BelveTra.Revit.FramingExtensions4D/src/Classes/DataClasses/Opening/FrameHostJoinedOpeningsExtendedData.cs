using System;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The extensible-storage schema that keeps a host's joined openings (JoinedOpeningManager as
    /// XML) in a string map on the host.
    /// </summary>
    public static class FrameHostJoinedOpeningsExtendedData
    {
        public const string FieldName = "JoinedOpenings";

        private static readonly AgaSchemaBase _schema = new AgaSchemaBase(new Guid("4e1d9a6b-0c2f-4b7e-9d53-8a6f2c1e7b90"), "BelveTra_FrameHostJoinedOpenings", null, FieldName);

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
