using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.ElementUtils.ExtensibleStorageUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// What a frame member carries: the host it frames (FrameUID), the opening it belongs to, its
    /// own stud UID and a snapshot of its parameters. Kept on the element in extensible storage.
    /// </summary>
    public partial class StudInfo
    {
        private static readonly Guid _schemaGuid = new Guid("72b8c0cb-cd06-4ba5-8792-4ca021ccbd8f");
        private const string _schemaName = "BelveTra_FramingStudInfo";

        public string FrameUID { get; set; } = "";
        public string OpeningUID { get; set; } = "";
        public string StudUid { get; set; } = "";
        public ElementPersistedParameters PersistedParameters { get; set; } = new ElementPersistedParameters();

        private static Schema GetOrCreateSchema()
        {
            return Schema.Lookup(_schemaGuid) ?? SchemaUtils.CreateSchemaPublicString(_schemaName, _schemaGuid,
                new[] { nameof(FrameUID), nameof(OpeningUID), nameof(StudUid), nameof(PersistedParameters) });
        }

        /// <summary>
        /// Returns null when the element carries no stud info.
        /// </summary>
        public static StudInfo GetStudInfoFromElement(Element element)
        {
            var entity = element?.GetEntity(GetOrCreateSchema());
            if (entity == null || !entity.IsValid())
                return null;

            var result = new StudInfo
            {
                FrameUID = entity.Get<string>(nameof(FrameUID)) ?? "",
                OpeningUID = entity.Get<string>(nameof(OpeningUID)) ?? "",
                StudUid = entity.Get<string>(nameof(StudUid)) ?? ""
            };
            var parameters = entity.Get<string>(nameof(PersistedParameters));
            if (!string.IsNullOrEmpty(parameters))
            {
                try
                {
                    result.PersistedParameters = (ElementPersistedParameters)Serializer.DeserializeXml(parameters, typeof(ElementPersistedParameters));
                }
                catch { }
            }
            return result;
        }

        public static bool HasStudInfo(Element element)
        {
            return GetStudInfoFromElement(element) != null;
        }

        public static bool HasNoStudInfo(Element element)
        {
            return !HasStudInfo(element);
        }

        /// <summary>
        /// Marks the element as a member of the frame of wallUID, the element being its own stud.
        /// </summary>
        public static void PersistOn(Element element, string wallUID, string openingUID = "")
        {
            new StudInfo { FrameUID = wallUID ?? "", OpeningUID = openingUID ?? "", StudUid = element.UniqueId }.PersistOn(element);
        }

        public void PersistOn(Element element)
        {
            var entity = new Entity(GetOrCreateSchema());
            entity.Set(nameof(FrameUID), FrameUID ?? "");
            entity.Set(nameof(OpeningUID), OpeningUID ?? "");
            entity.Set(nameof(StudUid), StudUid ?? "");
            string parameters = "";
            try
            {
                parameters = PersistedParameters == null ? "" : Serializer.SerializeXml(PersistedParameters);
            }
            catch { }
            entity.Set(nameof(PersistedParameters), parameters);
            element.SetEntity(entity);
        }

        /// <summary>
        /// Stores the element's current parameter map with its stud info.
        /// </summary>
        public static void PersistElementParameters(Element element)
        {
            var studInfo = GetStudInfoFromElement(element);
            if (studInfo == null)
                return;
            studInfo.PersistedParameters = new ElementPersistedParameters(element);
            studInfo.PersistOn(element);
        }

        /// <summary>
        /// True when the element is a frame member that belongs to an opening.
        /// </summary>
        public static bool StudInfoHasOpeningData(Element element)
        {
            var studInfo = GetStudInfoFromElement(element);
            return studInfo != null && !string.IsNullOrEmpty(studInfo.OpeningUID);
        }

        public static void Remove(Element element)
        {
            element?.DeleteEntity(GetOrCreateSchema());
        }
    }
}
