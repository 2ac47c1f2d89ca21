/*
 * Two elements count as equal only when both are non-null and share a UniqueId; any null gives
 * false.
 */
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    public static class ElementCompareUtils
    {
        public static bool IsEqual(Element e1, Element e2)
        {
            if (e1 != null && e2 != null)
                return e1.UniqueId == e2.UniqueId;
            return false;
        }
    }
}
