// Stand-in for the Revit host (RevitAPI): element filters (what an element must be to pass), used by
// FilteredElementCollector.WherePasses and Element.GetDependentElements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type; private readonly bool _inverted;
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted) { _type = type; _inverted = inverted; }
        public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element) != _inverted;
    }
}
