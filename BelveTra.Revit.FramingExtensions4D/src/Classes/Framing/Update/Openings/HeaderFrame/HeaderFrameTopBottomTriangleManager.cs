/*
 * Trims the bottom-segment beams and the first top-segment beam of a triangular opening region so
 * that they end where their lines meet. First it writes a slope angle onto the bottom beams: the
 * start parameter when the triangle is at the start, and the negated end parameter otherwise. Then
 * it intersects every bottom line with every top line, each lengthened at both ends. On each beam,
 * the end nearer the chosen intersection is moved onto it. When the host is not an opening wall, a
 * segment with no beams is stood in by a plain line. That line joins the intersection search but
 * is never moved.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class HeaderFrameTopBottomTriangleManager
    {

        private WallFramingManager _frameManager;
        private TotalFrame _totalWallFrame;
        public HeaderFrameTopBottomTriangleManager(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
            _totalWallFrame = _frameManager.Frame;
        }

        /// <summary>
        /// fixTop and fixBottom allow trimming only one side. outsideVector sets the order used to
        /// pick the intersection on each beam.
        /// </summary>
        public void FixTopBottomPlatesPositionsForTriangle(BottomProfileSegment bottomSegment, FrameOpeningSegment topSegment, XYZ outsideVector, bool triangleIsAtStart, bool fixTop = true, bool fixBottom = true)
        {
            try
            {
                List<FamilyInstance> bbBeams = bottomSegment.GetAllBeams(_frameManager.FrameHost.Document);
                // Only the first top beam is taken part in trimming.
                IEnumerable<FamilyInstance> ttBeams = topSegment.GetAllBeams(_frameManager.FrameHost.Document).Take(1);
                // This segment is built on the top segment's line and is used only as the second
                // segment in the slope angle calculation.
                ProfileSegment bottomProfile = new BottomLeftProfileSegment(topSegment.ProfileCurve.GetLine(), 0, Frame.FrameSide.Left);

                foreach (FamilyInstance bbBeam in bbBeams)
                {
                    double angle = 0;
                    // The document is regenerated before each angle calculation, so it reads the
                    // current beam geometry.
                    _frameManager.FrameHost.Document.RegenerateDocument();
                    if (triangleIsAtStart)
                    {
                        angle = WallFramingManager.GetSlopeBetweetTopAndBottomSegment(_totalWallFrame, true, bottomSegment, bottomProfile);
                        FramingParameterUtils.SetParameterValue(bbBeam, GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_START, angle);

                    }
                    else
                    {
                        angle = -WallFramingManager.GetSlopeBetweetTopAndBottomSegment(_totalWallFrame, true, bottomSegment, bottomProfile);
                        // In the end case, the negated angle is written to every bottom beam as
                        // the end slope.
                        bbBeams.ForEach(x => FramingParameterUtils.SetParameterValue(x, GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_END, angle));

                    }
                }
                
                
                // Each entry pairs a beam with a copy of its location line and its own list of
                // intersection points, filled below.
                var bbBeamsList = bbBeams.Select(x => new { Beam = x, Line = x.GetLocationCurveLineAsCopy(), Intersections = new List<XYZ>() }).ToList();
                var ttBeamsList = ttBeams.Select(x => new { Beam = x, Line = x.GetLocationCurveLineAsCopy(), Intersections = new List<XYZ>() }).ToList();

                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.OpeningWall)
                {
                    if (!bbBeams.Any())
                    {
                        FamilyInstance familyInstance = null;
                        Line line = TotalFrame.GetBottomSegmentLineForNoggingsNoBeams(_frameManager, _frameManager.FrameHost.Document, bottomSegment, _totalWallFrame, _frameManager.DatumPlane) as Line;
                        if (line != null)
                        {
                            bbBeamsList.Clear();
                            bbBeamsList.Add(new { Beam = familyInstance, Line = line, Intersections = new List<XYZ>() });
                        }
                    }

                    if (!ttBeams.Any())
                    {

                        FamilyInstance familyInstance = null;
                        Line line = topSegment.ProfileCurve.GetLine();
                        if (line != null)
                        {
                            ttBeamsList.Clear();
                            ttBeamsList.Add(new { Beam = familyInstance, Line = line, Intersections = new List<XYZ>() });
                        }
                    }
                    


                }

                foreach (var bbBeam in bbBeamsList)
                {
                    foreach (var ttBeam in ttBeamsList)
                    {
                        // Both lines are lengthened by 1 at each end, so a meeting point just past
                        // either end is still found. Each hit is recorded on both entries.
                        XYZ intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(bbBeam.Line.LengthenLine(1, 1), ttBeam.Line.LengthenLine(1, 1));
                        if (intersectionPoint != null)
                        {
                            bbBeam.Intersections.Add(intersectionPoint);
                            ttBeam.Intersections.Add(intersectionPoint);
                        }
                    }
                }

                XYZ_ByDirectionComparer c = new XYZ_ByDirectionComparer(outsideVector);

                if (fixBottom)
                {
                    foreach (var bbBeam in bbBeamsList)
                    {
                        // After sorting with the comparer built on outsideVector, the last point
                        // is used. With no intersections, LastOrDefault returns null and the beam
                        // is left as is.
                        bbBeam.Intersections.Sort(c);
                        var intersection = bbBeam.Intersections.LastOrDefault();
                        if (intersection != null)
                        {
                            // The end nearer the intersection is replaced and the other end kept.
                            // For example, for a line from A to B with the point near B, index 1
                            // gives the new line A to point.
                            int index = PointUtils.GetCurveEndIndexCloserToPoint(bbBeam.Line, intersection);
                            if (bbBeam.Beam != null)
                            {
                                if (index == 0)
                                {
                                    bbBeam.Beam.SetLocationCurveCurve(LineUtils.NewLineBound(intersection, CurveUtils.GetEndPoint(bbBeam.Line, 1)));
                                }
                                else
                                {
                                    bbBeam.Beam.SetLocationCurveCurve(LineUtils.NewLineBound(CurveUtils.GetEndPoint(bbBeam.Line, 0), intersection));
                                }
                            }
                        }
                    }
                }

                if (fixTop)
                {
                    foreach (var ttBeam in ttBeamsList)
                    {
                        
                        ttBeam.Intersections.Sort(c);
                        var intersection = ttBeam.Intersections.LastOrDefault();
                        if (intersection != null)
                        {

                            int index = PointUtils.GetCurveEndIndexCloserToPoint(ttBeam.Line, intersection);

                            if (ttBeam.Beam != null)
                            {
                                if (index == 0)
                                {
                                    ttBeam.Beam.SetLocationCurveCurve(LineUtils.NewLineBound(intersection, CurveUtils.GetEndPoint(ttBeam.Line, 1)));
                                }
                                else
                                {
                                    ttBeam.Beam.SetLocationCurveCurve(LineUtils.NewLineBound(CurveUtils.GetEndPoint(ttBeam.Line, 0), intersection));
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
