/*
 * Orders curves along sortDir in place and returns the same list. A chain whose consecutive curves
 * all connect keeps its order and is only flipped when the vector between the midpoints of its
 * first two curves does not point along sortDir. Any other list is sorted with
 * CurveByDirectionComparer.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public static class SortCurvesByVectorEnsureConectability
    {
        public static List<Curve> Sort(List<Curve> curves, XYZ sortDir)
        {
            if (IsCurvesContinualyConnected(curves))
            {
                if (curves.Count > 1)
                {
                    XYZ c1ToC2Vector = VectorUtils.GetVector(CurveUtils.GetMiddlePointOfCurve(curves[0]), CurveUtils.GetMiddlePointOfCurve(curves[1]));
                    if(!VectorUtils.IsVectorPointingToSide(c1ToC2Vector, sortDir))
                    {
                        // Reversing rather than sorting keeps each neighbouring pair adjacent, so
                        // the chain stays connected.
                        curves.Reverse();
                    }
                } 
            }
            else
            {
                CurveByDirectionComparer curveByDirectionComparer = new CurveByDirectionComparer(sortDir, false);
                curves.Sort(curveByDirectionComparer);
            }
            return curves;
        }
        /// <summary>
        /// Lists of zero or one curve count as connected, and Sort then leaves them as they are.
        /// </summary>
        private static bool IsCurvesContinualyConnected(List<Curve> curves)
        {
            for (int i = 0; i < curves.Count - 1; i++)
            {
                if (!CurveUtils.AreConnected(curves[i], curves[i + 1]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
