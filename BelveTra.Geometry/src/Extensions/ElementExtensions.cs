/*
 * Moves a point-located element by assigning its LocationPoint.
 */
using Autodesk.Revit.DB;
using System.Diagnostics;

namespace BelveTra.Geometry.Extensions
{
    public static class ElementExtensions
    {
        public static bool SetLocationPoint (this Element element, XYZ lp)
        {
            var location = element.Location as LocationPoint;
            try 
            {
                // Elements whose Location is not a LocationPoint, such as curve-based ones, give
                // false without any change.
                if (!(location is null))
                {
                    location.Point = lp;
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // A failed assignment is only written to debug output, and the caller sees false.
                Debug.WriteLine(ex);
            }
            return false;
        }
    }
}
