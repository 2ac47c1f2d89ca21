/*
 * Adapts a Revit ISelectionFilter so it can be held as a LogicalAndFilter: the PassesFilter
 * methods defined here defer to the wrapped selection filter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BelveTra.Utilities;


namespace BelveTra.ElementUtils
{
    public class ElementFilterFromSelectionFilter : LogicalAndFilter
    {
        private ISelectionFilter _filter;

        /// <summary>
        /// Both base operands are the same FamilyInstance class filter, so the base filter's own
        /// test is just that one class check.
        /// </summary>
        public ElementFilterFromSelectionFilter(ISelectionFilter filter) : base(new ElementClassFilter(typeof(Autodesk.Revit.DB.FamilyInstance)), new ElementClassFilter(typeof(Autodesk.Revit.DB.FamilyInstance)))
        {
            _filter = filter;
        }

        public bool PassesFilter(Element el)
        {
            return _filter.AllowElement(el);
        }

        public bool PassesFilter(Document doc, ElementId id)
        {
            return _filter.AllowElement(CollectorUtils.GetElement(doc, id));
        }
    }
}
