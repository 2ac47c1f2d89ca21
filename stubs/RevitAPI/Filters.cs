// Stand-in for the Revit host (RevitAPI): element filters (what an element must be to pass), used by
// FilteredElementCollector.WherePasses and Element.GetDependentElements.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter : IDisposable
    {
        public abstract bool PassesFilter(Element element);
        /// <summary>
        /// Dispose frees nothing in this stub, whereas Revit's filters release native memory when
        /// disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;
        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) { _filters = new List<ElementFilter> { filter1, filter2 }; }
        public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;
        public LogicalAndFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) { _filters = new List<ElementFilter> { filter1, filter2 }; }
        public override bool PassesFilter(Element element) => _filters.All(f => f.PassesFilter(element));
    }

    /// <summary>Passes elements one of whose solids meets the solid: a corner of one lies inside the other,
    /// or an edge of one crosses a face of the other (solids of planar faces).</summary>
    public class ElementIntersectsSolidFilter : ElementFilter
    {
        private readonly Solid _solid; private readonly bool _inverted;
        public ElementIntersectsSolidFilter(Solid solid) : this(solid, false) { }
        public ElementIntersectsSolidFilter(Solid solid, bool inverted) { _solid = solid; _inverted = inverted; }
        public override bool PassesFilter(Element element) =>
            Solids(element.get_Geometry(new Options())).Any(s => Meet(s, _solid)) != _inverted;

        private static IEnumerable<Solid> Solids(IEnumerable<GeometryObject> objects) =>
            objects == null ? Enumerable.Empty<Solid>()
            : objects.SelectMany(o => o is Solid s && s.Faces.Size > 0 ? new[] { s } : o is GeometryInstance gi ? Solids(gi.GetInstanceGeometry()) : Enumerable.Empty<Solid>());

        private static bool Meet(Solid a, Solid b)
        {
            BoundingBoxXYZ ba = a.GetBoundingBox(), bb = b.GetBoundingBox();
            if (!new Outline(ba.Min, ba.Max).Intersects(new Outline(bb.Min, bb.Max), 0)) return false;
            return Enters(a, b) || Enters(b, a);
        }

        private static bool Enters(Solid a, Solid b) =>
            a.Edges.Cast<Edge>().Any(e => b.IsInside(e.Evaluate(0)) || b.Faces.Cast<Face>().Any(f => f.Intersect(e.AsCurve()) == SetComparisonResult.Overlap));
    }

    /// <summary>Passes element types, or (inverted) everything but element types.</summary>
    public class ElementIsElementTypeFilter : ElementFilter
    {
        private readonly bool _inverted;
        public ElementIsElementTypeFilter() : this(false) { }
        public ElementIsElementTypeFilter(bool inverted) { _inverted = inverted; }
        public override bool PassesFilter(Element element) => (element is ElementType) != _inverted;
    }

    /// <summary>Passes the instances of one family type.</summary>
    public class FamilyInstanceFilter : ElementFilter
    {
        private readonly ElementId _symbolId;
        /// <summary>
        /// The document argument is ignored here, so any FamilyInstance whose Symbol id equals the
        /// given id passes, whatever document the instance belongs to.
        /// </summary>
        public FamilyInstanceFilter(Document document, ElementId familySymbolId) { _symbolId = familySymbolId; }
        public override bool PassesFilter(Element element) => element is FamilyInstance fi && fi.Symbol?.Id == _symbolId;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<int> _categories; private readonly bool _inverted;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false) { }
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted) { _categories = new HashSet<int>(categories.Select(c => (int)c)); _inverted = inverted; }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false) { }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted) { _categories = new HashSet<int>(categoryIds.Select(c => c.IntegerValue)); _inverted = inverted; }
        public override bool PassesFilter(Element element) => (element.Category != null && _categories.Contains(element.Category.Id.IntegerValue)) != _inverted;
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly int _category; private readonly bool _inverted;
        public ElementCategoryFilter(BuiltInCategory category) : this(category, false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) { _category = (int)category; _inverted = inverted; }
        public ElementCategoryFilter(ElementId categoryId) { _category = categoryId.IntegerValue; }
        public override bool PassesFilter(Element element) => (element.Category?.Id.IntegerValue == _category) != _inverted;
    }

    /// <summary>Where a parameter's value passes rules.</summary>
    public class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> _rules; private readonly bool _inverted;
        public ElementParameterFilter(FilterRule rule) : this(new List<FilterRule> { rule }, false) { }
        public ElementParameterFilter(FilterRule rule, bool inverted) : this(new List<FilterRule> { rule }, inverted) { }
        public ElementParameterFilter(IList<FilterRule> rules, bool inverted = false) { _rules = rules.ToList(); _inverted = inverted; }
        public override bool PassesFilter(Element element) => _rules.All(r => r.Passes(element)) != _inverted;
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element element);
    }

    public class ParameterValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
        public ElementId Parameter { get; }
        internal Parameter Find(Element e) => e.Parameters.Cast<Parameter>().FirstOrDefault(p => p.Id == Parameter);
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string ruleString, bool caseSensitive);
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string ruleString, bool caseSensitive) =>
            string.Equals(value, ruleString, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    public class FilterStringRule : FilterRule
    {
        private readonly ParameterValueProvider _provider; private readonly FilterStringRuleEvaluator _evaluator; private readonly string _value; private readonly bool _caseSensitive;
        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
        { _provider = valueProvider; _evaluator = evaluator; _value = ruleString; _caseSensitive = caseSensitive; }
        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString) : this(valueProvider, evaluator, ruleString, false) { }
        internal override bool Passes(Element element)
        {
            var p = _provider.Find(element);
            return p != null && _evaluator.Evaluate(p.AsString() ?? p.AsValueString(), _value, _caseSensitive);
        }
    }

    public abstract class FilterNumericRuleEvaluator
    {
        internal abstract bool Evaluate(int value, int ruleValue);
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int value, int ruleValue) => value == ruleValue;
    }

    public class FilterElementIdRule : FilterRule
    {
        private readonly ParameterValueProvider _provider; private readonly FilterNumericRuleEvaluator _evaluator; private readonly ElementId _value;
        public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
        { _provider = valueProvider; _evaluator = evaluator; _value = ruleValue; }
        internal override bool Passes(Element element)
        {
            var p = _provider.Find(element);
            return p?.AsElementId() != null && _evaluator.Evaluate(p.AsElementId().IntegerValue, _value.IntegerValue);
        }
    }

    public class ElementMulticlassFilter : ElementFilter
    {
        private readonly IList<Type> _types; private readonly bool _inverted;
        public ElementMulticlassFilter(IList<Type> types) : this(types, false) { }
        public ElementMulticlassFilter(IList<Type> types, bool inverted) { _types = types; _inverted = inverted; }
        public override bool PassesFilter(Element element) => _types.Any(t => t.IsInstanceOfType(element)) != _inverted;
    }

    /// <summary>Elements owned by the view (annotations drawn in it).</summary>
    public class ElementOwnerViewFilter : ElementFilter
    {
        private readonly ElementId _viewId;
        public ElementOwnerViewFilter(ElementId viewId) { _viewId = viewId; }
        public override bool PassesFilter(Element element) => element.OwnerViewId == _viewId;
    }

    /// <summary>Passes elements whose LevelId is the given level, or (inverted) every other element.</summary>
    public class ElementLevelFilter : ElementFilter
    {
        private readonly ElementId _levelId; private readonly bool _inverted;
        public ElementLevelFilter(ElementId levelId) : this(levelId, false) { }
        public ElementLevelFilter(ElementId levelId, bool inverted) { _levelId = levelId; _inverted = inverted; }
        public override bool PassesFilter(Element element) => (element.LevelId == _levelId) != _inverted;
    }

    /// <summary>Passes every element whose id is not in the given set.</summary>
    public class ExclusionFilter : ElementFilter
    {
        private readonly HashSet<int> _excluded;
        public ExclusionFilter(ICollection<ElementId> idsToExclude) { _excluded = new HashSet<int>(idsToExclude.Select(id => id.IntegerValue)); }
        public override bool PassesFilter(Element element) => !_excluded.Contains(element.Id.IntegerValue);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type; private readonly bool _inverted;
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted) { _type = type; _inverted = inverted; }
        public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element) != _inverted;
    }

    /// <summary>Elements located by a curve.</summary>
    public class ElementIsCurveDrivenFilter : ElementFilter
    {
        private readonly bool _inverted;
        public ElementIsCurveDrivenFilter() : this(false) { }
        public ElementIsCurveDrivenFilter(bool inverted) { _inverted = inverted; }
        public override bool PassesFilter(Element element) => (element.Location is LocationCurve) != _inverted;
    }
}
