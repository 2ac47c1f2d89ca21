/*
 * Supplies IComparer and IEqualityComparer implementations over Revit points, curves, edges, faces
 * and elements. Most ordering comparers reduce each item to one point, such as a curve midpoint, a
 * location point or a tuple's point, and pass it to XYZ_ByDirectionComparer, which puts x first
 * when y lies further along a chosen direction. The multiple-direction and triple-direction
 * comparers chain such tests and fall back to the next direction when points tie along the current
 * one. The equality comparers match points, vectors or lines within a tolerance and pair that with
 * a hash. The ordering comparers catch any exception and report the pair as equal (0).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry.Comparers
{

    /// <summary>
    /// Orders curves by whichever endpoint comes first along the primary direction and breaks ties
    /// by curve midpoints along the secondary direction.
    /// </summary>
    public class CurveByMultipleDirectionComparerByNearestEndPoint : IComparer<Curve>
    {
        private XYZ _direction;

        private XYZ _secondaryDirection;


        public CurveByMultipleDirectionComparerByNearestEndPoint(XYZ direction, XYZ secondaryDirection, Document doc)
        {
            _direction = direction;
            _secondaryDirection = secondaryDirection;
        }

        public int Compare(Curve x, Curve y)
        {
            try
            {
                var comparerByDirection = new XYZ_ByDirectionComparer(_direction);

                var xs = new List<XYZ> { CurveUtils.GetEndPoint(x, 0), CurveUtils.GetEndPoint(x, 1)};
                var ys = new List<XYZ> { CurveUtils.GetEndPoint(y, 0), CurveUtils.GetEndPoint(y, 1) };

                // After sorting, First() is the endpoint lying earliest along _direction, so a
                // curve running against the direction is measured from its end point.
                xs.Sort(comparerByDirection);
                ys.Sort(comparerByDirection);

                var r = comparerByDirection.Compare(xs.First(), ys.First());

                // A tie means the leading endpoints coincide or differ only across _direction,
                // e.g. (0,0,0) and (0,4,0) with direction (1,0,0); the midpoints then decide along
                // _secondaryDirection.
                if (r == 0)
                {
                    var comparerBySecDirection = new XYZ_ByDirectionComparer(_secondaryDirection);
                    return comparerBySecDirection.Compare(CurveUtils.GetMiddlePointOfCurve(x), CurveUtils.GetMiddlePointOfCurve(y));
                    
                }

                return r;
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders edges by the midpoints of their curves along one direction.
    /// </summary>
    public class EdgeByDirectionComparer : IComparer<Edge>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        private Transform t = null;
        public EdgeByDirectionComparer(XYZ direction, Document doc, Transform t = null)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
            this.t = t;
        }

        public int Compare(Edge x, Edge y)
        {
            try
            {
                // With a transform, both midpoints are mapped by t.OfPoint first, so the direction
                // applies in the transform's target coordinates.
                if (t == null)
                    return _xyzComparer.Compare(x.AsCurve().GetMiddlePointOfCurve(), y.AsCurve().GetMiddlePointOfCurve());

                return _xyzComparer.Compare(t.OfPoint( x.AsCurve().GetMiddlePointOfCurve()), t.OfPoint(y.AsCurve().GetMiddlePointOfCurve()));
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders edges that each carry their own transform, comparing their midpoints along three
    /// directions in turn.
    /// </summary>
    public class EdgeAndTransfomByTripleDirectionComparer : IComparer<EdgeAndTransfom>
    {
        private XYZ_ByTripleDirectionComparer _xyzComparer;

        public EdgeAndTransfomByTripleDirectionComparer(XYZ direction, XYZ secondaryDirection, XYZ thirdDirection)
        {

            _xyzComparer = new XYZ_ByTripleDirectionComparer(direction, secondaryDirection, thirdDirection, null);
        }

        public int Compare(EdgeAndTransfom x, EdgeAndTransfom y)
        {
            try
            {
                var p1 = x.Edge.AsCurve().GetMiddlePointOfCurve();
                var p2 = y.Edge.AsCurve().GetMiddlePointOfCurve();

                // Each midpoint goes through its own item's transform; a null T leaves the point
                // as stored.
                if (x.T != null)
                    p1 = x.T.OfPoint(p1);

                if (y.T != null)
                    p2 = y.T.OfPoint(p2);

                return _xyzComparer.Compare(p1, p2);
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders elements by their location points along one direction.
    /// </summary>
    public class ElementByLocationPointComparer : IComparer<Element>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public ElementByLocationPointComparer(XYZ direction)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(Element x, Element y)
        {
            try
            {
                return _xyzComparer.Compare(x.GetLocationPoint().Point, y.GetLocationPoint().Point);
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders elements by their location curves, delegating the comparison to
    /// CurveByDirectionComparer.
    /// </summary>
    public class ElementByLocationLineComparer : IComparer<Element>
    {
        private CurveByDirectionComparer _xyzComparer;

        public ElementByLocationLineComparer(XYZ direction)
        {
            _xyzComparer = new CurveByDirectionComparer(direction, false);

        }

        public int Compare(Element x, Element y)
        {
            try
            {
                return _xyzComparer.Compare(x.GetLocationCurveCurve(), y.GetLocationCurveCurve());
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Treats two lines as equal when their endpoints match pairwise in either order, so a line and
    /// its reversal are equal.
    /// </summary>
    public class IgnoreDirectionLineEqualityComparer : IEqualityComparer<Line>
    {
        private readonly int _precision;
        private readonly double _tolerance;

        private IEqualityComparer<XYZ> _pointEqualityComparer;


        /// <summary>
        /// The default precision 4 builds a PointEqualityComparer(4) for the endpoint checks.
        /// </summary>
        public IgnoreDirectionLineEqualityComparer() : this(4)
        {
        }

        public IgnoreDirectionLineEqualityComparer(int precision) : this(precision, new PointEqualityComparer(precision))
        {
        }

        public IgnoreDirectionLineEqualityComparer(int precision, IEqualityComparer<XYZ> pointEqualityComparer)
        {
            _precision = precision;
            _tolerance = Math.Pow(10, -_precision);

            _pointEqualityComparer = pointEqualityComparer;
        }


        #region Implementation of IEqualityComparer<in Line>

        public bool Equals(Line line1, Line line2)
        {
            var p11 = line1.GetEndPoint(0);
            var p12 = line1.GetEndPoint(1);

            var p21 = line2.GetEndPoint(0);
            var p22 = line2.GetEndPoint(1);

            return _pointEqualityComparer.Equals(p11, p21) && _pointEqualityComparer.Equals(p12, p22) ||
                   _pointEqualityComparer.Equals(p11, p22) && _pointEqualityComparer.Equals(p12, p21);
        }

        public int GetHashCode(Line line)
        {
            // A bitwise OR of the two endpoint hashes does not depend on their order, so a line
            // and its reversal, which Equals accepts, get the same hash.
            return _pointEqualityComparer.GetHashCode(line.GetEndPoint(0)) |
                   _pointEqualityComparer.GetHashCode(line.GetEndPoint(1));
        }
        #endregion
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders lines by their midpoints along one direction.
    /// </summary>
    public class LineByDirectionComparer : IComparer<Line>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public LineByDirectionComparer(XYZ direction, Document doc = null)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(Line x, Line y)
        {
            try
            {
                return _xyzComparer.Compare(x.GetMiddlePointOfCurve(), y.GetMiddlePointOfCurve());
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders model curves by the midpoints of their geometry curves.
    /// </summary>
    public class ModelCurveByDirectionComparer : IComparer<ModelCurve>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public ModelCurveByDirectionComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(ModelCurve x, ModelCurve y)
        {
            try
            {
                return _xyzComparer.Compare(x.GeometryCurve.GetMiddlePointOfCurve(),
                                            y.GeometryCurve.GetMiddlePointOfCurve());
            }
            catch
            {
                return 0;
            }
        }
    }
    /// <summary>
    /// Orders elements by the midpoints of their location curves; any exception while reading a
    /// curve makes the pair compare as 0.
    /// </summary>
    public class FIByDirectionComparer : IComparer<Element>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public FIByDirectionComparer(XYZ direction)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(Element x, Element y)
        {
            try
            {
                return _xyzComparer.Compare(x.GetLocationCurveCurve().GetMiddlePointOfCurve(),
                                            y.GetLocationCurveCurve().GetMiddlePointOfCurve());
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders model lines by the midpoints of their geometry curves.
    /// </summary>
    public class ModelLineByDirectionComparer : IComparer<ModelLine>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public ModelLineByDirectionComparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(ModelLine x, ModelLine y)
        {
            try
            {
                return _xyzComparer.Compare(x.GeometryCurve.GetMiddlePointOfCurve(), y.GeometryCurve.GetMiddlePointOfCurve());
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders planar faces by where their origins project onto a line through the origin along the
    /// direction.
    /// </summary>
    public class PlannarFaceByDirectionComparer : IComparer<PlanarFace>
    {
        private XYZ _direction;
        private Line _tstLine;
        public PlannarFaceByDirectionComparer(XYZ direction, Document doc, Transform t = null)
        {
            _direction = direction;

            // The direction is brought into the face's local coordinates through the inverse
            // transform, and the projection line follows that direction.
            if (t != null)
                _direction = t.Inverse.OfVector(_direction);

            _tstLine = LineUtils.NewLineUnbound(XYZ.Zero, _direction);
        }

        public int Compare(PlanarFace x, PlanarFace y)
        {
            try
            {
                // Projection drops the part of each origin that lies across the direction, so
                // faces offset only sideways project to the same point and compare as 0.
                var p1 = _tstLine.GetPointProjected(x.Origin);
                var p2 = _tstLine.GetPointProjected(y.Origin);

                var v = VectorUtils.GetVector(p1, p2);

                // Equal projected origins give 0; otherwise -1 when the vector from x to y points
                // with the stored direction and 1 when it points against it.
                if (p1.IsAlmostEqualTo(p2))
                    return 0;

                if (v.DotProduct(_direction) > 0)
                    return -1;
                
                return 1;
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Orders PointAndItem entries by their Point alone.
    /// </summary>
    public class PointAndEdgeDirectionComaparer : IComparer<PointAndItem>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public PointAndEdgeDirectionComaparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(PointAndItem x, PointAndItem y)
        {
            try
            {
                return _xyzComparer.Compare(x.Point, y.Point);
            }
            catch
            {
                return 0;
            }
        }
    }
    /// <summary>
    /// Orders point-and-face tuples by the point; the face plays no part.
    /// </summary>
    public class PointAndElementComaparer : IComparer<Tuple<XYZ, Face>>
    {
        private XYZ_ByDirectionComparer _xyzComparer;

        public PointAndElementComaparer(XYZ direction, Document doc)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(Tuple<XYZ, Face> x, Tuple<XYZ, Face> y)
        {
            try
            {
                return _xyzComparer.Compare(x.Item1, y.Item1);
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Orders tuples by Item1 along the direction and ignores Item2, so tuples with equal points
    /// compare as 0 whatever their second item.
    /// </summary>
    public class PointAndTComparer<T> : IComparer<Tuple<XYZ, T>>
    {
        private XYZ_ByDirectionComparer _xyzComparer;


        public PointAndTComparer(XYZ direction)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(Tuple<XYZ, T> x, Tuple<XYZ, T> y)
        {
            try
            {
                return _xyzComparer.Compare(x.Item1, y.Item1);
            }
            catch
            {
                return 0;
            }
        }
    }
}

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Tests point equality within a fixed 0.0001 tolerance and hashes each coordinate with a
    /// DoubleEqualityComparerWithTolerance built from precision.
    /// </summary>
    public class PointEqualityComparer : IEqualityComparer<XYZ>
    {
        private readonly int _precision;
        private readonly double _tolerance;

        private DoubleEqualityComparerWithTolerance _doubleEqualityComparer;


        public PointEqualityComparer() : this(4)
        {
        }

        public PointEqualityComparer(int precision)
        {
            _precision = precision;
            _tolerance = Math.Pow(10, -_precision);

            _doubleEqualityComparer = new DoubleEqualityComparerWithTolerance(_precision);
        }

        #region Implementation of IEqualityComparer<in XYZ>

        public bool Equals(XYZ x, XYZ y)
        {
            return PointUtils.IsTwoPointsEqualByDoubleComparison(x, y, 0.0001);
        }

        public int GetHashCode(XYZ point)
        {
            // The coordinate hashes are combined by XOR, so points whose coordinates are
            // permutations of each other, e.g. (1,2,3) and (3,2,1), share a hash.
            return _doubleEqualityComparer.GetHashCode(point.X) ^
                   _doubleEqualityComparer.GetHashCode(point.Y) ^
                   _doubleEqualityComparer.GetHashCode(point.Z);
        }
        #endregion
    }

}

namespace BelveTra.Geometry.Comparers
{
    /* //Сравнение векторов по направлению
     * 
     */
    public class XYZ_ByDirectionComparer : IComparer<XYZ>
    {
        private  readonly XYZ _direction;
        private  readonly Line _tstLine;

        public XYZ_ByDirectionComparer(XYZ direction)
        {
            _direction = direction;
            _tstLine = LineUtils.NewLineUnbound(XYZ.Zero,direction);
        }

        /// <summary>
        /// Only the direction of y - x matters: its unit vector is dotted with _direction, and a
        /// positive result puts x first (-1). With direction (1,0,0), x = (0,0,0) and y = (2,5,0),
        /// the dot is 2/√29 &gt; 0 and the result is -1; swapping x and y gives 1.
        /// </summary>
        public int Compare(XYZ x, XYZ y)
        {
            try
            {
                var n = new XYZ(y.X - x.X, y.Y - x.Y, y.Z - x.Z).Normalize();
                // Coincident points leave no direction to test, so they compare as equal.
                if(VectorUtils.IsZero(n))
                    return 0;
                var dotProduct = n.DotProduct(_direction);
                // Points offset only across _direction also compare as equal, e.g. (0,0,0) and
                // (0,5,0) with direction (1,0,0).
                if (DoubleUtilities.IsZero(dotProduct))
                    return 0;
                if (dotProduct > 0) return -1;
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// True when Compare returns 1, that is, when x lies further along the direction than y.
        /// </summary>
        public bool IsGreater(XYZ x, XYZ y)
        {
            return Compare(x, y) == 1.0;
        }
    }

    //Сравнение векторов по направлению
    /* Для векторов одного направления производится сравнение по secondaryDirection
     * 
     */
    public class XYZ_ByMultipleDirectionComparer : IComparer<XYZ>
    {
        /// <summary>
        /// Exposes the primary direction to code in this assembly.
        /// </summary>
        internal  XYZ Direction
        {
            get { return _direction; }
        }

        private  readonly XYZ _direction;
        private  readonly Line _tstLine;
        private readonly XYZ_ByDirectionComparer secondaryComaprer;
        public XYZ_ByMultipleDirectionComparer(XYZ direction, XYZ secondaryDirection, Document doc = null)
        {
            _direction = direction;
            _tstLine = LineUtils.NewLineUnbound(XYZ.Zero, direction);
            secondaryComaprer = new XYZ_ByDirectionComparer(secondaryDirection);
        }

        /// <summary>
        /// Runs the same test as XYZ_ByDirectionComparer, but coincident points and points level
        /// along _direction go to the secondary comparer instead of returning 0. With direction
        /// (1,0,0) and secondary (0,1,0), x = (0,0,0) and y = (0,3,0) tie on X, and the secondary
        /// test returns -1.
        /// </summary>
        public int Compare(XYZ x, XYZ y)
        {
            try
            {
                var n = new XYZ(y.X - x.X, y.Y - x.Y, y.Z - x.Z).Normalize();
                if (VectorUtils.IsZero(n))
                    return secondaryComaprer.Compare(x, y);
                var dotProduct = n.DotProduct(_direction);
                if (DoubleUtilities.IsZero(dotProduct))
                    return secondaryComaprer.Compare(x, y);
                if (dotProduct > 0) return -1;
                return 1;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Orders points along the first direction, then breaks ties along the second and then the
    /// third, by handing ties to an XYZ_ByMultipleDirectionComparer built from the last two.
    /// </summary>
    public class XYZ_ByTripleDirectionComparer : IComparer<XYZ>
    {
        private readonly XYZ _direction;
        private readonly Line _tstLine;
        private readonly XYZ_ByMultipleDirectionComparer secondaryComaprer;
        public XYZ_ByTripleDirectionComparer(XYZ direction, XYZ secondaryDirection, XYZ thirdDirection, Document doc = null)
        {
            _direction = direction;
            _tstLine = LineUtils.NewLineUnbound(XYZ.Zero, direction);
            secondaryComaprer = new XYZ_ByMultipleDirectionComparer(secondaryDirection, thirdDirection, doc);
        }

        public int Compare(XYZ x, XYZ y)
        {
            try
            {
                var n = new XYZ(y.X - x.X, y.Y - x.Y, y.Z - x.Z).Normalize();
                if (VectorUtils.IsZero(n))
                    return secondaryComaprer.Compare(x, y);
                var dotProduct = n.DotProduct(_direction);
                if (DoubleUtilities.IsZero(dotProduct))
                    return secondaryComaprer.Compare(x, y);
                if (dotProduct > 0) return -1;
                return 1;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Non-generic comparer that reports 0 for points within IsAlmostEqualTo's tolerance and 1 for
    /// any other pair, whichever order the arguments come in; arguments that are not XYZ throw
    /// InvalidCastException at the casts.
    /// </summary>
    public class XYZComparer : System.Collections.IComparer
    {
        int System.Collections.IComparer.Compare(object a, object b)
        {
            var c1 = (XYZ)a;
            var c2 = (XYZ)b;
            if (c1.IsAlmostEqualTo(c2))
                return 0;
            else
                return 1;
        }
    }

    /// <summary>
    /// Wraps a point so it can be compared and tested for equality within IsAlmostEqualTo's
    /// tolerance; CompareTo gives only 0 or 1.
    /// </summary>
    public class MyXYZ : System.IComparable, System.Collections.IEqualityComparer
    {
        public XYZ point;

        public MyXYZ(XYZ _point)
        {
            point = _point;
        }

        public int CompareTo(object obj)
        {
            var p2 = (MyXYZ)obj;
            if (p2.point.IsAlmostEqualTo(point))
                return 0;
            else
                return 1;
        }
        #region IEqualityComparer Members

        bool System.Collections.IEqualityComparer.Equals(object b1, object b2)
        {
            // The as casts give null for arguments that are not MyXYZ, and reading point from null
            // then throws NullReferenceException.
            var MyXYZObject1 = b1 as MyXYZ;
            var MyXYZObject2 = b2 as MyXYZ;
            if (MyXYZObject1.point.IsAlmostEqualTo(MyXYZObject2.point))
                return true;
            else
                return false;
        }

        int System.Collections.IEqualityComparer.GetHashCode(object bx)
        {
            // Every point hashes alike, so points equal within tolerance always share a bucket.
            return 0;
        }

        #endregion

    }

    /// <summary>
    /// Tests equality within IsAlmostEqualTo's tolerance; the constant hash puts every point in one
    /// bucket, so each hashed lookup compares against every stored point.
    /// </summary>
    public class XYZIEqualityComparer : IEqualityComparer<XYZ>
    {
        public bool Equals(XYZ b1, XYZ b2)
        {
            if (b1.IsAlmostEqualTo(b2))
                return true;
            else
                return false;
        }

        public int GetHashCode(XYZ bx)
        {
            return 0;
        }
    }

    /// <summary>
    /// Orders two points with OrderPointsByArcCentroid using the stored centroid, normal and
    /// direction; null sorts before any point.
    /// </summary>
    public class XYZ_ByCentroidComparer : IComparer<XYZ>
    {
        private readonly XYZ _direction;
        private readonly XYZ _centroid;
        private readonly XYZ _n;

        public XYZ_ByCentroidComparer(XYZ centroid, XYZ normal, XYZ direction)
        {
            _centroid = centroid;
            _n = normal;
            _direction = direction;
        }

        public int Compare(XYZ x, XYZ y)
        {
            try
            {
                if (x == null && y == null)
                    return 0;

                if (x == null && y != null)
                    return -1;

                if (x != null && y == null)
                    return 1;


                // Points within 0.0001 of each other compare as equal before any ordering is
                // tried.
                if (PointExtensions.ArePointsEqual(x, y, 0.0001))
                    return 0;

                var pts = new List<XYZ> {x, y}.OrderPointsByArcCentroid(_centroid, _n, _direction);

                // If y is second after ordering the pair, x comes first and the result is -1;
                // otherwise y was placed first and the result is 1.
                if (PointExtensions.ArePointsEqual(pts[1], y, 0.0001)) return -1;
                else return 1;
            }
            catch
            { return 0; }
        }
    }

    /// <summary>
    /// Tests point equality within 0.0001 and hashes the point's text, with each coordinate rounded
    /// to four decimals.
    /// </summary>
    public class XYZEqualityComparer : IEqualityComparer<XYZ>
    {
        public bool Equals(XYZ b1, XYZ b2)
        {
            return PointUtils.IsTwoPointsEqualByDoubleComparison(b1, b2, 0.0001);
        }


        public int GetHashCode(XYZ bx)
        {
            return PointString(bx).GetHashCode();
        }
        public static String PointString(XYZ p)
        {
            // For (1.23456, 2, 3) this yields "(1.2346,2,3)"; number formatting follows the
            // current culture.
            return string.Format("({0},{1},{2})",
                                 RealString(p.X),
                                 RealString(p.Y),
                                 RealString(p.Z));
        }

        public static String RealString(double a)
        {
            return a.ToString("0.####");
        }
    }

    /// <summary>
    /// Tests vector equality within 0.0001, either with matching direction or, when anyDirection is
    /// set, through IsVectorsEqualAnySideByPointCompare.
    /// </summary>
    public class VectorsEqualityComparer : IEqualityComparer<XYZ>
    {
        private bool _anyDirection = false;


        public VectorsEqualityComparer(bool anyDirection)
        {
            _anyDirection = anyDirection;
        }

        public bool Equals(XYZ v1, XYZ v2)
        {
            if (_anyDirection)
            {
                return VectorUtils.IsVectorsEqualAnySideByPointCompare(v1, v2, 0.0001);
            }
            else return PointUtils.IsTwoPointsEqualByDoubleComparison(v1, v2, 0.0001);
        }


        public int GetHashCode(XYZ bx)
        {
            return PointString(bx,_anyDirection).GetHashCode();
        }
        /// <summary>
        /// With anyDirection the components are hashed as absolute values, so (1,-2,0) and (-1,2,0)
        /// both become "(1,2,0)" and share a hash.
        /// </summary>
        public static String PointString(XYZ v, bool anyDirection)
        {
            return string.Format("({0},{1},{2})",
                                 RealString(anyDirection ? Math.Abs(v.X) : v.X),
                                 RealString(anyDirection ? Math.Abs(v.Y) : v.Y),
                                 RealString(anyDirection ? Math.Abs(v.Z) : v.Z));
        }

        public static String RealString(double a)
        {
            return a.ToString("0.####");
        }
    }
}
