/*
 * Computes where bottom cripples stand under an opening, as one vertical segment per position
 * along the frame's left-to-right direction. Positions come from one of two sources. The first is
 * spacing from the cripple zone start by StartOffset and Spacing. The second, used when stud
 * segments are enabled, is the points where each vertical stud line crosses the sill (or a section
 * line), so that cripples line up with studs. Each position inside the sill line's bounds goes to
 * the insert-line provider, and the line it returns becomes a VerticalFrameSegment carrying the
 * provider's UIDs.
 */
#region Namespaces

using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using System.Collections.Generic;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom
{
    public class BottomCrippleSegmentsCalculator : ICrippleSegmentsCalculator
    {
        private readonly TotalFrame _frame;
        private readonly List<VerticalFrameSegment> _studSegments;
        /// <summary>
        /// When true, and the placement is not fixed-number-and-zero, positions come from
        /// _studSegments instead of from spacing.
        /// </summary>
        private readonly bool _useStudSegments;
        private readonly IBottomCrippleInsertLineProvider _bottomCrippleLineProvider;

        /// <summary>
        /// Used twice: projected into the frame plane as the line the studs are intersected with,
        /// and as the bounds a position must fall within to be kept.
        /// </summary>
        public readonly Line _sillLine;

        public BottomCrippleSegmentsCalculator(
            TotalFrame frame,
            IBottomCrippleInsertLineProvider bottomCrippleLineProvider,
            Line sillLine,
            bool useStudSegments = false,
            List<VerticalFrameSegment> studSegments = null)
        {
            _frame = frame;
            _sillLine = sillLine;
            _studSegments = studSegments;
            _useStudSegments = useStudSegments;
            _bottomCrippleLineProvider = bottomCrippleLineProvider;
        }

        /// <summary>
        /// Returns one segment for each position that passes the sill bounds check and whose
        /// provider call does not throw. Each segment's index is the loop index i, so the indices
        /// can have gaps.
        /// </summary>
        public List<VerticalFrameSegment> Calculate(CripplePlacementData placementData)
        {
            var result = new List<VerticalFrameSegment>();

            var xzys = new List<XYZ>();

            var leftToRight = _frame.CommonWallFrameInfo.FrameV.LeftToRight;
            if (_useStudSegments)
            {
                if (!placementData.IsUseFixedNumberAndZero())
                {
                    // Aligned positions are absolute intersection points, so the spaced offset is
                    // zeroed. NeededCount is then replaced by the number of crossings found.
                    placementData.StartOffset = 0;
                    var startPoint = placementData.GeomericInfo.CrippleZoneStartPoint;
                    var sectionLine = LineUtils.NewLineBound(startPoint, startPoint + leftToRight * placementData.Length);
                    if (_sillLine != null)
                    {
                        // With a sill line, the sill projected onto the frame plane through the
                        // zone start replaces the section line, so studs are crossed along the
                        // sill rather than along Length.
                        sectionLine = ProjectionUtils.LineProjectationOnPlane(
                            Plane.CreateByNormalAndOrigin(_frame.CommonWallFrameInfo.FrameV.Normal, startPoint),
                            _sillLine);
                    }

                    // Keeps only stud segments whose line is perpendicular to left-to-right. This
                    // removes items from the list passed to the constructor.
                    _studSegments.RemoveAll(x => !VectorUtils.IsVectorsPerpendicular(
                        leftToRight,
                        VectorUtils.GetVectorOfCurve(
                            x.ProfileCurve.GetLine())));

                    foreach (var section in _studSegments)
                    {
                        // The stud line is made unbound so a stud that stops short of the section
                        // line still gives a crossing. A stud with no crossing adds no position.
                        var intPoint = IntersectionUtils.GetCurvesIntersectionPoint(section.ProfileCurve.GetLine().MakeLineUnbound(), sectionLine);
                        if (intPoint != null)
                        {
                            xzys.Add(intPoint);
                        }
                    }

                    placementData.NeededCount = xzys.Count;
                }
            }

            // In spaced mode, position i is CrippleZoneStartPoint + leftToRight × (StartOffset + i
            // × Spacing). For StartOffset 0.5 and Spacing 1.25 the offsets are 0.5, 1.75 and 3.0.
            var basicPushVector = leftToRight * placementData.StartOffset;

            var i = 0;
            while (i < placementData.NeededCount)
            {
                try
                {
                    if (i != 0)
                    {
                        basicPushVector += leftToRight * placementData.Spacing;
                    }

                    var xzyChecking = placementData.GeomericInfo.CrippleZoneStartPoint.Add(basicPushVector);

                    if (_useStudSegments)
                    {
                        // In stud mode the spaced point is discarded and the i-th crossing is
                        // used, in the order the stud segments were listed.
                        xzyChecking = xzys[i];
                    }

                    if (PointUtils.IsPointInBoundLimits(xzyChecking, _sillLine))
                    {
                        var originalXzy = xzyChecking;
                        // The provider may move xzyChecking. The line is therefore rebuilt from
                        // the provider line's start to the unmoved position, keeping the cripple's
                        // end on the point that passed the bounds check.
                        var insertLineData = _bottomCrippleLineProvider.GetBottomCrippleInsertLine(ref xzyChecking);
                        insertLineData.InsertLine = LineUtils.NewLineBound(insertLineData.InsertLine.GetEndPoint(0), originalXzy);
                        var segment =
                            new VerticalFrameSegment(insertLineData.InsertLine, i, FrameSide.Left)
                        {
                                TopUID = insertLineData.TopUID,
                                BottomUID = insertLineData.BottomUID
                        };
                        
                        if (insertLineData.DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes)
                        {
                            segment.TMP_TAG =
                                "DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes";
                        }

                        result.Add(segment);
                    }
                }
                catch
                {

                }
                // Incremented outside the try, so a position whose calculation throws is skipped
                // and the loop still ends after NeededCount steps.
                i++;
            }

            return result;
        }
    }
}
