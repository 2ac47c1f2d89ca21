using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Bounding
{
    /// <summary>
    /// One oriented box around several framing members (for example the king and trimmer studs of
    /// an opening), kept in the frame's directions. Each member keeps its own box too.
    /// </summary>
    public class OrientedBoundingBoxFromElements
    {
        public List<OrientedXYZBox> members = new List<OrientedXYZBox>();
        public OrientedXYZBox mergedBox;
        public string Tag = "";
        public readonly XYZ boxFacingDirection;
        public readonly XYZ boxWidthDirection;
        public readonly XYZ boxTopDirection;

        public OrientedBoundingBoxFromElements(XYZ boxFacingDirection, XYZ boxWidthDirection, XYZ boxTopDirection)
        {
            this.boxFacingDirection = boxFacingDirection;
            this.boxWidthDirection = boxWidthDirection;
            this.boxTopDirection = boxTopDirection;
        }

        /// <summary>
        /// Adds the member's box; the merged box is not recalculated.
        /// </summary>
        public void Add(FamilyInstance beam, bool useEndAlso = false)
        {
            var box = new OrientedBoundingBoxFromElement(beam).GetBox();
            if (box == null) return;
            box.ElemenUid = beam.UniqueId;
            members.Add(box);
        }

        public void Add(List<FamilyInstance> beams, bool useEndAlso = false)
        {
            beams?.Where(x => x != null).ToList().ForEach(x => Add(x, useEndAlso));
            mergedBox = CalculateMergedBox(useEndAlso);
        }

        /// <summary>
        /// The box in the frame directions around all member corners.
        /// </summary>
        protected OrientedXYZBox CalculateMergedBox(bool useEndAlso)
        {
            var points = members.SelectMany(x => x.GetPoints()).ToList();
            if (points.Count == 0) return null;
            return new OrientedXYZBox(points, boxFacingDirection, boxWidthDirection, 0);
        }

        public bool IsIntersecting(Curve curve, bool includeIntersectionsOnEdge = true)
        {
            return mergedBox != null && mergedBox.IsIntersecting(curve, includeIntersectionsOnEdge);
        }

        /// <summary>
        /// With onlyIntersectAtPointOfLines the line must cross the box, touching its edge is not
        /// enough; overlapIfIntersectAtOnlyPointTooBig counts a touch as an overlap.
        /// </summary>
        public bool IsIntersecting(Line line, bool overlapIfIntersectAtOnlyPointTooBig, bool onlyIntersectAtPointOfLines)
        {
            return IsIntersecting(line, overlapIfIntersectAtOnlyPointTooBig && !onlyIntersectAtPointOfLines);
        }

        /// <summary>
        /// Tests the centre line and the four edge lines of a member of the given type placed on
        /// the line.
        /// </summary>
        public bool IsIntersecting(Line line, FamilySymbol fs, XYZ desiredFacingOrienatation, bool includeIntersectionsOnEdge = true)
        {
            try
            {
                OrientedXyzBoxUtils.GetBeamLines(line, fs, desiredFacingOrienatation, out Line l1, out Line l2, out Line l3, out Line l4);
                return OrientedXyzBoxUtils.IsIntersectingBox(mergedBox, line, l1, l2, l3, l4, includeIntersectionsOnEdge);
            }
            catch
            {
                return false;
            }
        }

        public bool IsIntersecting(FamilyInstance beam, bool includeIntersectionsOnEdge = true)
        {
            return IsIntersecting(beam, out bool _, includeIntersectionsOnEdge);
        }

        /// <summary>
        /// True when the member overlaps the box; intersects tells whether its location line itself
        /// crosses the box.
        /// </summary>
        public bool IsIntersecting(FamilyInstance beam, out bool intersects, bool includeIntersectionsOnEdge = true)
        {
            intersects = false;
            try
            {
                var line = beam.GetLocationCurveCurve() as Line;
                if (line == null || mergedBox == null) return false;
                intersects = IsIntersecting(line, includeIntersectionsOnEdge);
                return intersects || IsIntersecting(line, beam.Symbol, beam.FacingOrientation, includeIntersectionsOnEdge);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the member on insertLine hits one of the boxes and can't be fixed. With Move the
        /// line is pushed along the box width to the nearer side of the box it hits (transform is
        /// that move); it can't be fixed when the moved member hits a box again. A line that hits
        /// nothing gives false and a null transform.
        /// </summary>
        public static bool IsIntersectingAndCantFix(bool rotate180, ref Line insertLine, IEnumerable<OrientedBoundingBoxFromElements> boxes, FamilySymbol fs,
            ElementIntersectsBoundingBoxResolveType resolveType, out Transform transform, bool deSplit = false, bool useCurveLine = false)
        {
            transform = null;
            var list = boxes?.Where(x => x?.mergedBox != null).ToList() ?? new List<OrientedBoundingBoxFromElements>();
            var line = insertLine;
            bool Hits(OrientedBoundingBoxFromElements b, Line l) => useCurveLine ? b.IsIntersecting(l, true) : b.IsIntersecting(l, fs, rotate180 ? b.boxFacingDirection.Negate() : b.boxFacingDirection);
            var hit = list.FirstOrDefault(b => Hits(b, line));
            if (hit == null) return false;
            if (resolveType != ElementIntersectsBoundingBoxResolveType.Move) return true;

            BeamOpenClosedFaceUtils.GetFaseSideOffset(fs, out double width, out double depth);
            var w = hit.boxWidthDirection;
            var mid = (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2;
            var boxPoints = hit.mergedBox.GetPoints().Select(p => (p - mid).DotProduct(w)).ToList();
            double toRight = boxPoints.Max() + width, toLeft = boxPoints.Min() - width;
            var move = w * (System.Math.Abs(toRight) <= System.Math.Abs(toLeft) ? toRight : toLeft);
            var moved = line.CreateTransformed(Transform.CreateTranslation(move)) as Line;
            if (list.Any(b => Hits(b, moved))) return true;
            insertLine = moved;
            transform = Transform.CreateTranslation(move);
            return false;
        }

        public static bool IsIntersectingAndCantFix(bool rotate180, ref Line insertLine, IEnumerable<OrientedBoundingBoxFromElements> boxes, FamilySymbol fs,
            ElementIntersectsBoundingBoxResolveType resolveType, bool deSplit = false, bool useCurveLine = false)
        {
            return IsIntersectingAndCantFix(rotate180, ref insertLine, boxes, fs, resolveType, out Transform _, deSplit, useCurveLine);
        }
    }
}
