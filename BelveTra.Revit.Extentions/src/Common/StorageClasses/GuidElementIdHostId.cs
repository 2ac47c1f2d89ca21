
/*
 * Plain record pairing a GUID string with a host id and an element id, plus an empty constructor.
 */
namespace BelveTra.Revit.Extentions.Common.StorageClasses
{
    public class GuidElementIdHostId
    {
        public string Guid;
        public int HostId;
        public int ElementId;

        public GuidElementIdHostId()
        {
        }

        /// <summary>
        /// The third argument is stored in ElementId.
        /// </summary>
        public GuidElementIdHostId(string guid, int hostId, int ductId)
        {
            Guid = guid;
            HostId = hostId;
            ElementId = ductId;
        }
    }
}
