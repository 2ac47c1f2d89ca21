/*
 * Two dimension points that move together; MoveTo shifts both so the midpoint lands on the target,
 * e.g. (0,0,0)-(2,0,0) moved to (5,0,0) becomes (4,0,0)-(6,0,0). Both points must be set first.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Common.Model.DTOs
{
    public class DimensionPointPair
    {
        public DimensionPointPair()
        {

        }

        public DimensionPointPair(XYZ startPoint, XYZ endPoint)
        {
            EndPoint = endPoint;
            StartPoint = startPoint;
        }

        public XYZ EndPoint { get; set; }
        public XYZ StartPoint { get; set; }
        public XYZ Center => (EndPoint + StartPoint)/2;

        public void MoveTo(XYZ point)
        {
            XYZ vector = point - Center;

            MoveBy(vector);
        }

        public void MoveBy(XYZ vector)
        {
            StartPoint += vector;
            EndPoint += vector;
        }

    }
}
