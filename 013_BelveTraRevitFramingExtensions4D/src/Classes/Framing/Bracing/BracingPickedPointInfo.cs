using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    /// <summary>
    /// One end of a brace placed by picking: the member picked, the nearest member the brace line
    /// crosses there and where, and the side of the picked member the brace goes to.
    /// </summary>
    public class BracingPickedPointInfo
    {
        public LineBeamAndSegmentUID PickedSegment { get; set; }
        public BracePickedType PickedSegmentType { get; set; }
        public LineBeamAndSegmentUID ClosestIntersectingSegment { get; set; }
        public BracePickedType ClosestIntersectingSegmentType { get; set; }

        [XmlIgnore]
        public Autodesk.Revit.DB.XYZ IntersectionPoint { get; set; }

        public BelveTra.Revit.Extentions.Serialization.XYZ VerticalStudPickedToSideVector { get; set; }
        public BelveTra.Revit.Extentions.Serialization.XYZ HorizontalPlatePickedToSideVector { get; set; }

        public BracingPickedPointInfo()
        {
        }

        public BracingPickedPointInfo(LineBeamAndSegmentUID pickedSegment)
        {
            PickedSegment = pickedSegment;
        }
    }
}
