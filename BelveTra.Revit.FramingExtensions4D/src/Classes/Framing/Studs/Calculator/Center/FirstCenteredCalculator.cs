/*
 * Three stud calculators that build on the regular spacing layout. FirstCenteredCalculator lets
 * the base class lay out the studs, then changes the gap at the left end. It either inserts an
 * extra stud halfway into a gap wider than the frame Spacing, or moves the end stud.
 * StudInCenterCalculator sets the stud alignment through the center of the frame before the base
 * layout runs. SpacingInCenterCalculator moves that center by half of SPLM and asks for the
 * SpacingInCenter type.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.Center
{
    public class FirstCenteredCalculator : FirstLastCenteredCalculatorBase, IStudsCalculator
    {
        public FirstCenteredCalculator(WallFramingManager frameManager) : base(frameManager)
        {
        }

        /// <summary>
        /// Works on all segments of both groups together, and only when there are at least two. It
        /// sorts them along the right-to-left vector and treats the last entry as the end stud and
        /// the one before it as its neighbour. Both distances are measured from the frame's left
        /// origin along that vector.
        /// </summary>
        public new void GetLeftRightStudGroups(out VerticalFrameSegmentGroup leftVerticalSegmentGroup, out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
        {
            base.GetLeftRightStudGroups(out leftVerticalSegmentGroup, out rightVerticalSegmentGroup);

            var studs = new List<VerticalFrameSegment>(leftVerticalSegmentGroup.Segments);
            studs.AddRange(rightVerticalSegmentGroup.Segments);
            if(studs.Count >= 2)
            {
                var direction = _wallFramingManager.FrameHost.Fv.LeftToRight.Negate();
                studs.Sort(new Utils.Comparers.VerticalFrameSegmentByDirectionComparer(direction, _wallFramingManager.FrameHost.Document));
                VerticalFrameSegment lastSegment = studs[studs.Count - 1];

                var leftProfilePoint = TotalFrameUtils.GetLeftRightOrigin(_wallFramingManager, FrameSide.Left);
                var totalDistance = lastSegment.ProfileCurve.GetStartPoint().GetDistance(leftProfilePoint, direction);
                var endBeamOffset = GetFrameEndBeamOffset(FrameSide.Left);
                VerticalFrameSegment prevSegment = studs[studs.Count - 2];
                // This is half the distance from the left origin to the neighbouring stud, and it
                // is compared with Spacing to decide whether the end stud can sit exactly one
                // Spacing from the origin.
                double prevSegmentDistance = prevSegment.ProfileCurve.GetStartPoint().GetDistance(leftProfilePoint, direction) / 2.0;
                var spacing = _wallFramingManager.Frame.CommonWallFrameInfo.Spacing;
                XYZ startPoint = null;
                // For example, take Spacing 2.0 and an end-beam offset of 0.1. If the end stud is
                // 3.0 from the origin, then 3.0 is more than 2.0, so a new stud is placed at (3.0
                // + 0.1) / 2 = 1.55. If the end stud is 1.5 away and the neighbour is 4.5 away,
                // half of 4.5 is 2.25, which is at least 2.0, so the end stud moves to 2.0. If the
                // neighbour is only 3.0 away, the end stud moves to (3.0 + 0.1) / 2 = 1.55.
                bool createSegment = totalDistance.IsMoreAndNotEqual(spacing);
                if (createSegment)
                {
                    startPoint = leftProfilePoint + direction.Negate() * ((totalDistance + endBeamOffset) / 2.0);
                }
                else if(prevSegmentDistance.IsMoreOrEqual(spacing))
                {
                    startPoint = leftProfilePoint + direction.Negate() * spacing;
                }
                else
                {
                    double prevSegmentDistance2 = prevSegment.ProfileCurve.GetStartPoint().GetDistance(leftProfilePoint, direction);
                    startPoint = leftProfilePoint + direction.Negate() * ((prevSegmentDistance2 + endBeamOffset) / 2.0);
                }

                if(startPoint != null)
                {
                    // The signed distance from the end stud's start to the target point, along
                    // bottom-to-top, is used to shift a copy of that stud's line, so the new or
                    // moved stud keeps the end stud's length and vertical extent.
                    var distance = lastSegment.ProfileCurve.GetStartPoint().GetDistanceWithSign(startPoint, direction);
                    var stud = lastSegment.ProfileCurve.Curve.GetLine().MoveLine(direction * distance);
                    // A wide gap adds the shifted line as a new left-side segment with the group's
                    // next number, while a narrow gap moves the existing end stud. Both then call
                    // Reconnect on the segment that changed.
                    if (createSegment)
                    {
                        int segmentNumberStart = GetNumber(leftVerticalSegmentGroup);
                        VerticalFrameSegment firstSegment = new VerticalFrameSegment(stud, segmentNumberStart, FrameSide.Left);
                        leftVerticalSegmentGroup.Segments.Add(firstSegment);
                        Reconnect(firstSegment);
                    }
                    else
                    {
                        lastSegment.ProfileCurve.SetCurve(stud);
                        Reconnect(lastSegment);
                    }
                }
            }
        }
    }


    public class SpacingInCenterCalculator : StudInCenterCalculator
    {
        public SpacingInCenterCalculator(WallFramingManager frameManager) : base(frameManager)
        {
        }

        /// <summary>
        /// Moves the alignment point half of SPLM toward the left of the frame center.
        /// </summary>
        protected override XYZ GetCenterPoint() => base.GetCenterPoint() + (_wallFramingManager.FrameHost.Fv.LeftToRight.Negate() * _wallFramingManager.Frame.CommonWallFrameInfo.SPLM / 2.0);

        protected override DataClasses.DefaultConfig.Config.SpacingType GetExplicitSpacingType() => DataClasses.DefaultConfig.Config.SpacingType.SpacingInCenter;
    }

    public class StudInCenterCalculator : BySpacingStudCalculator, IStudsCalculator
    {
        public StudInCenterCalculator(WallFramingManager frameManager) : base(frameManager)
        {
        }

        /// <summary>
        /// Returns empty groups when AddStuds is off. Otherwise the frame's
        /// AllowFirstLastSpacingBiggerThenStudSpacing setting is turned off only while the
        /// alignment is updated and is then restored. The restore is always reached because
        /// SetStartSpacingSuchThatStudWouldBePlacedInCenter catches its own exceptions. The
        /// alignment update is done before the base call builds the studs.
        /// </summary>
        public new void GetLeftRightStudGroups(out VerticalFrameSegmentGroup leftVerticalSegmentGroup, out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
        {
            leftVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Left);
            rightVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Right);

            if(_wallFramingManager.Frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AddStuds == false)
            {
                return;
            }

            var allowFirstLastSpacingBiggerThenStudSpacing = _wallFramingManager.Frame.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing;
            _wallFramingManager.Frame.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing = false;
            SetStartSpacingSuchThatStudWouldBePlacedInCenter();
            _wallFramingManager.Frame.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing = allowFirstLastSpacingBiggerThenStudSpacing;

            base.GetLeftRightStudGroups(out leftVerticalSegmentGroup, out rightVerticalSegmentGroup);
        }

        /// <summary>
        /// Builds a short line from the center point along the frame normal and passes it to
        /// UpdateStudAllignement as the alignment line, together with the spacing type chosen by
        /// GetExplicitSpacingType. Any exception is swallowed, and the base layout then runs with
        /// whatever alignment the frame already had.
        /// </summary>
        private void SetStartSpacingSuchThatStudWouldBePlacedInCenter()
        {
            try
            {
                var midPoint = GetCenterPoint();
                var linePerp = LineUtils.NewLineBound(midPoint, midPoint + _wallFramingManager.FramesVectors.Normal * 10);

                bool cancel = false;
                bool singleStudOnSegmentToAlign = false;
                var studsSpacingType = GetExplicitSpacingType();

                Allign.FrameAllignUtils.UpdateStudAllignement(
                    null,
                    _wallFramingManager.FrameHost.Document,
                    _wallFramingManager.Frame,
                    null,
                    "",
                    _wallFramingManager,
                    _wallFramingManager.FrameHostProfile.ProfilePlane,
                    linePerp,
                    null,
                    studsSpacingType,
                    cancel,
                    singleStudOnSegmentToAlign);
            }
            catch
            {
            }
            return;
        }

        /// <summary>
        /// Overridden by SpacingInCenterCalculator, together with GetExplicitSpacingType, to change
        /// where the alignment line passes and which spacing type is applied.
        /// </summary>
        protected virtual XYZ GetCenterPoint() => _wallFramingManager.GetFrameCenter();

        protected virtual DataClasses.DefaultConfig.Config.SpacingType GetExplicitSpacingType() => DataClasses.DefaultConfig.Config.SpacingType.ElementInCenter;
    }
}
