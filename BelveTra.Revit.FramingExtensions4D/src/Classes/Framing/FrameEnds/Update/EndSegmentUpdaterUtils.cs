/*
 * Brings a list of current end frame segments into line with a needed list, in place.
 * UpdateCurrentFromNeeded picks a path by comparing counts. With equal counts, each current entry
 * is replaced by the needed entry's CloneWithUID, which is given the current entry. With more
 * needed, the extra needed entries are appended and then every position is cloned over. With fewer
 * needed, the shared positions are cloned over, the framing beams of the surplus entries are
 * removed from the document, and the surplus is cut from the list. All exceptions are swallowed,
 * so a failure can leave the list partly updated.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.Update
{
    public static class EndSegmentUpdaterUtils
    {
        /// <summary>
        /// A null list throws on Count, and the exception is swallowed without changing anything.
        /// </summary>
        public static void UpdateCurrentFromNeeded(List<DataClasses.EndFrameSegment> neededSideSegments, List<DataClasses.EndFrameSegment> currentSideSegments, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                if (neededSideSegments.Count == currentSideSegments.Count)
                {
                    UpdateEqualCountVerticalSideSegmentGroup(currentSideSegments, neededSideSegments);
                }
                else if (neededSideSegments.Count > currentSideSegments.Count)
                {
                    UpdateUnEqualCountAddVerticalSideSegmentGroup(currentSideSegments, neededSideSegments);
                }
                else if (neededSideSegments.Count < currentSideSegments.Count)
                {
                    UpdateUnEqualCountDeleteVerticalSideSegmentGroup(currentSideSegments, neededSideSegments, doc);
                }
            }
            catch { }
        }

        private static void UpdateUnEqualCountDeleteVerticalSideSegmentGroup(List<DataClasses.EndFrameSegment> toUpdateSegmentGroup, List<DataClasses.EndFrameSegment> updateFromSegmentGroup, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                // Shared positions are replaced before the surplus is handled. For example, with 5
                // current and 3 needed, indices 0 to 2 are replaced here.
                UpdateEqualCountOrMoreVerticalSideSegmentGroup(toUpdateSegmentGroup, updateFromSegmentGroup);

                if (toUpdateSegmentGroup != null && updateFromSegmentGroup != null)
                {
                    if (toUpdateSegmentGroup.Count > 0)
                    {
                        for (int i = updateFromSegmentGroup.Count; i < toUpdateSegmentGroup.Count; i++)
                        {
                            // Only the first FramingBeams entry of each surplus segment is removed
                            // from the document. In the 5-to-3 example this applies to indices 3
                            // and 4.
                            if (toUpdateSegmentGroup[i].ProfileCurve.HasFramingBeams())
                            {
                                toUpdateSegmentGroup[i].ProfileCurve.FramingBeamsMngr.FramingBeams[0].RemoveAll(doc);
                            }
                        }
                        // Trims the list to the needed count. In the 5-to-3 example this is
                        // RemoveRange(3, 2).
                        toUpdateSegmentGroup.RemoveRange(updateFromSegmentGroup.Count, toUpdateSegmentGroup.Count - updateFromSegmentGroup.Count);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Indexes only up to the needed count, so the current list must be at least that long.
        /// </summary>
        private static void UpdateEqualCountOrMoreVerticalSideSegmentGroup(List<DataClasses.EndFrameSegment> toUpdateSegmentGroup, List<DataClasses.EndFrameSegment> updateFromSegmentGroup)
        {
            for (int i = 0; i < updateFromSegmentGroup.Count; i++)
            {
                toUpdateSegmentGroup[i] = updateFromSegmentGroup[i].CloneWithUID(toUpdateSegmentGroup[i]);
            }
        }

        private static void UpdateUnEqualCountAddVerticalSideSegmentGroup(List<DataClasses.EndFrameSegment> toUpdateSegmentGroup, List<DataClasses.EndFrameSegment> updateFromSegmentGroup)
        {
            try
            {
                //if able to add - do so
                if (toUpdateSegmentGroup != null && updateFromSegmentGroup != null)
                {
                    for (int i = toUpdateSegmentGroup.Count; i < updateFromSegmentGroup.Count; i++)
                    {
                        // Appended entries are the needed objects themselves. The pass below then
                        // replaces each of them with its own CloneWithUID.
                        toUpdateSegmentGroup.Add(updateFromSegmentGroup[i]);
                    }
                }

                UpdateEqualCountOrLessVerticalSideSegmentGroup(toUpdateSegmentGroup, updateFromSegmentGroup);
            }
            catch { }
        }

        private static void UpdateEqualCountVerticalSideSegmentGroup(List<DataClasses.EndFrameSegment> toUpdateSegmentGroup, List<DataClasses.EndFrameSegment> updateFromSegmentGroup)
        {
            try
            {
                if (toUpdateSegmentGroup != null && updateFromSegmentGroup != null && toUpdateSegmentGroup.Count == updateFromSegmentGroup.Count)
                {
                    UpdateEqualCountOrLessVerticalSideSegmentGroup(toUpdateSegmentGroup, updateFromSegmentGroup);
                }
            }
            catch { }
        }

        private static void UpdateEqualCountOrLessVerticalSideSegmentGroup(List<DataClasses.EndFrameSegment> toUpdateSegmentGroup, List<DataClasses.EndFrameSegment> updateFromSegmentGroup)
        {
            // Indexes by the current count, so the needed list must be at least that long. Both
            // callers have equal counts by this point.
            for (int i = 0; i < toUpdateSegmentGroup.Count; i++)
            {
                toUpdateSegmentGroup[i] = updateFromSegmentGroup[i].CloneWithUID(toUpdateSegmentGroup[i]);
            }
        }
    }
}
