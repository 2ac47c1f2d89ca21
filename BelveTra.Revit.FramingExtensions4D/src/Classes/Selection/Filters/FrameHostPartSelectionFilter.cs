/*
 * Accepts Part elements whose host passes the global valid-frame-host predicate, by giving a
 * two-predicate list to a PredicatesSelectionFilter held by the nested filter.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.SelectionFilter;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class FrameHostPartSelectionFilter : NestedSelectionFilter
    {

        public FrameHostPartSelectionFilter()
        {
            List<Predicate<Element>> predicates = new List<Predicate<Element>>();

            predicates.Add((e) => (CategoryUtils.IsElementOfCategory(e, BuiltInCategory.OST_Parts)));
            // The 'as' cast gives null for non-parts, so this predicate depends on being evaluated
            // only after the parts-category check passes.
            predicates.Add((e) => (GLOBAL_STATE.IsValidFrameHostPredicate().Invoke((e as Part).GetPartsHost())));

            Filter = new PredicatesSelectionFilter(predicates);
        }
    }
}
