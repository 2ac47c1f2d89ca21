/*
 * Pairs an offset direction vector with the OffsetSeparately flag; both are fixed once
 * constructed.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class Offset
    {
        public Offset(XYZ direction, bool offsetSeparately)
        {
            Direction = direction;
            OffsetSeparately = offsetSeparately;
        }
        public XYZ Direction { get; private set; }
        public bool OffsetSeparately { get; private set; }
    }
}
