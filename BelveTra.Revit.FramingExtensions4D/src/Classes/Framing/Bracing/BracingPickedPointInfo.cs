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

        /// <summary>
        /// The two members that meet at this end of the brace, found in the model by their beam
        /// UIDs: the vertical one (the picked member when it is vertical, else the closest
        /// crossing one) and the horizontal one. A member that is gone comes back null.
        /// </summary>
        public void GetCornerBeams(Autodesk.Revit.DB.Document doc, out Autodesk.Revit.DB.FamilyInstance vertical,
            out Autodesk.Revit.DB.FamilyInstance horizontal)
        {
            var picked = BelveTra.ElementUtils.CollectorUtils.GetElement(doc, PickedSegment?.SegmentBeamUID) as Autodesk.Revit.DB.FamilyInstance;
            var crossing = BelveTra.ElementUtils.CollectorUtils.GetElement(doc, ClosestIntersectingSegment?.SegmentBeamUID) as Autodesk.Revit.DB.FamilyInstance;
            vertical = PickedSegmentType == BracePickedType.Vertical ? picked : crossing;
            horizontal = PickedSegmentType == BracePickedType.Vertical ? crossing : picked;
        }
    }
}
