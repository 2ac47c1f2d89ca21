/*
 * Places studs at regular spacing inside each span of a wall frame that
 * StudBoundsInFrameCalculator returns, such as the spans between openings. For each span it picks
 * a start edge and direction from the frame's stud spacing type. It steps along the layer surface
 * by the stud spacing and starts a first step that may differ. Each step drops a vertical line and
 * intersects it with the host profile. All resulting points go into the left segment group, and
 * the right group is returned empty.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings
{
    public class BetweenOpeningsStudsCalculator : BySpacingStudCalculator, IStudsCalculator
    {
        /// <summary>
        /// SPLM and the between-openings options are cached when the object is built, so later
        /// changes to the frame settings are not seen by this instance.
        /// </summary>
        private readonly WallFramingManager _frameManager;
        private readonly double _spacing;
        private readonly StudsBetweenOpeningOptions _options;


        public BetweenOpeningsStudsCalculator(WallFramingManager frameManager) : base(frameManager)
        {
            _frameManager = frameManager;
            _spacing = _frameManager.Frame.CommonWallFrameInfo.SPLM;
            _options = _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.StudsBetweenOpeningOptions;
        }

        /// <summary>
        /// Returns two empty groups when the frame's default vertical stud info has AddStuds off.
        /// </summary>
        public new void GetLeftRightStudGroups(out VerticalFrameSegmentGroup leftVerticalSegmentGroup, out VerticalFrameSegmentGroup rightVerticalSegmentGroup)
        {
            leftVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Left);
            rightVerticalSegmentGroup = new VerticalFrameSegmentGroup(FrameSide.Right);

            if (_frameManager.Frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AddStuds == false)
            {
                return;
            }

            var studBoundsCalculator = new StudBoundsInFrameCalculator(_frameManager, _options, _frameManager.Frame.CommonWallFrameInfo.StudSpacingType);
            List<StudBounds> studBounds = studBoundsCalculator.CalculateBounds();

            var linearDistanceBetween = _spacing;

            // On curved walls, SPLM is taken as a distance along the arc and converted to the
            // straight-line step that OffsetPointOnLayerSurface uses.
            if (_frameManager.DatumPlane.CurrentArc != null)
            {
                linearDistanceBetween = _frameManager.DatumPlane.CurrentArc.GetLinearDistanceFromArDistance(_spacing);
            }

            // Passed as the first argument, lengthenDist, which is the lengthen distance for the
            // retry intersection, not the stud spacing.
            var spacing = 1;
            var studPoints = new List<List<XYZ>>();
            foreach (var bound in studBounds)
            {
                List<List<XYZ>> studPointsTmp;
                // With End spacing, each span is filled from its second bound toward the first,
                // moving against left-to-right. Otherwise it is filled from the first bound moving
                // left to right. The first offset is measured from the bound where filling starts.
                if (_frameManager.Frame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.End)
                {
                    studPointsTmp = GetStudPoints(spacing,
                                             _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate(),
                                             linearDistanceBetween,
                                             bound.Bound2.Plane.Origin,
                                             bound, GetFirstLastSpacing(bound.Bound2, linearDistanceBetween));
                }
                else
                {
                    studPointsTmp = GetStudPoints(spacing,
                                           _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight,
                                           linearDistanceBetween,
                                           bound.Bound1.Plane.Origin,
                                           bound, GetFirstLastSpacing(bound.Bound1, linearDistanceBetween));
                }

                studPoints.AddRange(studPointsTmp);
            }

            AddSegments(leftVerticalSegmentGroup, studPoints, new XYZ_ByDirectionComparer(_frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop), spacing, FrameSide.Left);
        }

        /// <summary>
        /// Normally the first stud sits at the frame's Spacing from the start bound. When
        /// UseFirstLastOffsetForOpenings is off and that bound is an opening, the regular stud
        /// spacing is used instead, so studs next to an opening keep the even rhythm.
        /// </summary>
        private double GetFirstLastSpacing(StudBound bound, double linearDistanceBetween)
        {
            var spacing = _frameManager.Frame.CommonWallFrameInfo.Spacing;
            if (_options.UseFirstLastOffsetForOpenings == false && bound.BoundIsOpening())
            {
                return linearDistanceBetween;
            }
            return spacing;
        }

        /// <summary>
        /// Step i lands at firstSpacing + i × spacing from startPoint. For example, with
        /// firstSpacing 1.0 and spacing 1.333, steps land at 1.0, 2.333, 3.666 and so on. The loop
        /// stops at the first point outside the span, and never runs past 500 steps. Each inside
        /// point gives an unbounded vertical line that is intersected with the profile. If that
        /// finds nothing, a second try lengthens the line by lengthenDist, and hits are pushed onto
        /// the profile plane. A point with no hit adds nothing but does not stop the loop.
        /// Exceptions end the loop silently and keep the lists found so far.
        /// </summary>
        public List<List<XYZ>> GetStudPoints(double lengthenDist, XYZ pushDir, double spacing, XYZ startPoint, StudBounds bounds, double firstSpacing)
        {
            List<List<XYZ>> result = new List<List<XYZ>>();

            try
            {
                FrameDatumPlane frameDatumPlane = _frameManager.FrameHostProfile.ProfilePlane;
                XYZ direction = _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
                IntersectManager intersect = new IntersectManager(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane);
                for (int i = 0; i < 500; i++)
                {
                    var pp = frameDatumPlane.OffsetPointOnLayerSurface(startPoint, pushDir, ((i * spacing) + firstSpacing), false, true);
                    if (bounds.IsPointBetweenBounds(pp, true))
                    {
                        Line pick = LineUtils.NewLineUnbound(pp, direction);
                        var array = intersect.Intersect(pick, 0);
                        if (array != null && array.Count > 0)
                        {
                            array = frameDatumPlane.PushPointsOnPlane(array);
                            result.Add(array);
                        }
                        else
                        {
                            array = intersect.Intersect(pick, lengthenDist);
                            if (array != null && array.Count > 0)
                            {
                                array = frameDatumPlane.PushPointsOnPlane(array);
                                result.Add(array);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch
            {

            }

            return result;
        }
    }
}
