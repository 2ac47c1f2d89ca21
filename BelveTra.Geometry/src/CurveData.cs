/*
 * Pairs a curve with an index and a point. The comparer counts two CurveData as equal when their
 * Index values match and ignores Point and Curve.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    public class CurveData
    {
        /// <summary>
        /// Index of Curve
        /// </summary>
        public int Index;
        /// <summary>
        /// Main Grid Conection Point of Curve
        /// </summary>
        public XYZ Point;
        /// <summary>
        /// Curve
        /// </summary>
        public Curve Curve;


        public CurveData()
        {

        }

        public CurveData(int Index, XYZ Point, Curve Curve)
        {
            this.Index = Index;
            this.Point = Point;
            this.Curve = Curve;
        }
    }

    public class CurveDataIndexComparer : IEqualityComparer<CurveData>
    {
        public bool Equals(CurveData x, CurveData y)
        {
            // So Distinct or a HashSet with this comparer keeps only the first entry for each
            // index, even when the curves differ.
            return x.Index.Equals(y.Index);
        }

        public int GetHashCode(CurveData obj)
        {
            return obj.Index.GetHashCode();
        }
    }
}
