/*
 * Cached-frames filter whose default test accepts an element when its unique id is found as a
 * vertical stud, a bottom cripple stud or a top cripple stud of a frame; another predicate can be
 * passed in instead.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class OnlyVerticalStudOrJoistSelectionFilter : CachedFramesFilterWithExistsInFramePredicate
    {
        public OnlyVerticalStudOrJoistSelectionFilter() :
            this((frame, element) => (frame.SearchVerticalStud(element.UniqueId) != null || frame.SearchBottomCrippleStuds(element.UniqueId) != null) ||
                                        frame.SearchTopCrippleStuds(element.UniqueId) != null)
        {
        }

        public OnlyVerticalStudOrJoistSelectionFilter(Func<TotalFrame, Element, bool> existInFrame) : base(existInFrame)
        {
        }
    }
}
