/*
 * Writes V-join parameters onto the Revit beams at the left or right end of a wall frame. For the
 * side beam, a plane is built through the beam's start point with the frame's left-to-right
 * direction as normal (negated for the right side). For the top and bottom plates, the top cover
 * and the bottom pad, the profile segment nearest that plane is found; its beams near the plane
 * get the V angle and V flag, and the rest are reset. Noggings are handled separately,
 * GetAngleForTopBottomBeams derives the plate angle, and errors are swallowed throughout.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Update
{
    public static class VJoinUpdaterUtils
    {
        /// <summary>
        /// A Left side writes position 0 and the start-named parameters; any other side writes
        /// position 1 and the end-named ones. The side beam's own angle is set outside the try, so
        /// it stays written even if the plate updates throw. The document is regenerated afterwards
        /// in both branches, whether or not the plate updates succeeded.
        /// </summary>
        public static void SetVConnectionParameters(this EndFrameSegment sideSegment, TotalFrame frame, FamilyInstance sideBeam,
            double angleForTopBottomBeams, double angleForSideBeams, Document doc)
        {
            if (sideSegment.Side == Frame.FrameSide.Left)
            {
                FramingParameterUtils.SetParameterValue(sideBeam, GLOBAL_PARAMETERS.V_JOIN_POSITION, 0);
                FramingParameterUtils.SetParameterValue(sideBeam, GLOBAL_PARAMETERS.V_JOIN_ANGLE_START,
                    angleForSideBeams);
                try
                {
                    var transformedOrigin = frame.CommonWallFrameInfo.FrameV.LeftToRight;
                    // The angle pass and the flag pass each build the side plane again from the
                    // same beam, normal and segment, so both act on the same plate segments.
                    SetVJoinAngleForTopBotomBeamsJoiningSide(frame, sideBeam, angleForTopBottomBeams, doc,
                        transformedOrigin, GLOBAL_PARAMETERS.V_JOIN_ANGLE_START, sideSegment);
                    // Passing true here means plate beams near the side plane get START_V true and
                    // the others get false.
                    SetVStartEndForPlates(frame, sideBeam, true, doc, transformedOrigin,
                        GLOBAL_PARAMETERS.START_V, sideSegment);
                }
                catch
                {
                    // ignored
                }

                DocumentRefreshUtils.RegenerateDocument(sideBeam.Document);
            }
            else
            {
                FramingParameterUtils.SetParameterValue(sideBeam, GLOBAL_PARAMETERS.V_JOIN_POSITION, 1);
                FramingParameterUtils.SetParameterValue(sideBeam, GLOBAL_PARAMETERS.V_JOIN_ANGLE_END,
                    angleForSideBeams);
                try
                {
                    // Same as the left branch, but the plane normal is negated and the end-named
                    // parameters and END_V are used.
                    var transformedOrigin = frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate();
                    SetVJoinAngleForTopBotomBeamsJoiningSide(frame, sideBeam, angleForTopBottomBeams, doc,
                        transformedOrigin, GLOBAL_PARAMETERS.V_JOIN_ANGLE_END, sideSegment);
                    SetVStartEndForPlates(frame, sideBeam, true, doc, transformedOrigin,
                        GLOBAL_PARAMETERS.END_V, sideSegment);
                }
                catch
                {
                    // ignored
                }

                DocumentRefreshUtils.RegenerateDocument(sideBeam.Document);
            }
        }

        /// <summary>
        /// For each of four plate groups (top, bottom, top cover, bottom pad), the single segment
        /// closest to the side plane is chosen from its left and right lists together. That
        /// segment's beams are updated, so only plates at this end of the frame are affected.
        /// </summary>
        public static void SetVJoinAngleForTopBotomBeamsJoiningSide(TotalFrame frame, FamilyInstance sideBeam,
            double angle, Document doc, XYZ sidePlaneNormal, string vAngleParameterName,
            EndFrameSegment sideSegment)
        {
            var sidePlane = GetSidePlane(sideBeam, sidePlaneNormal, sideSegment);

            var topLeft = frame.TopLeftProfileSegmentGroup;
            var topRight = frame.TopRightProfileSegmentGroup;
            var top = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, topLeft.Segments, topRight.Segments);

            var bottomLeft = frame.BottomLeftProfileSegmentGroup;
            var bottomRight = frame.BottomRightProfileSegmentGroup;
            var bottom = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, bottomLeft.Segments, bottomRight.Segments);

            var topCoverLeft = frame.TopCover.LeftSegmentGroup;
            var topCoverRight = frame.TopCover.RightSegmentGroup;
            var topCoverSegment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, topCoverLeft.Segments, topCoverRight.Segments);

            var bottomPadLeft = frame.BottomPad.LeftSegmentGroup;
            var bottomPadRight = frame.BottomPad.RightSegmentGroup;
            var bottomPadSegment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, bottomPadLeft.Segments, bottomPadRight.Segments);

            SetVJoinAngleForTopBotomBeamsJoiningSide(top, doc, angle, vAngleParameterName, sidePlane);
            SetVJoinAngleForTopBotomBeamsJoiningSide(bottom, doc, angle, vAngleParameterName, sidePlane);
            SetVJoinAngleForTopBotomBeamsJoiningSide(topCoverSegment, doc, angle, vAngleParameterName, sidePlane);
            SetVJoinAngleForTopBotomBeamsJoiningSide(bottomPadSegment, doc, angle, vAngleParameterName, sidePlane);
        }

        /// <summary>
        /// The plane passes through the start point of the side beam's location curve. When that
        /// point is null, the start of the segment's profile curve is used instead.
        /// </summary>
        private static Plane GetSidePlane(FamilyInstance sideBeam, XYZ sidePlaneNormal, EndFrameSegment sideSegment)
        {
            var sideBeamCurve = sideBeam.GetLocationCurveCurve();
            var sidePoint = CurveUtils.GetEndPoint(sideBeamCurve, 0);

            if (sidePoint == null) sidePoint = sideSegment.ProfileCurve.GetStartPoint();

            var sidePlane = PlaneUtils.NewPlane(sidePlaneNormal, sidePoint);

            return sidePlane;
        }

        /// <summary>
        /// Each end of the nogging gets the V angle and flag only when three conditions hold: the
        /// frame's end segment is the one the nogging references by UID, that segment's join is a
        /// V-join, and its profile curve has no beams in the nogging's document. Otherwise the
        /// angle is reset to 0 and the flag to false. One try covers both ends, so an exception on
        /// the left end also skips the right end.
        /// </summary>
        public static void SetVJoinAngleForNoggingsJoiningSide(TotalFrame frame, HorizontalFrameSegment noggingSegment,
            FamilyInstance noggingBeam)
        {
            try
            {
                var leftEndFrameSegment = frame.GetLeftEndFrameSegment();
                if (leftEndFrameSegment.UID == noggingSegment.LeftUID &&
                    WallJoinTypeUtils.IsVJoin(leftEndFrameSegment.JoinType) &&
                    !leftEndFrameSegment.ProfileCurve.HasBeams(noggingBeam?.Document))
                {
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.V_JOIN_ANGLE_START,
                        GetAngleForTopBottomBeams(leftEndFrameSegment));
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.START_V, true);
                }
                else
                {
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.V_JOIN_ANGLE_START, 0);
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.START_V, false);
                }

                var rightEndFrameSegment = frame.GetRightEndFrameSegment();
                if (rightEndFrameSegment.UID == noggingSegment.RightUID &&
                    WallJoinTypeUtils.IsVJoin(rightEndFrameSegment.JoinType) &&
                    !rightEndFrameSegment.ProfileCurve.HasBeams(noggingBeam?.Document))
                {
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.V_JOIN_ANGLE_END,
                        GetAngleForTopBottomBeams(rightEndFrameSegment));
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.END_V, true);
                }
                else
                {
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.V_JOIN_ANGLE_END, 0);
                    FramingParameterUtils.SetParameterValue(noggingBeam, GLOBAL_PARAMETERS.END_V, false);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Beams close to the plane get the angle, and the remaining beams returned by the same
        /// call get 0. No beam of that segment is left with an angle from an earlier call.
        /// </summary>
        private static void SetVJoinAngleForTopBotomBeamsJoiningSide(ProfileSegment topSegmentClosest, Document doc,
            double angle, string vAngleParameterName, Plane sidePlane)
        {
            try
            {
                // A null segment is skipped without writing anything.
                if (topSegmentClosest != null)
                {
                    ProfileSegmentUtils.GetBeamsClosestToPlaneAndRemaining(sidePlane, topSegmentClosest, doc, out var beamsToSetFalse)
                        .ForEach(x => FramingParameterUtils.SetParameterValue(x,
                            vAngleParameterName, angle));
                    beamsToSetFalse.ForEach(x => FramingParameterUtils.SetParameterValue(x,
                        vAngleParameterName, 0));
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Mirrors the angle overload: it builds the same side plane and picks the same four
        /// closest segments, but writes a boolean V start or end flag.
        /// </summary>
        private static void SetVStartEndForPlates(TotalFrame totalFrame, FamilyInstance sideBeam, bool parameterValue,
            Document doc, XYZ sidePlaneNormal, string parameterName, EndFrameSegment sideSegment)
        {
            var sidePlane = GetSidePlane(sideBeam, sidePlaneNormal, sideSegment);

            var topLeft = totalFrame.TopLeftProfileSegmentGroup;
            var topRight = totalFrame.TopRightProfileSegmentGroup;
            var top = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, topLeft.Segments, topRight.Segments);

            var bottomLeft = totalFrame.BottomLeftProfileSegmentGroup;
            var bottomRight = totalFrame.BottomRightProfileSegmentGroup;
            var bottom = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, bottomLeft.Segments, bottomRight.Segments);

            var topCoverLeft = totalFrame.TopCover.LeftSegmentGroup;
            var topCoverRight = totalFrame.TopCover.RightSegmentGroup;
            var topCoverSegment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, topCoverLeft.Segments, topCoverRight.Segments);

            var bottomPadLeft = totalFrame.BottomPad.LeftSegmentGroup;
            var bottomPadRight = totalFrame.BottomPad.RightSegmentGroup;
            var bottomPadSegment = ProfileSegmentUtils.GetSegmentClosestToPlane(sidePlane, bottomPadLeft.Segments, bottomPadRight.Segments);

            SetVStartEndForPlates(top, doc, parameterName, parameterValue, sidePlane);
            SetVStartEndForPlates(bottom, doc, parameterName, parameterValue, sidePlane);
            SetVStartEndForPlates(topCoverSegment, doc, parameterName, parameterValue, sidePlane);
            SetVStartEndForPlates(bottomPadSegment, doc, parameterName, parameterValue, sidePlane);
        }

        /// <summary>
        /// Beams near the plane get parameterValue and the remaining beams get its inverse. For
        /// example, with true, near beams are marked V and far beams are cleared.
        /// </summary>
        private static void SetVStartEndForPlates(ProfileSegment segmentClosest, Document doc, string parameterName,
            bool parameterValue, Plane sidePlane)
        {
            try
            {
                if (segmentClosest != null)
                {
                    var beamsCloseToPlane =
                        ProfileSegmentUtils.GetBeamsClosestToPlaneAndRemaining(sidePlane, segmentClosest, doc, out var beamsFarFromPlane);

                    beamsCloseToPlane.ForEach(x =>
                        FramingParameterUtils.SetParameterValue(x, parameterName, parameterValue));
                    beamsFarFromPlane.ForEach(x =>
                        FramingParameterUtils.SetParameterValue(x, parameterName, !parameterValue));

                    // A separate try keeps a failure while writing the analytical values from
                    // affecting the V flags, which are already written.
                    try
                    {
                        // Analytical start and end values are only written when the
                        // lengthen-analytical-lines setting is off and the wood tool is not
                        // active. Otherwise they are left as they are. When written, near beams
                        // copy the segment's LengthenAnalyticalLines0 and LengthenAnalyticalLines1
                        // values and far beams get 0.
                        if (!GLOBAL_SETTINGS.LENGTHEN_ANALYTICAL_LINES && !GLOBAL_STATE.IsWoodTool())
                        {
                            foreach (var beam in beamsCloseToPlane)
                            {
                                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ANALYTICAL_START,
                                    segmentClosest.LengthenAnalyticalLines0);
                                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ANALYTICAL_END,
                                    segmentClosest.LengthenAnalyticalLines1);
                            }

                            foreach (var beam in beamsFarFromPlane)
                            {
                                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ANALYTICAL_START,
                                    0);
                                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.ANALYTICAL_END,
                                    0);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Starts from half the angle between the connecting walls: a value of 90 gives 45. The
        /// result becomes 0 when the connection config does not cut plate ends by the connection
        /// angle. When cutting is on and the joint is a non-mitered V-join, the half angle is
        /// passed through TopBottomVJoinExtender.RecalculateJoinAngleT instead.
        /// </summary>
        public static double GetAngleForTopBottomBeams(this EndFrameSegment sideSegment)
        {
            var angle = sideSegment.AngleBetweenConnectingWalls / 2;

            if (!sideSegment.ConnectionConfig.PlatesSplitInfo.CutEndByConnectionAngle)
            {
                angle = 0;
            }
            else if (sideSegment.VJoinData.IsVJoinAndNonMittered())
            {
                angle = TopBottomVJoinExtender.RecalculateJoinAngleT(sideSegment.AngleBetweenConnectingWalls / 2);
            }

            return angle;
        }
    }
}
