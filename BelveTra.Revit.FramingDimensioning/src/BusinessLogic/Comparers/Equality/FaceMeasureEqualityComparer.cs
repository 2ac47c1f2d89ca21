/*
 * Compares face measures in three steps: by segment count, then by the length of the Left-to-Right
 * line within a tolerance, and finally by passing both lines to a LineOnPlanesEqualityComparer
 * built from the first measure's width and length planes.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class FaceMeasureEqualityComparer : IEqualityComparer<FaceMeasureBase>
    {
        private IEqualityComparer<double> _doubleEqualityComparer;
        public FaceMeasureEqualityComparer()
        {
            _doubleEqualityComparer = new DoubleEqualityComparerWithTolerance();
        }
        public bool Equals(FaceMeasureBase measure1, FaceMeasureBase measure2)
        {
            if (measure1.Count != measure2.Count)
            {
                return false;
            }

            // Left and Right must be far enough apart for Line.CreateBound to build a line.
            Line measuredLine = Line.CreateBound(measure1.Left, measure1.Right);
            Line measuredLineOther = Line.CreateBound(measure2.Left, measure2.Right);
            if (!_doubleEqualityComparer.Equals(measuredLine.Length, measuredLineOther.Length))
            {
                return false;
            }
            // Only measure1's planes are used, so swapping the arguments can change the result
            // when the two measures lie on different planes.
            var lineOnPlanesEqualityComparer = new LineOnPlanesEqualityComparer(new[] { measure1.WidthPlane, measure1.LengthPlane
            });
            return lineOnPlanesEqualityComparer.Equals(measuredLine, measuredLineOther);
        }

        public int GetHashCode(FaceMeasureBase measure)
        {
            // Only Count is hashed, because Equals does not compare directions and compares
            // lengths within a tolerance.
            return measure.Count.GetHashCode();
        }
    }
}
