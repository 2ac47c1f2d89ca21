using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Shapes
{
    /// <summary>
    /// A convex quadrilateral given by its corners in order, all in one plane.
    /// </summary>
    public class Rect : IShape
    {
        private readonly XYZ[] _corners;

        public Rect(XYZ p1, XYZ p2, XYZ p3, XYZ p4)
        {
            _corners = new[] { p1, p2, p3, p4 };
        }

        /// <summary>
        /// A point hides behind the rectangle when it lies inside it or on its border, seen along
        /// the rectangle's normal.
        /// </summary>
        public bool IsHiding(XYZ point)
        {
            XYZ normal = (_corners[1] - _corners[0]).CrossProduct(_corners[3] - _corners[0]);
            double sign = 0;
            for (int i = 0; i < 4; i++)
            {
                XYZ a = _corners[i], b = _corners[(i + 1) % 4];
                double side = (b - a).CrossProduct(point - a).DotProduct(normal);
                if (System.Math.Abs(side) < 1e-9)
                {
                    continue;
                }
                if (sign != 0 && System.Math.Sign(side) != System.Math.Sign(sign))
                {
                    return false;
                }
                sign = side;
            }
            return true;
        }

        public IEnumerable<Line> GetEdges()
        {
            for (int i = 0; i < 4; i++)
            {
                XYZ a = _corners[i], b = _corners[(i + 1) % 4];
                if (a.DistanceTo(b) > 1e-9)
                {
                    yield return Line.CreateBound(a, b);
                }
            }
        }

        public IEnumerator<XYZ> GetEnumerator()
        {
            return ((IEnumerable<XYZ>)_corners).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
