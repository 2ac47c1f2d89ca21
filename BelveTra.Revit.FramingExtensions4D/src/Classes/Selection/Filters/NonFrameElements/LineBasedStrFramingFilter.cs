/*
 * A nested selection filter whose inner filter is built from two element predicates. One checks
 * for a line-based location and the other checks for the structural framing category.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;

using Autodesk.Revit.DB;

using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.NonFrameElements
{
    public class LineBasedStrFramingFilter : NestedSelectionFilter
    {
        public LineBasedStrFramingFilter() : base()
        {
            var predsList = new List<Predicate<Element>>
            {
                e => LocationUtils.IsElementLineBased(e),
                e => CategoryUtils.IsElementOfCategory(e, BuiltInCategory.OST_StructuralFraming),
            };

            // The combined filter is assigned to the base class's Filter property.
            Filter = new PredicatesSelectionFilter(predsList);
        }
    }
}
