/*
 * Builds Revit extensible-storage schemas for a caller-chosen GUID, each named by the
 * constructor's name, publicly readable and writable, with one map field keyed by Guid.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace BelveTra.Revit.FramingDimensioning.Common.Factories
{
    public class SchemaFactory : IFactory<Schema, Guid>
    {
        string _name;
        public SchemaFactory(string name)
        {
            _name = name;
        }

        public Schema Create(Guid id)
        {
            // The map's values default to strings.
            return Create<string>(id);
        }

        public Schema Create<T>(Guid id)
        {
            SchemaBuilder b = new SchemaBuilder(id);
            b.SetReadAccessLevel(AccessLevel.Public);
            b.SetWriteAccessLevel(AccessLevel.Public);
            b.SetSchemaName(_name);

            // Values take the type argument T.
            b.AddMapField("name", typeof(Guid), typeof(T));

            return b.Finish();
        }
    }
}
