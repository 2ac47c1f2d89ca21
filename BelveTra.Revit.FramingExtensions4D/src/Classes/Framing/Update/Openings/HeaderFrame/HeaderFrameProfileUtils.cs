/*
 * Helpers for header-frame geometry, used by HeaderFrameManager's stud update and by other
 * callers. They build a makeshift header profile that pairs each top and bottom line with its
 * segment UID, beam and stud type. They also find the outermost points of that profile, find the
 * first of its lines that a given line crosses, and test whether a profile's top or bottom edge
 * contains any curve that is not horizontal.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public static class HeaderFrameProfileUtils
    {
        /// <summary>
        /// Returns an empty profile when the opening data is missing. Because the body is wrapped
        /// in a catch that swallows everything, a failure part way returns the profile filled only
        /// up to that point.
        /// </summary>
        public static MakeshiftHeaderFrameProfile FormMakeshiftHeaderFrameProfile(FrameOpening fOpening, Document doc,
                                                                                    DataClasses.Opening.Header.OpeningHeaderFrame fOpeningHeaderFrame)
        {
            var profile = new MakeshiftHeaderFrameProfile();
            try
            {
                if (fOpening != null && fOpening.OpeningInfo != null && fOpening.OpeningInfo.ProfileOfOpening != null)
                {
                    var headerBeam = fOpening.OpeningHeader.GetFirstHeaderBeam(doc);
                    if (headerBeam == null)
                    {
                        // Without a header beam, the top line is the header top segment's curve,
                        // cast to Line, and the beam stored with it is null.
                        profile.Top = new List<LineBeamAndSegmentUID>(
                            new[] {new LineBeamAndSegmentUID(
                                fOpening.OpeningHeader.TopSegment.ProfileCurve.GetCurve() as Line,
                                fOpening.OpeningHeader.TopSegment.UID,
                                fOpening.OpeningHeader.GetFirstHeaderBeam(doc), Mark.StudType.HeaderStud)});
                    }
                    else
                    {
                        // With a header beam, the top line is a copy of the beam's location line.
                        profile.Top = new List<LineBeamAndSegmentUID>(new[]{ new LineBeamAndSegmentUID(
                            headerBeam.GetLocationCurveLineAsCopy(),
                            fOpening.OpeningHeader.TopSegment.UID,
                            fOpening.OpeningHeader.GetFirstHeaderBeam(doc), Mark.StudType.HeaderStud)});
                    }

                    profile.Bottom = new List<LineBeamAndSegmentUID>();
                    // Adds one bottom entry per header-frame segment, in segment order. Each uses
                    // the first beam's location line, or the segment's profile line when the
                    // segment has no beam.
                    foreach (var segment_i in fOpeningHeaderFrame.Segments.Segments)
                    {

                        var beam_i = segment_i.GetAllBeams(doc).FirstOrDefault();
                        if (beam_i != null)
                        {
                            profile.Bottom.Add(new LineBeamAndSegmentUID(beam_i.GetLocationCurveLineAsCopy(), segment_i.UID, beam_i, Mark.StudType.HeaderFrameBottom));
                        }
                        else
                        {
                            profile.Bottom.Add(new LineBeamAndSegmentUID(segment_i.ProfileCurve.GetLine(), segment_i.UID, null, Mark.StudType.HeaderFrameBottom));
                        }
                    }

                    // Left and Right are filled with default-constructed entries only.
                    profile.Left = new LineBeamAndSegmentUID();
                    profile.Right = new LineBeamAndSegmentUID();
                }
            }
            catch
            {
            }
            return profile;
        }

        /// <summary>
        /// Both outputs stay null when profile is null. Otherwise each side starts from the extreme
        /// point of the top lines along leftVector, and the bottom line's point replaces it when
        /// the comparer ranks that point greater in that direction, or in the opposite direction
        /// for the right side.
        /// </summary>
        public static void GetLeftRightPointsOfFrameProfile(MakeshiftHeaderFrameProfile profile, XYZ leftVector,
                                                            out XYZ left, out XYZ right)
        {
            left = null;
            right = null;
            if (profile != null)
            {
                var topEl = profile.Top.Select(x => x.SegmentLine);
                topEl.GetMostDistantPointsOfCurves(leftVector, out var topLeft, out var topRight);

                var bottomEl = profile.Bottom.Select(x => x.SegmentLine);
                bottomEl.GetMostDistantPointsOfCurves(leftVector, out var bottomLeft, out var bottomRight);

                left = topLeft;
                right = topRight;

                XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(leftVector);
                if (comparer.IsGreater(bottomLeft, topLeft))
                {
                    left = bottomLeft;
                }

                comparer = new XYZ_ByDirectionComparer(leftVector.Negate());
                if (comparer.IsGreater(bottomRight, topRight))
                {
                    right = bottomRight;
                }
            }
        }

        /// <summary>
        /// Checks the segments in list order and returns the first crossing found, with the segment
        /// that produced it. When none cross, both the point and the out segment are null.
        /// </summary>
        public static XYZ GetIntersectionPoint(
            List<LineBeamAndSegmentUID> segments, Line intersectLine,
            out LineBeamAndSegmentUID intersectingSegment)
        {
            intersectingSegment = null;
            foreach (var segment in segments)
            {
                var segmentI = segment.SegmentLine;
                var intrPoint = segmentI.GetCurvesIntersectionPoint(intersectLine);

                if (intrPoint != null)
                {
                    intersectingSegment = segment;
                    return intrPoint;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when any top curve is not parallel, in either direction, to
        /// horizontalVector. It returns false for a null profile, null or empty top curves, or any
        /// exception.
        /// </summary>
        public static bool IsTopProfileComplex(ProfileCurveModel profile, XYZ horizontalVector)
        {
            try
            {
                if (profile != null && profile.TopCurves != null && profile.TopCurves.Count > 0)
                {
                    return profile.TopCurves.Any(topProfileCurve => !topProfileCurve.GetVectorOfCurve().IsVectorsEqualAnySide(horizontalVector));
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Same test as IsTopProfileComplex, applied to the bottom curves.
        /// </summary>
        public static bool IsBottomProfileComplex(ProfileCurveModel profile, XYZ horizontalVector)
        {
            try
            {
                if (profile != null && profile.BottomCurves != null && profile.BottomCurves.Count > 0)
                {
                    return profile.BottomCurves.Any(curve => !curve.GetVectorOfCurve().IsVectorsEqualAnySide(horizontalVector));
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
