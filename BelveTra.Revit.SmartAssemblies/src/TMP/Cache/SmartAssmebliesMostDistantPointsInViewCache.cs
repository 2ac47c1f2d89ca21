using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.GeometryParsing;

namespace BelveTra.Revit.SmartAssemblies.TMP.Cache
{
    /// <summary>
    /// The corners of all elements of a section view, read once, to find how far the elements
    /// reach in a direction of the view.
    /// </summary>
    public class SmartAssmebliesMostDistantPointsInViewCache
    {
        private readonly List<XYZ> _points;

        public SmartAssmebliesMostDistantPointsInViewCache(List<Element> elements, View view, ElementCutsParser parser)
        {
            _points = elements.Where(x => x != null).SelectMany(x => (parser ?? new ElementCutsParser()).GetPoints(x)).ToList();
        }

        /// <summary>The point of the elements lying farthest along direction; null when they have no geometry.</summary>
        public XYZ GetMostDistantPoint(XYZ direction)
        {
            return _points.OrderByDescending(x => x.DotProduct(direction)).FirstOrDefault();
        }
    }
}
