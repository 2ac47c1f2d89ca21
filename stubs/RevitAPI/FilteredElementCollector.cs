// Stand-in for the Revit host (RevitAPI): FilteredElementCollector filters what a Document holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private IEnumerable<Element> _items;

        public FilteredElementCollector(Document document) { _items = document.Elements; }
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            // An assembly view shows the assembly's members (and what is drawn in it), other views every model element.
            var members = (document.GetElement(viewId) as View)?.AssociatedAssemblyInstanceId is ElementId a && a != ElementId.InvalidElementId
                ? (document.GetElement(a) as AssemblyInstance)?.GetMemberIds() ?? new List<ElementId>() : null;
            // A view's viewer (its crop region) is drawn in it only while its crop box is shown.
            _items = document.Elements.Where(e => (e.OwnerViewId == viewId && !(e is Viewer v && !v.View.CropBoxVisible)) || e.OwnerViewId == ElementId.InvalidElementId && (members == null || members.Contains(e.Id)));
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> ids)
        {
            _items = ids.Select(document.GetElement).Where(e => e != null);
        }

        private FilteredElementCollector Where(Func<Element, bool> predicate) { _items = _items.Where(predicate).ToList(); return this; }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId((int)category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category?.Id == categoryId);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => e.OwnerViewId == ElementId.InvalidElementId);
        public FilteredElementCollector OwnedByView(ElementId viewId) => Where(e => e.OwnerViewId == viewId);
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector Excluding(ICollection<ElementId> ids) => Where(e => !ids.Contains(e.Id));
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
        public FilteredElementCollector WhereElementIsCurveDriven() => Where(e => e.Location is LocationCurve);

        public IList<Element> ToElements() => _items.ToList();
        public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
        public Element FirstElement() => _items.FirstOrDefault();
        public ElementId FirstElementId() => _items.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => _items.Count();

        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
        public void Dispose() { }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
