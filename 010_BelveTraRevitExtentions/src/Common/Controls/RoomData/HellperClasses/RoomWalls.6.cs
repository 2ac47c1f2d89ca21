using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    /// <summary>
    /// The room's boundary as the insertion rules walk it: its outer loop, and the part of it that
    /// runs along one wall.
    /// </summary>
    public partial class RoomWalls
    {
        /// <summary>The segments of the room's outer boundary loop, in order; empty when it has none.</summary>
        public static List<BoundarySegment> GetBoundarySegments(SpatialElement spatialElement)
        {
            var loops = spatialElement?.GetBoundarySegments(new SpatialElementBoundaryOptions());
            return loops == null || loops.Count == 0 ? new List<BoundarySegment>() : loops[0].ToList();
        }

        /// <summary>The room's boundary curves that the wall makes (all of them without a wall).</summary>
        public static List<Curve> GetBoundaryCurves(SpatialElement spatialElement, Wall wall = null)
        {
            return GetBoundarySegments(spatialElement).Where(s => wall == null || s.ElementId == wall.Id)
                .Select(s => s.GetCurve()).ToList();
        }

        /// <summary>
        /// One line over all the room's boundary pieces along the wall, from the first end to the
        /// last along the first piece's direction; null when the wall does not bound the room.
        /// </summary>
        public static Line GetBoundaryLineFull(SpatialElement spatialElement, Wall wall)
        {
            var lines = GetBoundaryCurves(spatialElement, wall).OfType<Line>().ToList();
            if (lines.Count == 0)
                return null;
            var origin = lines[0].GetEndPoint(0);
            var direction = lines[0].Direction;
            var ends = lines.SelectMany(l => new[] { l.GetEndPoint(0), l.GetEndPoint(1) })
                .OrderBy(p => (p - origin).DotProduct(direction)).ToList();
            return Line.CreateBound(ends.First(), ends.Last());
        }
    }
}
