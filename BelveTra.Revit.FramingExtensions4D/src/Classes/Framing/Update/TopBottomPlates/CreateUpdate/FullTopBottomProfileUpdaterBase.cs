using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    /// <summary>
    /// Steps shared by the top and bottom plate updaters: which profile segments get plates, the
    /// end planes at the wall sides, and the pieces of a split plate (lock state, split-end
    /// settings and parameters).
    /// </summary>
    public static class FullTopBottomProfileUpdaterBase
    {
        /// <summary>
        /// When true, a plate end is tied to the side beam of the frame end even when the two do
        /// not touch.
        /// </summary>
        public static bool IsNewWayOfDetectingLengthenParametersForSplitted = false;

        /// <summary>
        /// A segment without a curve gets no plate; with corner ridges a vertical step of the
        /// profile is framed by the ridge studs, not by a plate.
        /// </summary>
        public static bool TopProfileIsValid(ProfileSegment segment, XYZ bottomToTop, bool isCornerRidges)
        {
            if (segment?.ProfileCurve?.GetCurve() == null) return false;

            return !(isCornerRidges && segment.IsParallel(bottomToTop));
        }

        /// <summary>
        /// A plate end at the left or right wall side that has no end plane yet gets the plane of
        /// the wall side through that end of curve, so that rows moved off the profile line end
        /// flush with the wall. Headers and sills never end at a wall side.
        /// </summary>
        public static void AddWallSideOffsetsIfNeeded(ProfileSegment segment, Curve curve, XYZ leftToRight, bool isHeader, bool isSill)
        {
            if (segment == null || curve == null || leftToRight == null || isHeader || isSill) return;

            var startIsLeft = curve.GetEndPoint(0).DotProduct(leftToRight) <= curve.GetEndPoint(1).DotProduct(leftToRight);

            if (segment.IsEndLeft) SetWallSidePlane(segment, curve, leftToRight, startIsLeft);
            if (segment.IsEndRight) SetWallSidePlane(segment, curve, leftToRight, !startIsLeft);
        }

        private static void SetWallSidePlane(ProfileSegment segment, Curve curve, XYZ leftToRight, bool atStart)
        {
            if (atStart && segment.LeftLengthen == null)
                segment.LeftLengthen = new EndLengthen(leftToRight, curve.GetEndPoint(0));
            else if (!atStart && segment.RightLengthen == null)
                segment.RightLengthen = new EndLengthen(leftToRight, curve.GetEndPoint(1));
        }

        /// <summary>
        /// True when the piece's beam is locked (lock parameter or pinned): it is then left as it
        /// is. Otherwise, with applySplitSettings, the settings stored at the piece's split ends
        /// (build in place, link to wall, lengthening) are written to the beam;
        /// buildInPlaceIsSet tells whether any were.
        /// </summary>
        public static bool InitSplitBeamGetIsLockedPosition(FramingBeam split, FamilyInstance beam, ProfileSegment splitSegment, bool applySplitSettings, out bool buildInPlaceIsSet)
        {
            buildInPlaceIsSet = false;
            if (beam == null || split == null) return false;

            if (BeamCreator.IsBeamLocked(beam)) return true;

            if (applySplitSettings)
            {
                foreach (var atStart in new[] { true, false })
                {
                    var info = split.GetSplitInfo(atStart, false);
                    if (info?.FrameEndSplitData != null)
                    {
                        // Frame-end data belongs to the end away from the split.
                        info.FrameEndSplitData.SetToElement(beam, atStart);
                        buildInPlaceIsSet = true;
                    }
                    else if (info?.AutoPlateSplitData != null)
                    {
                        var name = atStart ? GLOBAL_PARAMETERS.GetBeamLenghthenStartParameterName() : GLOBAL_PARAMETERS.GetBeamLenghthenEndParameterName();
                        FramingParameterUtils.SetParameterValue(beam, name, info.AutoPlateSplitData.LengthenDistance);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The segment of one piece of a split plate: the values of the unsplit segment on the
        /// part of its profile curve under insertCurve. An end inside the plate (a split) loses
        /// the unsplit segment's end data and is cut plumb (slope). segment is filled when given,
        /// else a new one is made.
        /// </summary>
        public static ProfileSegment GetSplitSegmentParameters(Curve unSplitInsertCurve, Curve insertCurve, FramingBeam split, ProfileSegment unSplitSegment, double slope, ProfileSegment segment = null)
        {
            segment = segment ?? new ProfileSegment { ProfileCurve = new ProfileCurve(unSplitSegment.ProfileCurve.GetCurve()) };
            segment.UpdateInfo(unSplitSegment, true);

            var profile = unSplitSegment.ProfileCurve.GetCurve();
            if (profile is Line line)
            {
                var p0 = line.GetEndPoint(0);
                var d = line.Direction;
                var start = p0 + d * (insertCurve.GetEndPoint(0) - p0).DotProduct(d);
                var end = p0 + d * (insertCurve.GetEndPoint(1) - p0).DotProduct(d);
                if (start.DistanceTo(end) > 1e-9)
                    segment.ProfileCurve.SetCurve(Line.CreateBound(start, end));
            }
            segment.Length = segment.ProfileCurve.GetLength();

            var tolerance = 1e-6;
            if (insertCurve.GetEndPoint(0).DistanceTo(unSplitInsertCurve.GetEndPoint(0)) > tolerance)
            {
                segment.LeftLengthen = null;
                segment.JoinsToOnStart = null;
                segment.StartFlange = -99d;
                segment.StartIsCuttedByOpening = false;
                segment.IsTConnectionStart = false;
                segment.IsEndLeft = false;
                segment.SlopeP0 = slope;
            }
            if (insertCurve.GetEndPoint(1).DistanceTo(unSplitInsertCurve.GetEndPoint(1)) > tolerance)
            {
                segment.RightLengthen = null;
                segment.JoinsToOnEnd = null;
                segment.EndFlange = -99d;
                segment.EndIsCuttedByOpening = false;
                segment.IsTConnectionEnd = false;
                segment.IsEndRight = false;
                segment.SlopeP1 = slope;
            }

            return segment;
        }

        /// <summary>
        /// A piece that ends at a gap in the layer at a T join takes that join's settings at
        /// the gap end.
        /// </summary>
        public static void ApplyGapInLayerSettings(FamilyInstance beam, FramingBeam split)
        {
            if (beam == null || split == null) return;

            foreach (var atStart in new[] { true, false })
            {
                // SetToElement writes to the end away from the split end it is told about.
                split.GetSplitInfo(atStart, true)?.FrameEndSplitData?.SetToElement(beam, !atStart);
            }
        }

        /// <summary>
        /// Marks the split ends of a piece and cuts them plumb: their end slope is the plate's
        /// slope.
        /// </summary>
        public static void SetSplitParameters(FamilyInstance beam, double slope, bool hasStartSplit, bool hasEndSplit)
        {
            if (beam == null) return;

            if (hasStartSplit)
            {
                BeamCreator.SetBeamStartIsSplited(beam);
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_START, slope);
            }
            if (hasEndSplit)
            {
                BeamCreator.SetBeamEndIsSplited(beam);
                FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_SLOPE_ANGLE_END, slope);
            }
        }

        /// <summary>
        /// True for a vertical plate piece shorter than the minimal length of a vertical stud.
        /// </summary>
        public static bool IfVerticalAndLengthIsLessThenMinAllowed(TotalFrame frame, Curve insertCurve)
        {
            if (frame == null || insertCurve == null) return false;

            var bottomToTop = frame.CommonWallFrameInfo.FrameV.BottomToTop;
            if (!insertCurve.GetVectorOfCurve().IsVectorsEqualAnySide(bottomToTop)) return false;

            return insertCurve.Length < frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(StudType.VerticalStud);
        }
    }
}
