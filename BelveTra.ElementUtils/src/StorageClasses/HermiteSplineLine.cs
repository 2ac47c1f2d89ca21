/*
 * Keeps a Hermite spline as a list of plain XYZPoint control points plus its periodic flag, and
 * can rebuild a Revit HermiteSpline from them. The constructor copies the points out of the
 * spline; GetHermiteSpline turns them back into XYZ values and calls HermiteSpline.Create with the
 * stored flag.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.UI;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;

    public class HermiteSplineLine
    {
        public bool IsPeriodic;
        public List<XYZPoint> ControlPoints; // Closed and non - closed - in closed spline last control vertice should concure with first one (hermite edited back to non - closed).

        public HermiteSplineLine() { }

        public HermiteSplineLine(HermiteSpline hermiteSpline)
        {
            // A null spline or a null point list leaves ControlPoints null and IsPeriodic false.
            if (hermiteSpline != null && hermiteSpline.ControlPoints != null)
            {
                this.IsPeriodic = hermiteSpline.IsPeriodic;
                this.ControlPoints = new List<XYZPoint>();
                foreach (XYZ xyzControlPoint in hermiteSpline.ControlPoints)
                {
                    this.ControlPoints.Add(new XYZPoint(xyzControlPoint));
                }
            }
        }

        private IList<XYZ> GetXYZArray()
        {
            // Stays null when ControlPoints is null, and that null is what is handed to
            // HermiteSpline.Create.
            IList<XYZ> xyzArray = null;
            if (this.ControlPoints != null)
            {
                xyzArray = new List<XYZ>();
                foreach (XYZPoint xyz in this.ControlPoints)
                {
                    xyzArray.Add(new XYZ(xyz.X, xyz.Y, xyz.Z));
                }
            }

            return xyzArray;
        }

        public HermiteSpline GetHermiteSpline(UIApplication uiApp)
        {
            IList<XYZ> xyzArray = this.GetXYZArray();
            return HermiteSpline.Create(xyzArray, this.IsPeriodic);
        }
    }
}
