/*
 * Implements IConnectionChecker as a null object: every overload returns false without reading its
 * arguments, so a caller given this checker never finds a connection.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Model.Base;

namespace BelveTra.Revit.InsertExtensions.Intersections.ConnectionCheckers
{
    public class EmptyConnectionChecker : IConnectionChecker
    {
        public bool HasConnection(Line mainLine, Line otherLine)
        {
            return false;
        }

        public bool HasConnection(Line mainLine, XYZ point)
        {
            return false;
        }

        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, ElementHost otherElementHost)
        {
            return false;
        }

        /// <summary>
        /// Same as the ElementHost overload but takes a Revit Element; also always false.
        /// </summary>
        public bool HasConnectionUnjoined(Line mainLine, Line otherLine, Element otherElement)
        {
            return false;
        }
    }
}
