/*
 * Orders curves by their start points (end point index 0) using a point comparer built from a
 * primary direction, a secondary direction and the document; if anything throws, the pair counts
 * as equal and 0 is returned.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Сравнивает кривые по многим направлениям
    /// </summary>
    public class CurveByMultipleDirectionComparer : IComparer<Curve>
    {

        private XYZ_ByMultipleDirectionComparer _xyzComparer = null;

        public CurveByMultipleDirectionComparer(XYZ direction, XYZ secondaryDirection, Document doc)
        {
            _xyzComparer = new XYZ_ByMultipleDirectionComparer(direction, secondaryDirection, doc);
        }

        public int Compare(Curve x, Curve y)
        {
            try
            {
                return _xyzComparer.Compare(CurveUtils.GetEndPoint(x, 0), CurveUtils.GetEndPoint(y, 0));
            }
            catch { }


            return 0;
        }
    }
}
