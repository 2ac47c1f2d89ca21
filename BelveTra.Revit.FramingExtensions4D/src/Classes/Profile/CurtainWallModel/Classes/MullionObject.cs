using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes
{
    /// <summary>
    /// A mullion of a curtain wall with its curve and its role in the facade: frame (outline) or
    /// inner mullion, left side frame, bottom frame, and, for a horizontal inner mullion, whether it
    /// ends on the start or end frame of the wall.
    /// </summary>
    public class MullionObject
    {
        private const double Tolerance = 0.001;

        public Mullion Mullion { get; }

        public ElementId ElementId { get; }

        public ElementId Id => ElementId;

        public Curve LocationCurveCurve { get; set; }

        public double MullionLenght { get; set; }

        public bool isFrame { get; set; }

        public bool isMullion { get; set; }

        public bool LeftSideFrame { get; set; }

        public bool ElementIsBottomFrame { get; set; }

        public bool StartFrame { get; set; }

        public bool EndFrame { get; set; }

        public GridLinesObject LocationCurveGridLinesObject { get; set; }

        public bool ElementIsVertical => LocationCurveCurve != null && Math.Abs(VectorUtils.GetVectorOfCurve(LocationCurveCurve).Z) > 1 - Tolerance;

        public MullionObject(Mullion mullion)
        {
            Mullion = mullion;
            ElementId = mullion.Id;
            LocationCurveCurve = mullion.LocationCurve;
            MullionLenght = LocationCurveCurve?.Length ?? 0;
        }

        public static MullionObject FindMullionById(int id, List<MullionObject> frameMullions, List<MullionObject> insideMullions)
        {
            return (frameMullions ?? new List<MullionObject>()).Concat(insideMullions ?? new List<MullionObject>())
                .FirstOrDefault(x => x?.ElementId?.IntegerValue == id);
        }

        /// <summary>
        /// Joins mullions that lie on one line and touch (the pieces of one grid line between
        /// crossing mullions) into one mullion running over all of them. For inner mullions it also
        /// marks the horizontal ones that end on the wall's start or end frame.
        /// </summary>
        public static void ConnectSameMullionsToOne(ref List<MullionObject> mullions, bool isFrame, UIApplication uiApp, CurtainGridObject curtainGridObject,
            Dictionary<int, MullionObject> contourMullions, Dictionary<int, MullionObject> insideMullions,
            List<GridLinesObject> gridLinesV, List<GridLinesObject> gridLinesU)
        {
            if (mullions == null) return;

            var result = new List<MullionObject>();
            foreach (var mullion in mullions.Where(x => x?.LocationCurveCurve is Line))
            {
                var joined = result.FirstOrDefault(x => IsSameLineAndTouching(x.LocationCurveCurve as Line, mullion.LocationCurveCurve as Line));
                if (joined == null)
                {
                    result.Add(mullion);
                    continue;
                }

                var line = (Line)joined.LocationCurveCurve;
                var points = new[] { line.GetEndPoint(0), line.GetEndPoint(1), mullion.LocationCurveCurve.GetEndPoint(0), mullion.LocationCurveCurve.GetEndPoint(1) };
                var direction = line.Direction;
                joined.LocationCurveCurve = Line.CreateBound(points.OrderBy(x => x.DotProduct(direction)).First(), points.OrderBy(x => x.DotProduct(direction)).Last());
                joined.MullionLenght = joined.LocationCurveCurve.Length;
            }
            result.AddRange(mullions.Where(x => x != null && !(x.LocationCurveCurve is Line)));

            if (!isFrame && contourMullions != null)
            {
                MarkFrameEnds(result, contourMullions.Values.ToList());
            }
            mullions = result;
        }

        /// <summary>
        /// The vertical frame mullion lying first along the wall (along the bottom frame's direction)
        /// is the left side frame.
        /// </summary>
        public static void FindLeftSideFrame(ref List<MullionObject> frameMullions, CurtainGridObject curtainGridObject)
        {
            var direction = GetWallDirection(frameMullions);
            var verticals = frameMullions?.Where(x => x.ElementIsVertical).ToList();
            if (direction == null || verticals == null || verticals.Count == 0) return;

            verticals.ForEach(x => x.LeftSideFrame = false);
            verticals.OrderBy(x => x.LocationCurveCurve.GetEndPoint(0).DotProduct(direction)).First().LeftSideFrame = true;
        }

        /// <summary>
        /// The horizontal frame mullions at the lowest height are the bottom frame.
        /// </summary>
        public static void FindBottomFrame(ref List<MullionObject> frameMullions, CurtainGridObject curtainGridObject)
        {
            var horizontals = frameMullions?.Where(x => x.LocationCurveCurve != null && !x.ElementIsVertical).ToList();
            if (horizontals == null || horizontals.Count == 0) return;

            double lowest = horizontals.Min(x => Math.Max(x.LocationCurveCurve.GetEndPoint(0).Z, x.LocationCurveCurve.GetEndPoint(1).Z));
            horizontals.ForEach(x => x.ElementIsBottomFrame = Math.Max(x.LocationCurveCurve.GetEndPoint(0).Z, x.LocationCurveCurve.GetEndPoint(1).Z) - lowest < Tolerance);
        }

        private static void MarkFrameEnds(List<MullionObject> mullions, List<MullionObject> frameMullions)
        {
            var direction = GetWallDirection(frameMullions);
            var verticalFrames = frameMullions.Where(x => x.ElementIsVertical).ToList();
            if (direction == null || verticalFrames.Count == 0) return;

            double start = verticalFrames.Min(x => x.LocationCurveCurve.GetEndPoint(0).DotProduct(direction));
            double end = verticalFrames.Max(x => x.LocationCurveCurve.GetEndPoint(0).DotProduct(direction));
            foreach (var mullion in mullions.Where(x => x.LocationCurveCurve != null && !x.ElementIsVertical))
            {
                var along = new[] { mullion.LocationCurveCurve.GetEndPoint(0), mullion.LocationCurveCurve.GetEndPoint(1) }.Select(x => x.DotProduct(direction)).ToList();
                mullion.StartFrame = Math.Abs(along.Min() - start) < Tolerance;
                mullion.EndFrame = Math.Abs(along.Max() - end) < Tolerance;
            }
        }

        /// <summary>
        /// The horizontal direction of the facade, taken from its horizontal frame mullions.
        /// </summary>
        private static XYZ GetWallDirection(List<MullionObject> frameMullions)
        {
            var horizontal = frameMullions?.FirstOrDefault(x => x?.LocationCurveCurve != null && !x.ElementIsVertical)?.LocationCurveCurve;
            if (horizontal == null) return null;

            var vector = VectorUtils.GetVectorOfCurve(horizontal);
            return new XYZ(vector.X, vector.Y, 0).Normalize();
        }

        private static bool IsSameLineAndTouching(Line a, Line b)
        {
            if (a == null || b == null || !a.Direction.IsVectorsEqualAnySide(b.Direction)) return false;

            bool touching = new[] { a.GetEndPoint(0), a.GetEndPoint(1) }.Any(p => p.IsAlmostEqualTo(b.GetEndPoint(0)) || p.IsAlmostEqualTo(b.GetEndPoint(1)));
            return touching && LineUtils.MakeLineUnbound(a).Distance(b.GetEndPoint(0)) < Tolerance;
        }
    }
}
