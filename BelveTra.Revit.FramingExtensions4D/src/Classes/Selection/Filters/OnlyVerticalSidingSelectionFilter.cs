/*
 * Accepts elements that the stud filter allows and that appear as vertical noggings in a
 * TotalFrame of their framing host. Frames are cached per host UniqueId by the CachedFramesFilter
 * base. A cache hit under the constructor's predicate accepts at once, while an uncached host has
 * its frames loaded, stored, and searched for the first frame that holds the element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class OnlyVerticalSidingSelectionFilter : CachedFramesFilter, ISelectionFilter
    {
        /// <summary>
        /// Default predicate: a frame holds the element when a vertical-nogging search by the
        /// element's UniqueId returns a result.
        /// </summary>
        public static readonly Func<TotalFrame, Element, bool> ExistInFrame = (TotalFrame frame, Element element) =>
            frame.SearchVerticalNoggingsByBeamUid(element.UniqueId) != null;

        /// <summary>
        /// A StudSelectionFilter created in the constructor, which every element must pass before
        /// any frame lookup.
        /// </summary>
        private readonly ISelectionFilter _frameStudFilter;
        public OnlyVerticalSidingSelectionFilter() : this(ExistInFrame) { }

        public OnlyVerticalSidingSelectionFilter(Func<TotalFrame, Element, bool> existInFrame)
            : base(existInFrame) => _frameStudFilter = new StudSelectionFilter();

        public bool AllowElement(Element elem)
        {
            try
            {
                if (_frameStudFilter.AllowElement(elem))
                {
                    // Tests the element against every frame already cached from earlier hosts,
                    // before reading stud info or the host.
                    if (CheckInCache(elem))
                        return true;

                    // If stud info comes back null, this call throws and the catch below turns it
                    // into a rejection.
                    FramingHost framingHost = StudInfo.GetStudInfoFromElement(elem).GetFrameHost(elem.Document);

                    if (framingHost != null)
                    {
                        // A host already cached that missed the scan above is rejected without
                        // searching its frames again.
                        if (!IsInCache(framingHost.UniqueId))
                        {
                            var frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                            if (frames != null)
                            {
                                AddToCache(framingHost.UniqueId, frames);
                                var frame = frames.FirstOrDefault(x => x.FindAnySegmentByBeamUid(elem.UniqueId, out _) != null);
                                if (frame != null)
                                    return ExistInFrame(frame, elem);
                            }
                        }
                    }
                }
            }
            catch { }
            // Reached for non-stud elements, missing hosts, cached hosts without a match, null
            // frame lists, elements in no frame, and exceptions.
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
