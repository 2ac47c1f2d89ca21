/*
 * Selection filter that accepts Revit assemblies that FramingAssemblySelectionFilter rejects. The
 * predicates are collected in the constructor and handed to PredicatesSelectionFilter, which
 * becomes the base class's Filter.
 */
using System;
using System.Collections.Generic;

using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.ExternalAssemblyToSmartAssembly.Filter;

using Element = Autodesk.Revit.DB.Element;

public class NotZaltezaAssemblySelectionFilter : NestedSelectionFilter
{
    /// <summary>
    /// Field initializers run before the constructor body, so both filters exist before any
    /// predicate is built. The lambdas read these fields through this each time they are evaluated.
    /// </summary>
    private readonly ISelectionFilter _frameAssemblySelectionFilter = new FramingAssemblySelectionFilter(false);
    private readonly ISelectionFilter _smartAssembliesSelectionFilter = new FramingAssemblySelectionFilter(false);

    public NotZaltezaAssemblySelectionFilter()
    {
        var predicates = new List<Predicate<Element>>
        {
            // only assemblies
            e => e.IsElementOfCategory(BuiltInCategory.OST_Assemblies),

            // filter out framing assemblies
            e => !_frameAssemblySelectionFilter.AllowElement(e),

            // filter out SmartAssemblies
            e => !_smartAssembliesSelectionFilter.AllowElement(e),
        };

        Filter = new PredicatesSelectionFilter(predicates);
    }
}
