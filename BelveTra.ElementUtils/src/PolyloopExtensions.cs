using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

namespace BelveTra.ElementUtils
{
    public static class PolyloopExtensions
    {
        /// <summary>
        /// The area of a plane loop: half the length of the sum of the cross products of its
        /// successive points.
        /// </summary>
        public static double ComputeArea(this Polyloop polyloop)
        {
            IList<XYZ> points = polyloop.GetPoints();
            XYZ sum = XYZ.Zero;
            for (int i = 0; i < points.Count; i++)
                sum += points[i].CrossProduct(points[(i + 1) % points.Count]);
            return sum.GetLength() / 2;
        }
    }
}
