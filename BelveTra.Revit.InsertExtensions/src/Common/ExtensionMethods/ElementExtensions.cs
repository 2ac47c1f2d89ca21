/*
 * Returns the curve of an element placed by a LocationCurve, or null for point-located or
 * unlocated elements.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Common.ExtensionMethods
{
    public static class ElementExtensions
    {
        public static Curve GetLocationCurve(this Element element)
        {
            LocationCurve lc = element.Location as LocationCurve;
            return lc?.Curve;
        }
    }
}
