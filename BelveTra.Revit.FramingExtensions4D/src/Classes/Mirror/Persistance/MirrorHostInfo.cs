/*
 * Stores on an element, through Revit extensible storage, the UniqueIds of the hosts mirrored from
 * it. MirrorHostInfo is the payload, MirrorHostInfoSchemaProvider defines the schema, and
 * MirrorHostInfoProvider reads the stored value and merges new ids into it before saving.
 */
using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mirror.Persistance
{
    public class MirrorHostInfo
    {
        /// <summary>
        /// Ids are appended without a duplicate check, so mirroring the same host twice lists both
        /// copies.
        /// </summary>
        public List<string> MirroredFromThis = new List<string>();
        public MirrorHostInfo()
        {
        }

        public MirrorHostInfo(string mirroredHostFromThis)
        {
            MirroredFromThis.Add(mirroredHostFromThis);
        }

        public void Add(MirrorHostInfo info)
        {
            // Null info or an empty list leaves the ids unchanged.
            if (info?.MirroredFromThis?.Any() == true)
            {
                MirroredFromThis.AddRange(info.MirroredFromThis);
            }
        }
    }

    public class MirrorHostInfoSchemaProvider : IProvider<GeneralElementSchema<MirrorHostInfo>>
    {
        public GeneralElementSchema<MirrorHostInfo> Provide()
        {
            var schema = new GeneralElementSchema<MirrorHostInfo>(new System.Guid("CBA75DE8-3E05-442D-BF5F-7A9F361FA6F1"),
            "Tools4Revit_Framing_Mirror_Host_Schema",
            "Entity for mirrored frame host tracking",
            "MirrorInfo");

            return schema;
        }
    }

    public class MirrorHostInfoProvider : InfoFromExtendedDataSchemaProvider<MirrorHostInfo>, IValueSetter<Element, MirrorHostInfo>
    {
        public MirrorHostInfoProvider() : base(new MirrorHostInfoSchemaProvider()) { }

        public bool SetValue(Element element, MirrorHostInfo info)
        {
            // Merging keeps earlier links: an element holding [A] that is given [B] is saved with
            // [A, B].
            var existing = Provide(element);
            if (existing != null)
            {
                existing.Add(info);
                info = existing;
            }

            // Skipped when there is no schema provider; the method returns true either way.
            PersistanceSchemaProvider?.Provide().SaveInfo(element, info);
            return true;
        }

        public bool ClearPersistedData(Element element)
        {
            PersistanceSchemaProvider?.Provide().DeleteAllFrom(element);
            return true;
        }
    }
}
