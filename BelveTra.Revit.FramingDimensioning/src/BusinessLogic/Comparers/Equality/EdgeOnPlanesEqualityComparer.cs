/*
 * Compares Revit edges through their curves: each edge is turned into a curve with AsCurve, cast
 * to Line and handed to a LineOnPlanesEqualityComparer built from the constructor's planes, for
 * both Equals and GetHashCode.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class EdgeOnPlanesEqualityComparer : IEqualityComparer<Edge>
    {
        private IEqualityComparer<Line> _lineOnPlanesEqualityComparer;
        public EdgeOnPlanesEqualityComparer(IEnumerable<Plane> planes)
        {
            Planes = planes;
            _lineOnPlanesEqualityComparer = new LineOnPlanesEqualityComparer(planes);
        }

        public IEnumerable<Plane> Planes { get; private set; }
        public bool Equals(Edge edge1, Edge edge2)
        {
            // Edges whose curve is not a straight line become null after the cast.
            return _lineOnPlanesEqualityComparer.Equals(edge1.AsCurve() as Line, edge2.AsCurve() as Line);
        }

        public int GetHashCode(Edge edge)
        {
            return _lineOnPlanesEqualityComparer.GetHashCode(edge.AsCurve() as Line);
        }
    }
}
