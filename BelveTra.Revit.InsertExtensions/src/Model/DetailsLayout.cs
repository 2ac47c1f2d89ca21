/*
 * Describes a straight row of detail insertion points and turns it into points or a bounded layout
 * line. A layout is built either from a start point and direction or from a start and end point,
 * with the direction taken from end minus start. LayoutPoints steps Total points from the shifted
 * start at Spacing intervals. LayoutLines gives the span as a line that can be flipped to a
 * requested direction. The static overloads run the same calls over many layouts and skip null
 * results.
 */
using BelveTra.Revit.InsertExtensions.Insertion;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.InsertExtensions.Model
{
    public class DetailsLayout
    {
        /// <summary>
        /// Copied onto every PointDetailInsertion this layout produces.
        /// </summary>
        private bool _doNotPlaceDetailInPointIfAnotherDetailExists;

        /// <summary>
        /// Open-ended layout: End stays null, so LayoutPoints uses StartRotation for every point
        /// and LayoutLines builds its end from Spacing.
        /// </summary>
        public DetailsLayout(bool doNotPlaceDetailInPointIfAnotherDetailExists, XYZ start, XYZ direction, int total, double spacing, double layoutMove, double startOffset, double rotation)
        {
            _doNotPlaceDetailInPointIfAnotherDetailExists = doNotPlaceDetailInPointIfAnotherDetailExists;
            if (start == null)
                throw new Exception("Start can't be null");
            Start = start;
            Direction = direction;
            Total = total;
            Spacing = spacing;
            LayoutMove = layoutMove;
            StartOffset = startOffset;
            EndOffset = 0;
            End = null;
            StartRotation = rotation;
        }
        /// <summary>
        /// Bounded layout: Direction is the unit vector from start to end, and EndRotation applies
        /// to the second half of the points.
        /// </summary>
        public DetailsLayout(bool doNotPlaceDetailInPointIfAnotherDetailExists, XYZ start, XYZ end, int total, double spacing, double layoutMove, double startOffset, double endOffset, double startRotation, double endRotation)
        {
            _doNotPlaceDetailInPointIfAnotherDetailExists = doNotPlaceDetailInPointIfAnotherDetailExists;
            if (start == null && end == null)
                throw new Exception("Start and End can't be nulls");
            Start = start;
            End = end;
            Direction = (end - start).Normalize();
            Total = total;
            Spacing = spacing;
            LayoutMove = layoutMove;
            StartOffset = startOffset;
            EndOffset = endOffset;
            StartRotation = startRotation;
            EndRotation = endRotation;
        }

        public XYZ Start { get; private set; }
        public XYZ End { get; private set; }
        public XYZ Direction { get; private set; }
        public double LayoutMove { get; private set; }
        public double StartOffset { get; private set; }
        public double EndOffset { get; private set; }
        public int Total { get; private set; }
        public double Spacing { get; private set; }
        public double StartRotation { get; private set; }
        public double EndRotation { get; private set; }
        public IEnumerable<PointDetailInsertion> LayoutPoints()
        {
            // The first point sits StartOffset plus LayoutMove along Direction from Start;
            // EndOffset is not used for points.
            var OpeningStart = Start + (StartOffset + LayoutMove) * Direction;
            var haveEnd = End != null;
            // Midpoint of the indices. For Total 4, mid is 1.5, so indices 2 and 3 get
            // EndRotation. For Total 5, mid is 2, so the centre point keeps StartRotation and only
            // indices 3 and 4 switch.
            var mid = (Total - 1) / 2d;
            var retList = new List<PointDetailInsertion>();
            for (int index = 0; index < Total; index++)
            {
                // Points are spaced only by Spacing, so with an End set they can still run past
                // it.
                var insP = OpeningStart + index * Spacing * Direction;
                var rot = haveEnd && index > mid ? EndRotation : StartRotation;

                retList.Add(new PointDetailInsertion(insP, _doNotPlaceDetailInPointIfAnotherDetailExists)
                {
                    Rotation = rot
                });
            }
            return retList;
        }
        public Line LayoutLines()
        {
            return LayoutLines(Direction);
        }
        public Line LayoutLines(XYZ direction)
        {
            var OpeningStart = Start + (LayoutMove + StartOffset) * Direction;
            // With an End, the line ends EndOffset back from End and is shifted by LayoutMove.
            // Without one, it ends LayoutMove plus Spacing beyond the opening start.
            var OpeningEnd = End != null ? End + (LayoutMove - EndOffset) * Direction : OpeningStart + (LayoutMove + Spacing) * Direction;

            Line OpeningLayoutLine;
            // A zero-length span cannot form a Revit bound line, so it is treated as having no
            // line.
            if (OpeningStart.IsAlmostEqualTo(OpeningEnd))
            {
                OpeningLayoutLine = null;
            }
            else
            {
                OpeningLayoutLine = Line.CreateBound(OpeningStart, OpeningEnd);
            }

            // If the offsets push the end behind the start, the created line points against
            // Direction and null is returned instead of a reversed span.
            if (OpeningLayoutLine != null && OpeningLayoutLine.Direction.IsAlmostEqualTo(this.Direction))
            {
                // The line is flipped, not rebuilt, so a caller's direction that is opposite to
                // Direction gets the same span with swapped ends.
                if (OpeningLayoutLine.Direction.IsAlmostEqualTo(direction))
                {
                    return OpeningLayoutLine;
                }
                else
                {
                    return LineUtils.ReverseLine(OpeningLayoutLine);
                }
            }
            return null;
        }
        /// <summary>
        /// Concatenates the points of every layout in input order.
        /// </summary>
        public static IEnumerable<PointDetailInsertion> LayoutPoints(IEnumerable<DetailsLayout> detailLayouts)
        {
            var retList = new List<PointDetailInsertion>();

            foreach (var dline in detailLayouts)
            {
                var pts = dline.LayoutPoints();
                if (pts != null)
                    retList.AddRange(pts);
            }
            return retList;

        }
        /// <summary>
        /// Collects each layout's line in its own Direction and drops layouts that give null.
        /// </summary>
        public static IEnumerable<Line> LayoutLines(IEnumerable<DetailsLayout> detailLayouts)
        {
            var retList = new List<Line>();

            foreach (var dline in detailLayouts)
            {
                var pts = dline.LayoutLines();
                if (pts != null)
                    retList.Add(pts);
            }
            return retList;
        }

        /// <summary>
        /// Same as the overload above, but every line is oriented along the given direction where
        /// possible.
        /// </summary>
        public static IEnumerable<Line> LayoutLines(IEnumerable<DetailsLayout> detailLayouts, XYZ direction)
        {
            var retList = new List<Line>();

            foreach (var dline in detailLayouts)
            {
                var pts = dline.LayoutLines(direction);
                if (pts != null)
                    retList.Add(pts);
            }
            return retList;
        }
    }
}
