/*
 * Builds a selection filter for Revit parts by putting element predicates into a list in the
 * constructor and handing it to PredicatesSelectionFilter, which becomes the nested Filter. The
 * predicates test for the Parts category, for frame info (on the part itself, or through its part
 * parent when extractPartParent is set), and whether the part's host passes the global frame-host
 * predicate. There is also an optional exclusion test on element ids.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class FramedPartSelectionFilter : NestedSelectionFilter
    {
        public FramedPartSelectionFilter(bool extractPartParent = false, IEnumerable<ElementId> excludeIDs = null)
            : base()
        {
            var predHasFrameInfo = new System.Predicate<Element>(TotalFrameUtils.HasFrameInfo);
            // With extractPartParent the frame-info test is swapped, not added, so only one of the
            // two checks is ever in the list.
            if (extractPartParent == true) predHasFrameInfo = new System.Predicate<Element>(TotalFrameUtils.HasPartParentHasFrameInfo);

            var predicates = new List<System.Predicate<Element>>()
            {
                e => e.IsElementOfCategory(BuiltInCategory.OST_Parts),
                predHasFrameInfo,
                e => GLOBAL_STATE.IsValidFrameHostPredicate()((e as Part).GetPartsHost()),
            };

            if (excludeIDs != null)
            {
                // Ids are compared with ==, so each candidate scans the whole exclusion sequence,
                // and a lazily built sequence is enumerated again on every call.
                predicates.Add(new System.Predicate<Element>(e => !excludeIDs.Any(x => x == e.Id)));
            }

            this.Filter = new PredicatesSelectionFilter(predicates);
        }
    }
}
