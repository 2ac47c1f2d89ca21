using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.ExtensibleStorageUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The identity of a framed opening (its UID in the frame data), kept on the opening element in
    /// extensible storage, so a copied opening can be mapped back to the frame data of its original.
    /// </summary>
    public class FrameOpeningidentityInfo
    {
        private static readonly Guid _schemaGuid = new Guid("c5a0f1d2-3b7e-4c61-9a8f-2e4d6b1c7f35");
        private const string _schemaName = "BelveTra_FrameOpeningIdentityInfo";

        public string OpeningUID { get; set; } = "";

        private static Schema GetOrCreateSchema()
        {
            return Schema.Lookup(_schemaGuid) ?? SchemaUtils.CreateSchemaPublicString(_schemaName, _schemaGuid, nameof(OpeningUID));
        }

        /// <summary>
        /// Stores the opening's own unique id on it.
        /// </summary>
        public static void Persist(Element opening)
        {
            if (opening == null) return;
            new FrameOpeningidentityInfo { OpeningUID = opening.UniqueId }.PersistOn(opening);
        }

        /// <summary>
        /// Returns null when the element carries no opening identity.
        /// </summary>
        public static FrameOpeningidentityInfo GetStudInfoFromElement(Element element)
        {
            var entity = element?.GetEntity(GetOrCreateSchema());
            if (entity == null || !entity.IsValid())
                return null;

            return new FrameOpeningidentityInfo { OpeningUID = entity.Get<string>(nameof(OpeningUID)) ?? "" };
        }

        public void PersistOn(Element element)
        {
            var entity = new Entity(GetOrCreateSchema());
            entity.Set(nameof(OpeningUID), OpeningUID ?? "");
            element.SetEntity(entity);
        }
    }
}
