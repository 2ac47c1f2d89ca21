/*
 * Records on a mirrored frame host the UniqueId of the host it was copied from, using its own
 * extensible storage schema. Unlike MirrorHostInfoProvider, SetValue does not merge: each save
 * writes only the single original it is given.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Common.Persistance.ExtendedData;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mirror.Persistance
{
    public class MirroredFrameHostInfo
    {
        /// <summary>
        /// UniqueId of the original frame host.
        /// </summary>
        public string OriginalHost;
        public MirroredFrameHostInfo()
        {
        }

        public MirroredFrameHostInfo(string originalHost)
        {
            OriginalHost = originalHost;
        }
    }

    public class MirroredFrameHostInfoSchemaProvider : IProvider<GeneralElementSchema<MirroredFrameHostInfo>>
    {
        public GeneralElementSchema<MirroredFrameHostInfo> Provide()
        {
            var schema = new GeneralElementSchema<MirroredFrameHostInfo>(new System.Guid("608FEDE9-F70B-4B9B-A91B-041099B921A3"),
            "Tools4Revit_Framing_Mirror_Schema",
            "Entity for mirrored frame host tracking",
            "MirrorInfo");

            return schema;
        }
    }

    public class MirroredFrameHostInfoProvider : InfoFromExtendedDataSchemaProvider<MirroredFrameHostInfo>, IValueSetter<Element, MirroredFrameHostInfo>
    {
        public MirroredFrameHostInfoProvider() : base(new MirroredFrameHostInfoSchemaProvider()) { }

        public bool SetValue(Element element, MirroredFrameHostInfo info)
        {
            // Written as given; no stored value is read first.
            PersistanceSchemaProvider?.Provide().SaveInfo(element, info);
            return true;
        }

        public bool ClearPersistedData(Element element)
        {
            // Removes this schema's data from the element; true is returned even when no provider
            // is set.
            PersistanceSchemaProvider?.Provide().DeleteAllFrom(element);
            return true;
        }
    }
}
