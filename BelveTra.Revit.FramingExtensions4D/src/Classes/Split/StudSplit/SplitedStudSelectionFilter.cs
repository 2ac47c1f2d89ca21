/*
 * Wraps another selection filter so that, among the elements it allows, only studs produced by the
 * split-stud command pass. For each candidate it first checks frames cached from earlier calls. If
 * a cached frame contains the element, that frame alone decides and no new frame lookup runs.
 * Otherwise it resolves the stud's frame and validates it, caching the frame only when validation
 * fails, so later studs of the same frame skip the lookup. References are never allowed, and any
 * exception rejects the element.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
    using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
    using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
    using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI.Selection;
    using System.Collections.Generic;

    public class SplitedStudSelectionFilter : ISelectionFilter
    {
        private readonly ISelectionFilter _studFilter;
        /// <summary>
        /// Frames kept for the life of this filter instance; nothing shown removes entries.
        /// </summary>
        private readonly List<TotalFrame> _cache = new List<TotalFrame>();

        public SplitedStudSelectionFilter(ISelectionFilter studFilter)
        {
            _studFilter = studFilter;
        }

        public bool AllowElement(Element elem)
        {
            if (_studFilter.AllowElement(elem))
            {
                try
                {
                    // A true result means a cached frame already proved the stud was split. A
                    // false result with continueSearch still true means no cached frame contained
                    // the stud.
                    if (CheckInCache(elem, out bool continueSearch))
                    {
                        return true;
                    }

                    if (continueSearch)
                    {
                        var frame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(elem);

                        // Frames without CommonWallFrameInfo are neither validated nor cached, so
                        // their studs trigger a new lookup on every call.
                        if (frame != null && frame.CommonWallFrameInfo != null)
                        {
                            if (IsValid(frame, elem))
                            {
                                return true;
                            }
                            else
                            {
                                _cache.Add(frame);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return false;
        }

        public bool AllowReference(Autodesk.Revit.DB.Reference reference, Autodesk.Revit.DB.XYZ position)
        {
            return false;
        }

        /// <summary>
        /// continueSearch becomes false as soon as any cached frame contains the element, even if
        /// validation then fails. That makes AllowElement reject the stud without a fresh lookup.
        /// </summary>
        private bool CheckInCache(Element elem, out bool continueSearch)
        {
            continueSearch = true;
            try
            {
                foreach (var frame in _cache)
                {
                    if (SegmentsInFameExtensions.FindAnySegmentByBeamUid(frame, elem.UniqueId, out StudType typeStud) != null)
                    {
                        continueSearch = false;

                        if (IsValid(frame, elem))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Maps the split stud back to its original vertical segment and that segment's beam index,
        /// then asks the frame's stud-split repository whether that UID and index pair is recorded.
        /// An unresolved segment or any exception yields false.
        /// </summary>
        public bool IsValid(TotalFrame frame, Element elem)
        {
            try
            {
                var originalStudSegment = VerticalFreeNoggingsFromHorSplitter.GetVerticalOriginalSegmentFromSplitedStudInstaceUid(frame, elem.Document, elem.UniqueId,
                    out string origStudIndex);

                if (originalStudSegment != null)
                {
                    return frame.SplitsOfFrame.StudSplits.IsOriginalStudSplitBySplitStudCommand(StudSplitter.GetStudSegmentUid(originalStudSegment), origStudIndex);
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
