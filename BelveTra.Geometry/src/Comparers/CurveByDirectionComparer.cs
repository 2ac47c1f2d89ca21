/*
 * Orders Revit curves along a given direction by reducing each curve to one representative point
 * and passing the two points to a point comparer built from that direction.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Geometry.Comparers
{
    /// <summary>
    /// Сравнивает кривые по направлению
    /// </summary>
    public class CurveByDirectionComparer : IComparer<Curve>
    {

        private XYZ_ByDirectionComparer _xyzComparer = null;
        private bool _possibleUnboundCurves = false;

        public CurveByDirectionComparer(XYZ direction, bool possibleUnboundCurves = false)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
            _possibleUnboundCurves = possibleUnboundCurves;
        }

        public int Compare(Curve x, Curve y)
        {
            try
            {
                XYZ pointX = null;
                XYZ pointY = null;

                // An unbound curve gets an arbitrary point from CurveUtils only when the
                // constructor flag is set; otherwise the midpoint helper is used for every curve,
                // bound or not.
                if (_possibleUnboundCurves && !x.IsBound)
                    pointX = CurveUtils.GetAnyPointOfUnboundCurve(x);
                else
                    pointX = CurveUtils.GetMiddlePointOfCurve(x);

                if (_possibleUnboundCurves && !y.IsBound)
                    pointY = CurveUtils.GetAnyPointOfUnboundCurve(y);
                else
                    pointY = CurveUtils.GetMiddlePointOfCurve(y);

                return _xyzComparer.Compare(pointX, pointY);
            }
            catch { }


            // Any exception while picking points or comparing them makes the pair compare as
            // equal.
            return 0;
        }
    }
}
