/*
 * Orders curves by their start points (end point index 0) through a point comparer built from one
 * direction; midpoints play no part, and any exception makes Compare return 0.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;


namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Сравнивает кривые по направлению
    /// </summary>
    public class CurveByStartPointDirectionComparer : IComparer<Curve>
    {

        private XYZ_ByDirectionComparer _xyzComparer = null;

        public CurveByStartPointDirectionComparer(XYZ direction)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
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
