/*
 * DefaultSelectionFilter accepts every element and reference; TypeSelectionFilter<T> accepts only
 * elements of type T but every reference.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingDimensioning.Common.Pickers.Filters
{
    public class DefaultSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return true;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }

    public class TypeSelectionFilter<T> : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is T;
        }

        /// <summary>
        /// References aren't type-checked, so picking by reference ignores T.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
