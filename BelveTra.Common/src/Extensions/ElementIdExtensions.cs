using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Common.Extensions
{
    public static class ElementIdExtensions
    {
        /// <summary>
        /// The wall with this id in the document, or null.
        /// </summary>
        public static Wall GetWall(this ElementId wallId, Document doc)
        {
            return WallUtilities.GetWall(wallId, doc);
        }
    }
}
