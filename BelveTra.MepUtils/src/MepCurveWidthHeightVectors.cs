using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.MepUtils
{
    /// <summary>
    /// The width and height directions of a rectangular run's cross-section.
    /// </summary>
    public class MepCurveWHVectors
    {
        public XYZ WidthVector;
        public XYZ HeigthVector;

        /// <summary>Points the height vector at the cross-section's height and the offset vector at its width.</summary>
        public void CorrectHeightAndOffsetVectors(ref XYZ heightVector, ref XYZ offsetVector)
        {
            heightVector = HeigthVector;
            offsetVector = WidthVector;
        }
    }

    public static class MepCurveWidthHeightVectors
    {
        /// <summary>
        /// Width and height directions read from the run's first end connector (its X and Y
        /// axes), each turned to point along the positive side of its largest coordinate; null
        /// when the run has no end connector.
        /// </summary>
        public static MepCurveWHVectors GetMepCurveWHVectorsByPositiveDirection(MEPCurve mepCurve)
        {
            var connector = ConnectorUtils.GetConnectors(mepCurve)?.FirstOrDefault(c => c.ConnectorType == ConnectorType.End);
            if (connector == null)
                return null;
            var cs = connector.CoordinateSystem;
            return new MepCurveWHVectors { WidthVector = Positive(cs.BasisX), HeigthVector = Positive(cs.BasisY) };
        }

        private static XYZ Positive(XYZ v)
        {
            double largest = new[] { v.X, v.Y, v.Z }.OrderByDescending(System.Math.Abs).First();
            return largest < 0 ? v.Negate() : v;
        }
    }
}
