/*
 * A plain data holder: two flags for whether a profile curve joins its neighbours, and two planes
 * at its original end points.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public class ProfileCurvesJoins
    {
        public bool IsThisAndNextConnected;
        public bool IsThisAndPreviousConnected;
        public Plane OriginalStartPointVerticalPlane;
        public Plane OriginalEndPointVerticalPlane;
    }
}
