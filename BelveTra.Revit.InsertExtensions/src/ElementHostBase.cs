using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions
{
    /// <summary>
    /// A host of smart details seen as a box: its length, width and height lines through its
    /// center. Length runs along the host's location line, width along its facing, height along
    /// length × (−facing). Sides are named from these lines: left is FacingToLeft, top the height
    /// direction, end the length direction.
    /// </summary>
    public abstract class ElementHostBase
    {
        protected Line _lengthCurve;
        protected Line _widthCurve;
        protected Line _heightCurve;
        protected readonly IEqualityComparer<XYZ> _pointEqualityComparer = new PointEqualityComparer();

        public Line LengthCurve { get => _lengthCurve; protected set => _lengthCurve = value; }

        public Line WidthCurve { get => _widthCurve; protected set => _widthCurve = value; }

        public Line HeightCurve { get => _heightCurve; protected set => _heightCurve = value; }

        public XYZ Center { get; protected set; }

        public double Length => _lengthCurve.Length;

        /// <summary>
        /// Longer than any straight path through the host's box.
        /// </summary>
        public double FaceSearchingDistance => _lengthCurve.Length + _widthCurve.Length + _heightCurve.Length;

        public abstract XYZ FacingToLeft { get; }

        public abstract List<FaceAndTransfom> AllFaces { get; }

        public abstract FaceAndTransfom GetFarestFace(Line searchingLine, out XYZ intersectionPoint);

        public abstract XYZ GetGravityPoint();

        public abstract List<Element> GetElementsInBoundingBox();

        public abstract double GetOldSideOffset(Location insertDirection, double offset);

        /// <summary>
        /// The directions in which the faces of a location are searched from inside the host; the
        /// by-project directions (plan and world up) replace the host's own ones when topByProject.
        /// </summary>
        public IEnumerable<XYZ> GetFaceSearchingDirections(Location location, bool topByProject)
        {
            var left = topByProject ? GetDirectionByProject(Location.LeftByProject) : FacingToLeft;
            var top = topByProject ? XYZ.BasisZ : _heightCurve.Direction;
            var end = _lengthCurve.Direction;
            switch (location)
            {
                case Location.Left: case Location.Back: case Location.StrBeamBackSide: case Location.LeftByProject:
                case Location.FacingLengthSide: case Location.LengthCenterWidthFacingLeft:
                    return new[] { left };
                case Location.Right: case Location.Front: case Location.StrBeamFrontSide: case Location.StrColumnRightBackSide: case Location.RightByProject:
                    return new[] { -left };
                case Location.LeftAndRight: case Location.LeftRightFull:
                    return new[] { left, -left };
                case Location.Top: case Location.Topping: case Location.TopByProject: case Location.FacingWidthSide:
                    return new[] { top };
                case Location.Bottom: case Location.BottomLeft:
                    return new[] { -top };
                case Location.TopAndBottom: case Location.TopBottomFull:
                    return new[] { top, -top };
                case Location.Start:
                    return new[] { -end };
                case Location.End:
                    return new[] { end };
                case Location.StartAndEnd: case Location.StartEndFull:
                    return new[] { -end, end };
                case Location.Exterior:
                    return new[] { -FacingToLeft };
                case Location.Finish:
                    return new[] { FacingToLeft };
                case Location.BH: return new[] { _heightCurve.Direction };
                case Location.TH: return new[] { -_heightCurve.Direction };
                case Location.BTW: return new[] { _widthCurve.Direction };
                case Location.TOW: return new[] { -_widthCurve.Direction };
                case Location.RF: return new[] { _lengthCurve.Direction };
                case Location.LF: return new[] { -_lengthCurve.Direction };
                case Location.SH: return new[] { _heightCurve.Direction, -_heightCurve.Direction };
                case Location.STW: return new[] { -_widthCurve.Direction, _widthCurve.Direction };
                case Location.SF: return new[] { -_lengthCurve.Direction, _lengthCurve.Direction };
            }
            return Enumerable.Empty<XYZ>();
        }

        public IEnumerable<XYZ> GetFaceSearchingDirections(Location location, SDRule rule)
        {
            return GetFaceSearchingDirections(location, rule.DetailSettings.ReverseBeam);
        }

        public IEnumerable<XYZ> GetSearchingDirections(Location location)
        {
            return GetFaceSearchingDirections(location, false);
        }

        /// <summary>
        /// The side a connection direction looks to; for a double direction the side of the given
        /// location.
        /// </summary>
        public XYZ GetFaceSearchingDirection(ConnectionDirection connectionDirection, Location? location = null)
        {
            var directions = GetFaceSearchingDirections(ToLocation(connectionDirection), false).ToList();
            if (location.HasValue && directions.Count > 1)
            {
                var side = GetFaceSearchingDirections(location.Value, false).FirstOrDefault();
                if (side != null && directions.Any(d => d.IsAlmostEqualTo(side)))
                    return side;
            }
            return directions.FirstOrDefault();
        }

        private static Location ToLocation(ConnectionDirection connectionDirection)
        {
            switch (connectionDirection)
            {
                // Mep2Mep and Mep2Mep_Vertical (left) are a vertical fabrication part's two planes,
                // as a vertical MEP run's are right and left.
                case ConnectionDirection.Right: case ConnectionDirection.RightByIntersectionPointBased: case ConnectionDirection.RightByIntersectionPointBasedOwnHosted:
                case ConnectionDirection.Mep2Mep:
                    return Location.Right;
                case ConnectionDirection.LeftAndRight: case ConnectionDirection.LeftAndRightByIntersectionPointBased: case ConnectionDirection.LeftAndRightByIntersectionPointBasedOwnHosted:
                    return Location.LeftAndRight;
                case ConnectionDirection.Top: case ConnectionDirection.TopOwnFaces: case ConnectionDirection.TopOtherFaces:
                case ConnectionDirection.TopByIntersectionPointBased: case ConnectionDirection.TopByIntersectionPointBasedOwnHosted:
                    return Location.Top;
                case ConnectionDirection.Bottom: case ConnectionDirection.BottomOwnFaces: case ConnectionDirection.BottomOtherFaces:
                case ConnectionDirection.BottomByIntersectionPointBased: case ConnectionDirection.BottomByIntersectionPointBasedOwnHosted:
                    return Location.Bottom;
                case ConnectionDirection.TopAndBottom: case ConnectionDirection.TopAndBottomOwnFaces:
                case ConnectionDirection.TopAndBottomByIntersectionPointBased: case ConnectionDirection.TopAndBottomByIntersectionPointBasedOwnHosted:
                    return Location.TopAndBottom;
                case ConnectionDirection.Start: case ConnectionDirection.FreeStart: case ConnectionDirection.EndConnectionStart:
                    return Location.Start;
                case ConnectionDirection.End: case ConnectionDirection.FreeEnd: case ConnectionDirection.EndConnectionEnd:
                    return Location.End;
                case ConnectionDirection.StartAndEnd: case ConnectionDirection.EndConnection: case ConnectionDirection.FreeEndPoint:
                    return Location.StartAndEnd;
            }
            return Location.Left;
        }

        /// <summary>
        /// The host side (left, right, top, bottom, start, end) a vector points to most.
        /// </summary>
        public Location? GetLocationSearch(XYZ direction)
        {
            var sides = new[] { Location.Left, Location.Right, Location.Top, Location.Bottom, Location.Start, Location.End };
            return sides.OrderByDescending(s => GetFaceSearchingDirections(s, false).First().DotProduct(direction)).First();
        }

        /// <summary>
        /// The single side (left, right, top, bottom, start, end) that a search direction looks to.
        /// </summary>
        public Location? GetSingleLocationFormDoubleLocationAndSearchingDirection(XYZ faceSearchingDirection, bool topByProject, Location? searchingDirection)
        {
            var singles = new[] { Location.Left, Location.Right, Location.Top, Location.Bottom, Location.Start, Location.End };
            foreach (var location in singles)
            {
                if (GetFaceSearchingDirections(location, topByProject).Any(d => d.IsAlmostEqualTo(faceSearchingDirection)))
                    return location;
            }
            return searchingDirection;
        }

        /// <summary>
        /// Left and top of the host, as the connection logic uses them.
        /// </summary>
        public XYZ GetTopLeftDirectionConnectionLogic(out XYZ top)
        {
            top = _heightCurve.Direction;
            return FacingToLeft;
        }

        /// <summary>
        /// Plan and world directions: top is up, left is the plan perpendicular on the left of the
        /// length line, right its opposite.
        /// </summary>
        public XYZ GetDirectionByProject(Location location)
        {
            var length = _lengthCurve.Direction;
            var left = length.IsAlmostEqualTo(XYZ.BasisZ) || length.IsAlmostEqualTo(-XYZ.BasisZ)
                ? FacingToLeft
                : XYZ.BasisZ.CrossProduct(length).Normalize();
            switch (location)
            {
                case Location.TopByProject: return XYZ.BasisZ;
                case Location.LeftByProject: return left;
                case Location.RightByProject: return -left;
            }
            return null;
        }

        public IEnumerable<Line> GetDefiningLines()
        {
            return new[] { _lengthCurve, _widthCurve, _heightCurve };
        }

        /// <summary>
        /// The dimension line most parallel to the direction.
        /// </summary>
        public Line GetDimensionLine(XYZ direction)
        {
            return GetDefiningLines().OrderByDescending(l => Math.Abs(l.Direction.DotProduct(direction))).First();
        }

        public Line GetDimensionLine(Location location)
        {
            var direction = GetFaceSearchingDirections(location, false).FirstOrDefault();
            return direction == null ? _lengthCurve : GetDimensionLine(direction);
        }

        public Line GetDimensionLineByProject(Location location)
        {
            var direction = GetFaceSearchingDirections(location, true).FirstOrDefault();
            return direction == null ? _lengthCurve : GetDimensionLine(direction);
        }

        /// <summary>
        /// The plane of the host's box side that the line points to (by its direction), normal out
        /// of the host.
        /// </summary>
        public Plane GetSidePlane(Line line)
        {
            var normal = GetDefiningLines().SelectMany(l => new[] { l.Direction, -l.Direction })
                                           .OrderByDescending(d => d.DotProduct(line.Direction)).First();
            var halfExtent = GetDimensionLine(normal).Length / 2;
            return Plane.CreateByNormalAndOrigin(normal, Center + normal * halfExtent);
        }

        /// <summary>
        /// A line through the point along the direction, long enough to cross the whole host from
        /// behind; the farthest face it meets is the host's face on the direction's side.
        /// </summary>
        public Line GetFaceSearchingLine(XYZ point, XYZ direction)
        {
            return Line.CreateBound(point - direction * FaceSearchingDistance, point + direction * FaceSearchingDistance);
        }

        public IEnumerable<Line> GetFaceSearchingLines(XYZ point, IEnumerable<XYZ> faceSearchingDirections)
        {
            return faceSearchingDirections.Select(d => GetFaceSearchingLine(point, d));
        }
    }
}
