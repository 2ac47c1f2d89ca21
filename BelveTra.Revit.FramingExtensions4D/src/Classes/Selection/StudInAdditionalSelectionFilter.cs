/*
 * Wraps another stud selection filter and narrows it to studs that belong to an additional element
 * of a wall frame. AllowElement lets the inner filter decide first, then checks frames cached from
 * earlier rejections, and only then resolves the stud's frame through the search service. IsValid
 * applies the type filter and the horizontal-element rules, and any exception makes the element
 * rejected.
 */
#region

using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using System.Collections.Generic;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class StudInAdditionalSelectionFilter : ISelectionFilter
    {
        private readonly ISelectionFilter _studFilter;

        private readonly bool _useFilter;
        private readonly AdditionalElementType _filter;
        private readonly bool _allowAdditionalHorizontalSplittingStuds;

        /// <summary>
        /// Frames whose stud failed IsValid, so later studs found in them are judged without
        /// resolving the frame again; entries are only ever added.
        /// </summary>
        private readonly List<TotalFrame> _cache = new List<TotalFrame>();

        public StudInAdditionalSelectionFilter(ISelectionFilter studFilter, bool useFilter = false, AdditionalElementType filter = AdditionalElementType.Horizontal, bool allowAdditionalHorizontalSplittingStuds = true)
        {
            _allowAdditionalHorizontalSplittingStuds = allowAdditionalHorizontalSplittingStuds;
            _studFilter = studFilter;
            _useFilter = useFilter;
            _filter = filter;
        }

        public bool AllowElement(Autodesk.Revit.DB.Element elem)
        {
            if (_studFilter.AllowElement(elem))
                try
                {
                    if (CheckInCache(elem, out var continueSearch)) return true;
                    // A cached frame already owns this stud and none validated it, so the stud is
                    // refused without a fresh frame lookup.
                    if (!continueSearch)
                        return false;

                    var frame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(elem);

                    if (null != frame && null != frame.CommonWallFrameInfo)
                    {
                        if (IsValid(frame, elem)) return true;

                        // Only rejecting frames are cached; a frame that accepted the stud is
                        // resolved again on the next pick.
                        _cache.Add(frame);
                    }
                }
                catch
                {
                }

            return false;
        }

        public bool AllowReference(Autodesk.Revit.DB.Reference reference, Autodesk.Revit.DB.XYZ position)
        {
            return false;
        }

        /// <summary>
        /// continueSearch turns false once any cached frame contains the stud; true needs such a
        /// frame to validate it. Example: stud found in two frames, first invalid, second valid,
        /// returns true.
        /// </summary>
        private bool CheckInCache(Autodesk.Revit.DB.Element elem, out bool continueSearch)
        {
            continueSearch = true;
            try
            {
                foreach (var frame in _cache)
                    if (frame.FindAnySegmentByBeamUid(elem.UniqueId, out StudType type) != null)
                    {
                        continueSearch = false;
                        if (IsValid(frame, elem)) return true;
                    }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Horizontal elements marked external are refused, and when splitting studs are
        /// disallowed, so is one that splits crossed studs.
        /// </summary>
        public bool IsValid(TotalFrame frame, Autodesk.Revit.DB.Element elem)
        {
            try
            {
                var additional = frame.FindAdditionalElementByStud(elem.UniqueId, out var type);
                if (additional != null && Allowed(type))
                {
                    if (type == AdditionalElementType.Horizontal && additional is AdditionalElementCreateData element)
                    {
                        if (element.HorizontalAdditionalElementType.IsExternal())
                            return false;
                        if (!_allowAdditionalHorizontalSplittingStuds)
                            return !element.SplitCrossedStuds;
                    }

                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// With _useFilter off every type passes; otherwise only the constructor's type, Horizontal
        /// by default.
        /// </summary>
        private bool Allowed(AdditionalElementType additionalElementType)
        {
            if (_useFilter)
                return additionalElementType == _filter;

            return true;
        }
    }
}
