/*
 * Accepts framing elements that belong to a nogging in a TotalFrame. When a frame is given to the
 * constructor, only that frame is searched. Otherwise the CachedFramesFilter base keeps frame
 * lists keyed by framing-host UniqueId, and its predicate asks whether a frame finds noggings for
 * the element's UniqueId. On a cache miss, the host's frames are loaded once and stored, and the
 * first frame that contains the element is checked.
 */
using System.Linq;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class OnlyNoggingsSelectionFilter : CachedFramesFilter, ISelectionFilter
    {
        /// <summary>
        /// When set, this frame replaces the whole cache and host lookup path in AllowElement.
        /// </summary>
        private readonly TotalFrame _neededFrame;

        /// <summary>
        /// The chained parameterless constructor installs the nogging predicate in the base before
        /// the fixed frame is stored.
        /// </summary>
        public OnlyNoggingsSelectionFilter(TotalFrame neededFrame)
            : this() => _neededFrame = neededFrame;

        public OnlyNoggingsSelectionFilter()
            : base((TotalFrame frame, Element element) => frame.SearchNoggingsByBeamUid(element.UniqueId) != null) { }

        public bool AllowElement(Element elem)
        {
            try
            {
                StudInfo studInfo = StudInfo.GetStudInfoFromElement(elem);

                if (studInfo != null)
                {
                    if (_neededFrame != null)
                        return _neededFrame.SearchNoggingsByBeamUid(elem.UniqueId) != null;

                    // Scans every cached frame with the nogging predicate, so an element covered
                    // by an earlier host load is accepted without reading its host again.
                    if (CheckInCache(elem))
                        return true;

                    FramingHost framingHost = studInfo.GetFrameHost(elem.Document);

                    if (framingHost != null)
                    {
                        // A host whose frames are already cached but which gave no match in the
                        // scan above falls through to false, and its frames are not searched
                        // again.
                        if (!IsInCache(framingHost.UniqueId))
                        {
                            var frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                            if (frames != null)
                            {
                                AddToCache(framingHost.UniqueId, frames);
                                StudType studType = StudType.TypeNotDefined;
                                // Only the first frame holding any segment with the element's
                                // UniqueId is asked for noggings; later frames of the same host
                                // are not tried.
                                var frame = frames.FirstOrDefault(x => x.FindAnySegmentByBeamUid(elem.UniqueId, out studType) != null);
                                if (frame != null)
                                    return frame.SearchNoggingsByBeamUid(elem.UniqueId) != null;
                            }
                        }
                    }
                }
            }
            catch { }
            // Reached for elements without stud info, elements with no framing host, cached hosts
            // without a match, null frame lists and any exception thrown above.
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
