using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    /// <summary>
    /// Sort mark helpers shared by the frame element, detail and part sort markers.
    /// </summary>
    public static class FramingSortMarkUtils
    {
        /// <summary>
        /// What the frame elements are sort marked by; each names its sort mark configuration file.
        /// </summary>
        public enum FrameSortType
        {
            ById,
            ByMark,
            ByAssemblyName
        }

        /// <summary>
        /// Writes the mark of the member's frame host to its "FM HostMemberSortMark", which the sort
        /// mark configurations group and name the members by.
        /// </summary>
        public static void SetHostMemberSortMark(string hostMark, Element member)
        {
            member.SetParameterValue("FM HostMemberSortMark", hostMark ?? string.Empty);
        }
    }
}
