using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Stud lookups on a frame. The studs are the segments of the frame's vertical segment groups
    /// (both sides); the middle (ridge) stud is kept apart and is added only on request.
    /// </summary>
    public static class TotalFrameGetElementsExtensions
    {
        /// <summary>
        /// Stud segments of the frame, left groups then right groups in stored order, then the
        /// middle stud when <paramref name="includeMiddleStuds"/> is set. Null groups and segments
        /// are skipped; a null frame gives an empty list.
        /// </summary>
        public static List<VerticalFrameSegment> GetStudSegments(this TotalFrame frame, bool includeMiddleStuds = false)
        {
            var result = new List<VerticalFrameSegment>();
            if (frame == null)
            {
                return result;
            }
            if (frame.VerticalSegmentGroups != null)
            {
                foreach (var group in frame.VerticalSegmentGroups)
                {
                    if (group?.Segments == null)
                    {
                        continue;
                    }
                    result.AddRange(group.Segments.Where(x => x != null));
                }
            }
            if (includeMiddleStuds)
            {
                var middle = frame.MiddleStudManager?.Segment;
                if (middle != null && !result.Contains(middle))
                {
                    result.Add(middle);
                }
            }
            return result;
        }

        /// <summary>
        /// Beams of all stud segments (without the middle stud), in segment order.
        /// </summary>
        public static List<FamilyInstance> GetStudBeams(this TotalFrame frame, Document doc, bool includeMiddleStuds = false)
        {
            return frame.GetStudSegments(includeMiddleStuds)
                .SelectMany(x => x.GetAllBeams(doc) ?? new List<FamilyInstance>())
                .Where(x => x != null)
                .ToList();
        }

        /// <summary>
        /// Beams of the middle (ridge) stud, or an empty list.
        /// </summary>
        public static List<FamilyInstance> GetMiddleStudBeams(this TotalFrame frame, Document doc)
        {
            return frame?.MiddleStudManager?.Segment?.GetAllBeams(doc)?.Where(x => x != null).ToList() ?? new List<FamilyInstance>();
        }

        /// <summary>
        /// Joint block of the frame's studs (the default vertical stud settings), or null.
        /// </summary>
        public static CustomConnectionBase GetStudBlock(TotalFrame frame)
        {
            return frame?.GetStudBlock();
        }
    }
}
