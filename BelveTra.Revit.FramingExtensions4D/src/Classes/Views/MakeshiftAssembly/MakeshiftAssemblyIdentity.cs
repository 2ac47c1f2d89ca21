/*
 * Stores on a view, through Revit extensible storage, the unique id of the element the view was
 * made for, and reads it back. PersistOn gets or creates the schema and writes its one string
 * field; GetPersisted only looks the schema up, so reading never creates a schema.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.ExtensibleStorageUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    /// <summary>
    /// The element a free detail view was made for (its unique id), stored on the view, so that
    /// the views of a host are found again.
    /// </summary>
    public class MakeshiftAssemblyIdentity
    {
        public MakeshiftAssemblyIdentity(string uid)
        {
            Uid = uid;
        }

        public string Uid { get; }

        public void PersistOn(Element view)
        {
            var schema = MakeshiftAssemblyIdentityPersistance.GetOrCreateSchema();
            var entity = new Entity(schema);
            entity.Set(MakeshiftAssemblyIdentityPersistance.FieldName, Uid);
            // SetEntity replaces any entity of this schema already on the view, so a view holds
            // one host id at most.
            view.SetEntity(entity);
        }

        /// <summary>Null when the view holds none.</summary>
        public static MakeshiftAssemblyIdentity GetPersisted(Element view)
        {
            var schema = Schema.Lookup(MakeshiftAssemblyIdentityPersistance.SchemaGuid);
            var entity = schema == null ? null : view.GetEntity(schema);
            // A document where nothing was persisted has no schema, so every view there gives
            // null.
            if (entity == null || !entity.IsValid())
                return null;
            var uid = entity.Get<string>(MakeshiftAssemblyIdentityPersistance.FieldName);
            // An empty stored id counts as none.
            return string.IsNullOrEmpty(uid) ? null : new MakeshiftAssemblyIdentity(uid);
        }
    }

    public static class MakeshiftAssemblyIdentityPersistance
    {
        public static readonly Guid SchemaGuid = new Guid("5B0E6F3C-2D47-4E1A-9C61-7A8D2F4B1E90");

        public static string FieldName => "HostUid";

        public static Schema GetOrCreateSchema()
        {
            // The same GUID and field name are used to write and read, so changing either leaves
            // ids saved earlier unread.
            return Schema.Lookup(SchemaGuid) ?? SchemaUtils.CreateSchemaPublicString("MakeshiftAssemblyIdentity", SchemaGuid, FieldName);
        }
    }
}
