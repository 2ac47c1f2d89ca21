/*
 * Writes the start and end slope parameters of a vertical framing member from the profile segments
 * that bound it in a frame. The method looks up the top and bottom profiles by the segment's UIDs,
 * turns each profile curve into a vector and derives a slope from it against the frame's FrameV
 * direction. Each end is handled on its own, and BeamCreator can optionally slope the beam's
 * geometry before the parameter is set.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class VerticalFrameSegmentUtils
    {
        /// <summary>
        /// Writes SLOPE_END from the top profile and SLOPE_START from the bottom profile. When
        /// setSpecificSlope is true, it also applies the beam's geometric slope. A missing profile
        /// skips only its own end.
        /// </summary>
        public static void SetTopAngleParameters(Element beam, VerticalFrameSegment segment, TotalFrame frame, bool setSpecificSlope)
        {
            // Any exception is caught and dropped, so a throw while handling the top end also
            // leaves the bottom end unwritten.
            try
            {
                // If any of the three arguments is null, no parameter is touched.
                if (frame != null && beam != null && segment != null)
                {
                    var topProfile = Services.Search.SegmentsInFameExtensions.SearchTopProfileSegment(frame, segment.TopUID);
                    if (topProfile != null)
                    {
                        var topCurve = topProfile.ProfileCurve.GetVector();
                        double slopeEnd = BeamCreator.GetSlope(topCurve, frame.CommonWallFrameInfo.FrameV,
                            frame.IsTopRotateBySlope(topProfile));

                        // The slope value is computed before this branch, so the stored parameter
                        // is the same whether or not the geometry is changed.
                        if (setSpecificSlope)
                        {
                            BeamCreator.SetTopSlope(beam, topCurve, frame.CommonWallFrameInfo.FrameV,
                                frame.IsTopRotateBySlope(topProfile), false, false, true);
                        }
                        // SLOPE_END is written even when it is zero, like SLOPE_START below.
                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_END, slopeEnd);
                    }

                    // The bottom lookup runs whether or not a top profile was found.
                    var bottomProfile = Services.Search.SegmentsInFameExtensions.SearchBottomProfileSegment(frame, segment.BottomUID);
                    if (bottomProfile != null)
                    {
                        var bottomCurve = bottomProfile.ProfileCurve.GetVector();
                        double slopeStart = BeamCreator.GetSlope(bottomCurve, frame.CommonWallFrameInfo.FrameV,
                            frame.IsBottomRotateBySlope(bottomProfile));

                        if (setSpecificSlope)
                        {
                            BeamCreator.SetBottomSlope(beam, bottomCurve, frame.CommonWallFrameInfo.FrameV,
                                frame.IsBottomRotateBySlope(bottomProfile), false, false, true);
                        }

                        FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SLOPE_START, slopeStart);
                    }
                }
            }
            catch
            {

            }
        }
    }
}
