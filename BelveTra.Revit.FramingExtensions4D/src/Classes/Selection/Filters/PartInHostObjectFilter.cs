/*
 * Accepts a part when its parent element passes ValidFrameHostFramedOrUnframedFilter, so parts of
 * both framed and unframed hosts can be picked; reference checks go to that same filter.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class PartInHostObjectFilter : ISelectionFilter
    {
        private readonly ISelectionFilter _filter;

        public PartInHostObjectFilter()
        {
            _filter = new ValidFrameHostFramedOrUnframedFilter();
        }
        
        public bool AllowElement(Element element)
        {
            if (CategoryUtils.IsElementOfCategory(element, BuiltInCategory.OST_Parts))
            {
                // After the category check above, the cast is non-null, and the parent is tested
                // instead of the part.
                Part part = element as Part;
                var host = part.GetPartParent();
                return _filter.AllowElement(host);
            }

            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return _filter.AllowReference(refer, point);
        }
    }
}
