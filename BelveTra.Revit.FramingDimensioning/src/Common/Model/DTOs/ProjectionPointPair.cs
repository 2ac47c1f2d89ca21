/*
 * Pairs a point with its projected counterpart; both are settable and start null with the
 * parameterless constructor.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.Common.Model.DTOs
{
    public class ProjectionPointPair
    {
        public ProjectionPointPair()
        {

        }

        public ProjectionPointPair(XYZ original, XYZ projected)
        {
            Original = original;
            Projected = projected;
        }

        public XYZ Original { get; set; }
        public XYZ Projected { get; set; }
    }
}
