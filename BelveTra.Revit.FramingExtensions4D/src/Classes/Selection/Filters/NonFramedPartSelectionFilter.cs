/*
 * Accepts parts from the framing tool's categories that are neither split nor excluded, without
 * checking which layer they belong to; references are never accepted.
 */
using BelveTra.ElementUtils.PartUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class NonFramedPartSelectionFilter : ISelectionFilter
    {
        private readonly List<int> _builtinCategoriesOfFramingTool;

        public NonFramedPartSelectionFilter()
        {
            _builtinCategoriesOfFramingTool = GLOBAL_STATE.GetBuiltinCategoriesOfToolInt(false);
        }

        public bool AllowElement(Element elem)
        {
            // The part's original category is tested, because a part's own category is always
            // Parts.
            if (elem is Part part && _builtinCategoriesOfFramingTool.Contains(part.OriginalCategoryId.IntegerValue) &&
               !part.IsPartSplitted() && !part.IsPartExcluded())
            {
                return true;
            }

            return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
