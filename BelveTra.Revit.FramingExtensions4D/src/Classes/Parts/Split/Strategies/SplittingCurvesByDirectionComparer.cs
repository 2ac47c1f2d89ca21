/*
 * Orders splitting curves by their SplitCurve along a direction given at construction, passing the
 * work to a CurveByDirectionComparer. A null SplittingCurve reaches that comparer as a null curve.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    public class SplittingCurvesByDirectionComparer : IComparer<SplittingCurve>
    {
        readonly CurveByDirectionComparer _innerComparer;

        public SplittingCurvesByDirectionComparer(XYZ direction)
        {
            _innerComparer = new CurveByDirectionComparer(direction, false);
        }
        public int Compare(SplittingCurve x, SplittingCurve y)
        {
            return _innerComparer.Compare(x?.SplitCurve, y?.SplitCurve);
        }
    }
}
