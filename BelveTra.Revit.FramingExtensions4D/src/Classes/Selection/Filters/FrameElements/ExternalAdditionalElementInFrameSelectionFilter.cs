/*
 * Cached-frames filter that accepts elements found as beams of an external horizontal additional
 * element in some frame. The static predicate is handed to the base class, and GetFrame reuses it
 * to find which cached frame owns a picked element.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.FrameElements
{
    public class ExternalAdditionalElementInFrameSelectionFilter : CachedFramesFilterWithExistsInFramePredicate
    {
        /// <summary>
        /// Default membership test: frames with no horizontal additional-element collection are
        /// rejected at once, and otherwise the lookup in GetAdditionalExternal decides.
        /// </summary>
        private static readonly Func<TotalFrame, Element, bool> _existInFrame = (frame, element) =>
        {
            var internalAdded = frame?.AdditionalElementsManager?.Horizontal;
            if (internalAdded != null)
            {
                return GetAdditionalExternal(frame, element) != null;
            }
            return false;
        };


        /// <summary>
        /// Keeps the external horizontal additional elements whose created segment has a beam
        /// manager and returns the first one whose manager reports the element's unique id as
        /// present; returns null if none matches or if the frame, its manager or the list is null.
        /// </summary>
        public static AdditionalElementCreateData GetAdditionalExternal(TotalFrame frame, Element element)
        {
            return frame?.AdditionalElementsManager?.GetAllHorizontal()?.Where(x => x.HorizontalAdditionalElementType.IsExternal() && x.CreatedSegment?.ProfileCurve?.FramingBeamsMngr != null)?.
                                                                               FirstOrDefault(x => x.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(element.UniqueId));

        }

        public ExternalAdditionalElementInFrameSelectionFilter()
            : this(_existInFrame)
        {
        }

        public ExternalAdditionalElementInFrameSelectionFilter(Func<TotalFrame, Element, bool> existInFrame) : base(existInFrame)
        {
        }

        /// <summary>
        /// Searches only frames already held in Cache. It uses the static predicate even when a
        /// different one was passed to the constructor.
        /// </summary>
        public TotalFrame GetFrame(Element element)
        {
            return Cache.SelectMany(x => x.Value).FirstOrDefault(x => _existInFrame.Invoke(x, element));
        }
    }
}
