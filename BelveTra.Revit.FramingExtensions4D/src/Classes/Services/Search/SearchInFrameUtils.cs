/*
 * Static helpers that find vertical stud segments in a TotalFrame by unique id. Segment lookup
 * either reuses a list passed in by the caller or builds one from the frame, sorted from its
 * start. The beam-number lookup counts only beams facing along the frame's left-to-right
 * direction. The membership and stud-type checks both go through FindAnySegmentByBeamUid. Each
 * method swallows exceptions and returns a fallback: null, "0", false or StudType.INVALID.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.Search
{
    public static class SearchInFrameUtils
    {
        public static VerticalFrameSegment FindVerticalSegmentBySegmentUid(
            TotalFrame frame,
            Document doc,
            string segmentUid,
            bool includeSegmentsWithNoBeams = true,
            bool includeKings = true,
            string beamNumberInSegment = "0",
            List<VerticalFrameSegment> allVerticalRealBeamLines = null) 
        {
            try
            {
                // Passing a precomputed list skips rebuilding the segments, and the two include
                // flags are then ignored.
                if (allVerticalRealBeamLines == null)
                {
                    allVerticalRealBeamLines = GetSegments(frame, doc, includeSegmentsWithNoBeams, includeKings);
                }

                VerticalFrameSegment result = allVerticalRealBeamLines.FirstOrDefault(x => x.UID == segmentUid);
                if (result != null)
                {
                    // This is reached only after a direct UID match. Segments whose TMP_TAG3
                    // equals the requested uid form a group, and the member whose TMP_TAG2 equals
                    // beamNumberInSegment replaces the direct match. If no member matches, the
                    // direct match is kept.
                    List<VerticalFrameSegment> tmpTag3GroupSegments = allVerticalRealBeamLines.FindAll(x => x.TMP_TAG3 == segmentUid);
                    if (tmpTag3GroupSegments.Any())
                    {
                        VerticalFrameSegment checkResult = tmpTag3GroupSegments.Find(x => x.TMP_TAG2 == beamNumberInSegment);
                        if (checkResult != null)
                        {
                            result = checkResult;
                        }
                    }
                }

                return result;
            }
            catch
            {
                // ignored
            }

            return null;
        }

        public static List<VerticalFrameSegment> GetSegments(TotalFrame frame, Document doc, bool includeSegmentsWithNoBeams = true, bool includeKings = true, bool includeAdditionalStuds = true)
        {
            // Only the named flags vary here; the three literal true arguments are fixed for every
            // caller of this helper.
            List<VerticalFrameSegment> allVerticalRealBeamLines = frame.GetVerticalSegmentsSortedFromStart(doc, true, true, includeSegmentsWithNoBeams, includeKings, true, includeAdditionalStuds);

            return allVerticalRealBeamLines;
        }

        public static string GetBeamNumberInSegment(this TotalFrame frame, string segmentBeamUid, Document doc)
        {
            try
            {
                VerticalFrameSegment segment = frame.FindVerticalSegmentByBeamUid(segmentBeamUid);
                if (segment != null)
                {
                    List<FamilyInstance> testAllBeams = segment.GetAllBeams(doc);
                    int counter = 0;
                    // The counter advances only for beams facing either way along the frame's
                    // left-to-right vector. For example, with beams A (aligned), B (not aligned)
                    // and C (aligned), asking for C returns "1".
                    foreach (FamilyInstance fi in testAllBeams)
                    {
                        if (fi.FacingOrientation.IsVectorsEqualAnySide(frame.CommonWallFrameInfo.FrameV.LeftToRight))
                        {
                            if (fi.UniqueId == segmentBeamUid)
                            {
                                return counter.ToString();
                            }

                            counter++;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // "0" is also returned when the segment is not found or the beam is not aligned, so
            // this result cannot be told apart from the first beam.
            return "0";
        }

        public static bool IsFrameContainingElement(this TotalFrame frame, Element element)
        {
            try
            {
                if (frame != null && element != null)
                {
                    StudType tmp = StudType.INVALID;
                    // The out stud type is discarded; only whether any segment was found matters
                    // here.
                    VerticalFrameSegment segment = frame.FindAnySegmentByBeamUid(element.UniqueId, out tmp);
                    return segment != null;
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }

        public static StudType GetStudTypeOfElement(this TotalFrame frame, Element element)
        {
            StudType result = StudType.INVALID;
            try
            {
                if (frame != null && element != null)
                {
                    // If the frame or element is null, or the lookup throws, result stays INVALID;
                    // otherwise it holds whatever the lookup writes out.
                    frame.FindAnySegmentByBeamUid(element.UniqueId, out result);
                }
            }
            catch
            {
                // ignored
            }
            return result;
        }
    }
}
