/*
 * Revit picking filter that accepts whole elements only when a predicate, fetched once from
 * GLOBAL_STATE at construction, approves them; reference picks are always refused.
 */
#region

using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class HostObjectSelectionFilter : ISelectionFilter
    {
        private readonly System.Predicate<Element> _isValidFrameHost;

        public HostObjectSelectionFilter()
        {
            _isValidFrameHost = GLOBAL_STATE.IsValidFrameHostPredicate();
        }

        public bool AllowElement(Element element)
        {
            return _isValidFrameHost(element);
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
