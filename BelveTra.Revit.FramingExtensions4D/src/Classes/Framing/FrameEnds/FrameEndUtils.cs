/*
 * Works out the half-width offset of a frame's side end symbol and fills in which top and bottom
 * profile segments each side end segment joins. The offset method reads the end segment for one
 * side and asks it for its wall-end framing symbol's width. The join search first asks a helper
 * built from the frame, matching the end curve's end point against top segments and its start
 * point against bottom segments. When that gives no UID, it takes the closest segment from the
 * left or right profile group, and failing that the first segment of the left group.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds
{
    public static class FrameEndUtils
    {
        /// <summary>
        /// Returns half the symbol width, so a symbol 0.3 wide gives 0.15. Returns 0 when that
        /// side's wall-end config is empty. Returns fallbackValue when the frame has at most one
        /// side segment, has no segment on that side, or any step throws.
        /// </summary>
        public static double GetSideFamilySymbolOffset(
            FrameSide frameSide,
            TotalFrame frame,
            HostObjectProfileInLayer frameHostProfile,
            Document doc,
            double fallbackValue)
        {
            try
            {
                if ((frame?.SideSegments != null) && (frame.SideSegments.Count > 1))
                {
                    var segment = frame.SideSegments.FirstOrDefault(x => x.Side == frameSide);
                    if (segment != null)
                    {
                        if (segment.IsEmptyWallEndConfig())
                        {
                            return 0d;
                        }
                        else
                        {
                            // The call is made only for its out width; the symbol it returns is
                            // not kept.
                            segment.GetWallEndFramingSymbol(
                                segment.JoinType, doc,
                                frameHostProfile, frame, out double symbolWidth);
                            return symbolWidth / 2d;
                        }
                    }
                }
            }
            catch { }
            return fallbackValue;
        }

        /// <summary>
        /// Unpacks the frame's side segments and its four top/bottom profile groups, builds the
        /// lookup helper from the same frame, and hands them to the join search, which writes
        /// TopUID and BottomUID on each end segment in place.
        /// </summary>
        public static void FindSideSegmentsJoinsTo(this TotalFrame frame, Document doc)
        {
            FindSideSegmentsJoinsTo(frame.SideSegments,
                ConnectsToTopBottomProfileHelper.GetFromFrame(frame),
                frame.TopLeftProfileSegmentGroup,
                frame.TopRightProfileSegmentGroup,
                frame.BottomLeftProfileSegmentGroup,
                frame.BottomRightProfileSegmentGroup);
        }
        private static void FindSideSegmentsJoinsTo(
            List<EndFrameSegment> sideSegments,
            ConnectsToTopBottomProfileHelper helper,
            LeftProfileSegmentGroup<TopProfileSegment> topLeftSegmentGroup,
            RightProfileSegmentGroup<TopProfileSegment> topRightSegmentGroup,
            LeftProfileSegmentGroup<BottomProfileSegment> bottomLeftSegmentGroup,
            RightProfileSegmentGroup<BottomProfileSegment> bottomRightSegmentGroup)
        {
            // Null entries in the list are skipped and keep no UIDs.
            foreach (EndFrameSegment ends in sideSegments)
            {
                if (ends != null)
                {
                    ends.TopUID = helper.GetConnectedTopSegmentUid(ends.ProfileCurve.GetEndPoint());
                    ends.BottomUID = helper.GetConnectedBottomSegmentUid(ends.ProfileCurve.GetStartPoint());

                    // Null or whitespace counts as not found and starts the fallback chain; a UID
                    // already found by the helper is never replaced.
                    if (string.IsNullOrWhiteSpace(ends.TopUID))
                    {
                        try
                        {
                            var topSegment = ProfileSegmentUtils.FindClosestTo(ends, topLeftSegmentGroup, topRightSegmentGroup);
                            if (topSegment != null)
                            {
                                ends.TopUID = topSegment.UID;
                            }
                            else
                            {
                                // The first left-group segment is the last resort; if the group is
                                // null or empty, the exception is swallowed and TopUID stays
                                // blank.
                                ends.TopUID = topLeftSegmentGroup.Segments[0].UID;
                            }
                        }
                        catch { }
                    }

                    if (string.IsNullOrWhiteSpace(ends.BottomUID))
                    {
                        try
                        {
                            var bottomSegment = ProfileSegmentUtils.FindClosestTo(ends, bottomLeftSegmentGroup, bottomRightSegmentGroup);
                            if (bottomSegment != null)
                            {
                                ends.BottomUID = bottomSegment.UID;
                            }
                            else
                            {
                                // Same last resort for the bottom. An empty or null left bottom
                                // group leaves BottomUID blank without stopping the loop.
                                ends.BottomUID = bottomLeftSegmentGroup.Segments[0].UID;
                            }
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
