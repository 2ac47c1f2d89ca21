using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge
{
    /// <summary>
    /// A corner whose ridge member could not be placed: the plates of its higher (or lower) side
    /// are taken on to the corner line the ridge would have closed, next to the element that took
    /// the ridge's place.
    /// </summary>
    public class DeleteRidgeReconnectPlatesData
    {
        public CornerRidgeHelper Corner { get; }
        public FamilyInstance DeletingElement { get; }
        public bool ReconnectHigher { get; }
        public Line CornerProfileLine { get; }

        public DeleteRidgeReconnectPlatesData(CornerRidgeHelper corner, FamilyInstance deletingElement, bool reconnectHigher, Line cornerProfileLine)
        {
            Corner = corner;
            DeletingElement = deletingElement;
            ReconnectHigher = reconnectHigher;
            CornerProfileLine = cornerProfileLine;
        }

        /// <summary>
        /// Moves the end of each plate of the side that lies nearer the corner on to the corner
        /// line, along the plate.
        /// </summary>
        public void Reconnect(Document doc)
        {
            var segment = ReconnectHigher ? Corner?.HigherSegment : Corner?.LowerSegment;
            if (segment == null || CornerProfileLine == null)
            {
                return;
            }
            var corner = CornerProfileLine.GetEndPoint(1);
            foreach (var beam in segment.GetAllBeams(doc))
            {
                if (!(beam.Location is LocationCurve location) || !(location.Curve is Line line))
                {
                    continue;
                }
                var p0 = line.GetEndPoint(0);
                var p1 = line.GetEndPoint(1);
                var direction = (p1 - p0).Normalize();
                var unbound = Line.CreateUnbound(p0, direction);
                var onCorner = unbound.Project(corner).XYZPoint;
                location.Curve = p0.DistanceTo(corner) < p1.DistanceTo(corner)
                    ? Line.CreateBound(onCorner, p1)
                    : Line.CreateBound(p0, onCorner);
            }
        }
    }
}
