/*
 * Stores the two end points of a line as XYZPoint values, taken either from a curve's end points 0
 * and 1 or from two given points, and rebuilds a Revit Line from them.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using BelveTra.Geometry;
    using Autodesk.Revit.DB;

    public class LinePoints
    {
        #region Public fields

        public XYZPoint P0;
        public XYZPoint P1;

        #endregion Public fields

        #region ctors

        public LinePoints()
        {
        }

        public LinePoints(Curve line) : this(CurveUtils.GetEndPoint(line, 0), CurveUtils.GetEndPoint(line, 1))
        {
        }

        public LinePoints(XYZ p0, XYZ p1)
        {
            P0 = new XYZPoint(p0);
            P1 = new XYZPoint(p1);
        }

        #endregion ctors

        #region Methods

        public Autodesk.Revit.DB.Line GetGeometryLine()
        {
            // Any exception, such as one from an unset point, yields null instead of a line.
            try
            {
                return LineUtils.NewLine(P0.XYZ, P1.XYZ, true);
            }
            catch { }

            return null;
        }

        #endregion Methods
    }
}
