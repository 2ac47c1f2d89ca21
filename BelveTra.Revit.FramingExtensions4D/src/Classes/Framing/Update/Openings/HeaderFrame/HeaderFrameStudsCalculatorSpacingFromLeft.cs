/*
 * Builds the target stud group for a header frame by stepping vertical lines across the header
 * profile at a fixed spacing, starting from its leftmost point. Each line that meets both the
 * profile's Top and Bottom becomes one segment, running bottom to top.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class HeaderFrameStudsCalculatorSpacingFromLeft : HeaderFrameStudsCalculatorBase
    {
        /// <summary>
        /// Fixed step between consecutive stud lines along the frame's left-to-right vector; it is
        /// not read from any settings.
        /// </summary>
        private double _spacing = 0.492125984;
        public HeaderFrameStudsCalculatorSpacingFromLeft(WallFramingManager framingManager, FamilySymbol verticalSymbol, MakeshiftHeaderFrameProfile profile) : base(framingManager, verticalSymbol, profile)
        {
           
        }

        /// <summary>
        /// Returns an empty group when the profile's left or right point is missing or an exception
        /// is thrown.
        /// </summary>
        public VerticalFrameSegmentGroup GetNeededVerticalGroup(Frame.FrameSide frameSide)
        {
            VerticalFrameSegmentGroup vGroup = new VerticalFrameSegmentGroup(frameSide, 0);
            try
            {
                XYZ leftPoint, rightPoint;
                XYZ frameRight = _framingManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight;
                HeaderFrameProfileUtils.GetLeftRightPointsOfFrameProfile(_profile, frameRight, out leftPoint, out rightPoint);
                if (leftPoint != null && rightPoint != null)
                {
                    double distance = PointUtils.GetDistance(leftPoint, rightPoint, frameRight);
                    // The number of tried lines rounds up. For example, a width of 2.5 steps gives
                    // Ceiling(2.5) = 3 tries.
                    int numberOfVetricals = (int)Math.Ceiling(distance / _spacing);

                    Transform transform = Transform.CreateTranslation(frameRight * _spacing);

                    Line insertLine = LineUtils.NewLineUnbound(leftPoint, _framingManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop);
                    insertLine = _framingManager.DatumPlane.PushCurveOnPlane(insertLine) as Line;
                    // The translation is applied once before the loop, so the first line sits one
                    // step to the right of leftPoint, not on it. Tries land at 1, 2, … n steps.
                    insertLine = insertLine.CreateTransformed(transform) as Line;

                    int index = 0;
                    for (int i = 0; i < numberOfVetricals; i++)
                    {
                        XYZ topPoint = HeaderFrameProfileUtils.GetIntersectionPoint(_profile.Top, insertLine, out LineBeamAndSegmentUID topDummy);
                        XYZ bottomPoint = HeaderFrameProfileUtils.GetIntersectionPoint(_profile.Bottom, insertLine, out LineBeamAndSegmentUID bottomDummy);
                        // Lines that miss Top or Bottom add nothing. Because index only advances
                        // on additions, segment indices stay contiguous from 0.
                        if (bottomPoint != null && topPoint != null)
                        {

                            Line insertLine2 = LineUtils.NewLineBound(bottomPoint, topPoint);
                            if (insertLine2 != null)
                            {
                                VerticalFrameSegment frameSegment = new VerticalFrameSegment(CurveUtils.MakeCurveGoDirection(_framingManager.DatumPlane.PushCurveOnPlane(insertLine2), _framingManager.DatumPlane.BottomToTop) as Line, index++, frameSide);
                                frameSegment.TopUID = topDummy.SegmentUID;
                                frameSegment.BottomUID = bottomDummy.SegmentUID;
                                vGroup.Segments.Add(frameSegment);
                            }

                        }
                        // Moved one step right after every try, whether or not a segment was
                        // added.
                        insertLine = insertLine.CreateTransformed(transform) as Line;
                    }
                }
            }
            catch
            {

            }
            return vGroup;

        }


    }
}
