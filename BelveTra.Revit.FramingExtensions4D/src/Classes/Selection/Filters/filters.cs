/*
 * Defines frame-aware selection filters and their shared frame cache. CachedFramesFilter stores
 * the TotalFrames read from each framing host, keyed by the host's UniqueId, and tests elements
 * against them with a predicate given at construction.
 * CachedFramesFilterWithExistsInFramePredicate adds the selection path: stud filter, then cache
 * scan, then a one-time load of the element's host frames. Four classes only pass a different
 * predicate into that path: any segment, any non-plate segment, added external free studs, and
 * horizontal studs. BraceSelectionFilter runs a variant of the path for bracing beams, and
 * LocationLineNotParallelToPlane tests geometry only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    #region ElementInFrameSelectionFilter
    /// <summary>
    /// Accepts stud-filtered elements that are any segment of a TotalFrame, matched by UniqueId.
    /// </summary>
    public class ElementInFrameSelectionFilter : CachedFramesFilterWithExistsInFramePredicate
    {
        public ElementInFrameSelectionFilter()
            : this((TotalFrame frame, Element element) => frame.FindAnySegmentByBeamUid(element.UniqueId) != null) { }

        /// <summary>
        /// Lets callers substitute the membership test while keeping the stud filter and caching
        /// path.
        /// </summary>
        public ElementInFrameSelectionFilter(System.Func<TotalFrame, Element, bool> existInFrame)
            : base(existInFrame) { }
    }
    #endregion

    #region ElementInFrameNoPlatesSelectionFilter
    public class ElementInFrameNoPlatesSelectionFilter : CachedFramesFilterWithExistsInFramePredicate
    {
        /// <summary>
        /// A segment match alone is not enough: the element's stud type, as resolved from that
        /// frame, must not be a top or bottom plate.
        /// </summary>
        public ElementInFrameNoPlatesSelectionFilter()
            : this((TotalFrame frame, Element element) => frame.FindAnySegmentByBeamUid(element.UniqueId) != null
            && !StudTypeUtilities.IsTopOrBottomPlate(SearchInFrameUtils.GetStudTypeOfElement(frame, element))) { }

        public ElementInFrameNoPlatesSelectionFilter(System.Func<TotalFrame, Element, bool> existInFrame)
            : base(existInFrame) { }
    }
    #endregion

    #region LocationLineNotParallelToPlane
    /// <summary>
    /// Accepts elements whose location-line direction is not parallel to the plane given to the
    /// constructor.
    /// </summary>
    public class LocationLineNotParallelToPlane : ISelectionFilter
    {
        private readonly Plane _plane;
        public LocationLineNotParallelToPlane(Plane plane) => _plane = plane;

        public bool AllowElement(Element elem)
        {
            var vect = LocationUtils.GetVectorOfElementLocationLine(elem);
            return !PlaneUtils.IsVectorParallelToPlane(_plane, vect);
        }
        /// <summary>
        /// References are never selectable; every selection filter in this file works on whole
        /// elements only.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position) => false;
    }
    #endregion

    #region AddedExternalFreeFrameelementSelectionFilter
    public class AddedExternalFreeFrameelementSelectionFilter : CachedFramesFilterWithExistsInFramePredicate
    {
        /// <summary>
        /// Searches only the frame's AddedExternalFrameElements list for a free stud with the
        /// element's UniqueId.
        /// </summary>
        public AddedExternalFreeFrameelementSelectionFilter()
            : this((TotalFrame frame, Element element) =>
                frame.SearchAddedExternalFreeStud(element.UniqueId, frame.ExternalAdditionalFrameElements.AddedExternalFrameElements) != null) { }

        public AddedExternalFreeFrameelementSelectionFilter(System.Func<TotalFrame, Element, bool> existInFrame)
            : base(existInFrame) { }
    }
    #endregion

    #region OnlyHorizontalFrameElementSelectionFilter
    public class OnlyHorizontalFrameElementSelectionFilter : CachedFramesFilterWithExistsInFramePredicate
    {
        /// <summary>
        /// The horizontal-stud search also receives the element's document, besides its UniqueId.
        /// </summary>
        public OnlyHorizontalFrameElementSelectionFilter()
            : this((TotalFrame frame, Element element) => frame.SearchAnyHorizontalStud(element.UniqueId, element.Document) != null) { }

        public OnlyHorizontalFrameElementSelectionFilter(System.Func<TotalFrame, Element, bool> existInFrame)
            : base(existInFrame) { }
    }
    #endregion

    #region BraceSelectionFilter
    /// <summary>
    /// Accepts stud-filtered elements found among a frame's bracing beams. Unlike the shared path,
    /// it tests only the first frame holding a segment of the element and does not fall back to the
    /// host's other frames.
    /// </summary>
    public class BraceSelectionFilter : CachedFramesFilter, ISelectionFilter
    {
        private readonly ISelectionFilter _frameStudFilter;

        public BraceSelectionFilter() : this(ExistInFrame) { }
        public BraceSelectionFilter(System.Func<TotalFrame, Element, bool> existInFrame) : base(existInFrame)
            => _frameStudFilter = new StudSelectionFilter();

        /// <summary>
        /// Declared static so the parameterless constructor can pass it to the chained constructor,
        /// where instance members are not reachable.
        /// </summary>
        public static readonly System.Func<TotalFrame, Element, bool> ExistInFrame = (TotalFrame frame, Element element)
            => frame.SearchBracingBeams(element.UniqueId) != null;

        public bool AllowElement(Element elem)
        {
            try
            {
                if (_frameStudFilter.AllowElement(elem))
                {
                    // A cache hit under the constructor's predicate accepts before stud info or
                    // the host is read.
                    if (CheckInCache(elem))
                        return true;

                    FramingHost framingHost = StudInfo.GetStudInfoFromElement(elem).GetFrameHost(elem.Document);

                    if (framingHost != null)
                    {
                        // A host already cached that missed the scan above yields false without
                        // any new search.
                        if (!IsInCache(framingHost.UniqueId))
                        {
                            var frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                            if (frames != null)
                            {
                                AddToCache(framingHost.UniqueId, frames);
                                StudType studType = StudType.TypeNotDefined;
                                var frame = frames.FirstOrDefault(x => x.FindAnySegmentByBeamUid(elem.UniqueId, out studType) != null);
                                if (frame != null)
                                    return ExistInFrame(frame, elem);
                            }
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position) => false;
    }
    #endregion

    #region classes

    /// <summary>
    /// Holds per-host frame lists and the membership predicate; derived filters decide when to fill
    /// the cache and how to use it.
    /// </summary>
    public class CachedFramesFilter : ICachedFramesGet
    {
        /// <summary>
        /// Keyed by framing-host UniqueId, and AddToCache never replaces an entry, so frames read
        /// at a host's first lookup are the ones tested afterwards.
        /// </summary>
        protected readonly Dictionary<string, List<TotalFrame>> Cache = new Dictionary<string, List<TotalFrame>>();
        
        private readonly System.Func<TotalFrame, Element, bool> _existInFrame;

        public CachedFramesFilter(System.Func<TotalFrame, Element, bool> existInFrame) => _existInFrame = existInFrame;

        /// <summary>
        /// Linear scan over every cached frame of every host that stops at the first frame the
        /// predicate accepts. Because the catch wraps both loops, a throwing predicate makes the
        /// whole check false instead of moving on to the remaining frames.
        /// </summary>
        public bool CheckInCache(Element elem)
        {
            try
            {
                foreach (var kv in Cache)
                {
                    foreach (var frame in kv.Value)
                    {
                        if (_existInFrame(frame, elem))
                            return true;
                    }
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// First write wins: a second list for a host UniqueId already present is ignored.
        /// </summary>
        protected void AddToCache(string frameHostUid, List<TotalFrame> frames)
        {
            if (!Cache.ContainsKey(frameHostUid))
                Cache.Add(frameHostUid, frames);
        }

        /// <summary>
        /// Loads the host's frames itself; a null result leaves the cache unchanged, so the host is
        /// read again on the next attempt.
        /// </summary>
        protected void AddToCache(FramingHost frameHost)
        {
            var frames = TotalFrameUtils.GetTotalFramesFromElement(frameHost);
            if (frames != null)
                AddToCache(frameHost.UniqueId, frames);
        }
        protected bool IsInCache(string frameHostUid) => Cache.ContainsKey(frameHostUid);

        /// <summary>
        /// Exposes the constructor predicate. Derived classes that declare a static ExistInFrame
        /// hide this method by name inside their own code.
        /// </summary>
        public bool ExistInFrame(TotalFrame frame, Element element) => _existInFrame(frame, element);

        /// <summary>
        /// Returns the first cached frame the predicate accepts, in dictionary enumeration order,
        /// or null when nothing is cached or nothing matches; it never loads frames.
        /// </summary>
        public TotalFrame GetFrame(Element element)
            => this.Cache.Values.SelectMany(x => x).FirstOrDefault(x => _existInFrame(x, element));
    }

    /// <summary>
    /// Shared selection path for predicate-based filters; AllowElement is virtual so subclasses can
    /// replace the whole sequence.
    /// </summary>
    public class CachedFramesFilterWithExistsInFramePredicate : CachedFramesFilter, ISelectionFilter
    {
        private readonly ISelectionFilter _frameStudFilter;

        /// <summary>
        /// Every candidate must first pass a StudSelectionFilter created here.
        /// </summary>
        public CachedFramesFilterWithExistsInFramePredicate(System.Func<TotalFrame, Element, bool> existInFrame) : base(existInFrame)
            => _frameStudFilter = new StudSelectionFilter();

        public virtual bool AllowElement(Element elem)
        {
            try
            {
                if (_frameStudFilter.AllowElement(elem))
                {
                    // A cached match accepts at once, without reading stud info or the framing
                    // host.
                    if (CheckInCache(elem))
                        return true;

                    FramingHost framingHost = StudInfo.GetStudInfoFromElement(elem).GetFrameHost(elem.Document);

                    if (framingHost != null)
                    {
                        // A host already cached that missed in the scan above is rejected without
                        // searching its frames again.
                        if (!IsInCache(framingHost.UniqueId))
                        {
                            var frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                            if (frames != null)
                            {
                                AddToCache(framingHost.UniqueId, frames);
                                StudType studType = StudType.TypeNotDefined;
                                var frame = frames.FirstOrDefault(x => x.FindAnySegmentByBeamUid(elem.UniqueId, out studType) != null);
                                // The frame holding a segment of the element is tried first. If it
                                // fails the predicate, every frame of the host is tested, so
                                // predicates that match elements outside the segments can still
                                // succeed.
                                if (frame != null && ExistInFrame(frame, elem))
                                    return true;
                                return frames.Any(x => ExistInFrame(x, elem));
                            }
                        }
                    }
                }
            }
            catch { }
            // Reached for non-stud elements, missing hosts, cached hosts without a match, null
            // frame lists, no matching frame, and any exception.
            return false;
        }

        public bool AllowReference(Reference reference, XYZ position) => false;
    }

    #endregion
}
