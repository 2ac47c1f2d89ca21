// Stand-in for the Revit host (RevitAPI): elements placed on or in a host (openings, divided surfaces,
// fabrication parts, fabric sheets and rebar containers), detail curves drawn in a view, groups, the
// wall function, and the filter for elements whose bounding box meets an outline.
using System.Collections.Generic;
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum WallFunction { Interior = 0, Exterior = 1, Foundation = 2, Retaining = 3, Soffit = 4, Coreshaft = 5 }

    public class Opening : Element
    {
        public Opening(Document document, Element host) : base(document) { Host = host; }
        public Element Host { get; }

        /// <summary>A rectangular opening from two corners (BoundaryRect), or one bounded by curves.</summary>
        public bool IsRectBoundary => BoundaryRect != null;
        public IList<XYZ> BoundaryRect { get; set; }
        public CurveArray BoundaryCurves { get; set; } = new CurveArray();
    }

    public class DividedSurface : Element
    {
        public DividedSurface(Document document, Element host) : base(document) { Host = host; }
        public Element Host { get; }
    }

    public class DetailCurve : CurveElement
    {
        public DetailCurve(Document document, Curve curve, View view) : base(document, curve, null) { OwnerViewId = view.Id; }
    }

    public class DetailLine : DetailCurve
    {
        public DetailLine(Document document, Line line, View view) : base(document, line, view) { }
    }

    /// <summary>Passes elements whose bounding box holds the point.</summary>
    public class BoundingBoxContainsPointFilter : ElementFilter
    {
        private readonly XYZ _point; private readonly double _tolerance;
        public BoundingBoxContainsPointFilter(XYZ point) : this(point, 0) { }
        public BoundingBoxContainsPointFilter(XYZ point, double tolerance) { _point = point; _tolerance = tolerance; }
        public override bool PassesFilter(Element element)
        {
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            return box != null && new Outline(box.Min, box.Max).Contains(_point, _tolerance);
        }
    }

    /// <summary>A slab edge: a sweep along edges of a floor (its geometry is given like any element's).</summary>
    public class SlabEdge : Element
    {
        public SlabEdge(Document document) : base(document) { }
    }

    /// <summary>A model group; its members are the elements whose GroupId is the group's.</summary>
    /// <summary>Passes elements whose geometry meets the given element's (their boxes overlap).</summary>
    public class ElementIntersectsElementFilter : ElementFilter
    {
        private readonly Element _element; private readonly bool _inverted;
        public ElementIntersectsElementFilter(Element element) : this(element, false) { }
        public ElementIntersectsElementFilter(Element element, bool inverted) { _element = element; _inverted = inverted; }
        /// <summary>The id of the element the filter tests against (Revit API).</summary>
        public ElementId GetElement() => _element?.Id;
        public override bool PassesFilter(Element element)
        {
            BoundingBoxXYZ a = _element.get_BoundingBox(null), b = element.get_BoundingBox(null);
            // Only the two bounding boxes are compared, so elements whose boxes overlap but whose
            // solids do not still pass; Revit's filter tests the elements' actual geometry.
            var meets = element.Id != _element.Id && a != null && b != null && new Outline(a.Min, a.Max).Intersects(new Outline(b.Min, b.Max), 0);
            return meets != _inverted;
        }
    }

    public class ElementStructuralTypeFilter : ElementFilter
    {
        private readonly Structure.StructuralType _type; private readonly bool _inverted;
        public ElementStructuralTypeFilter(Structure.StructuralType structuralType) : this(structuralType, false) { }
        public ElementStructuralTypeFilter(Structure.StructuralType structuralType, bool inverted) { _type = structuralType; _inverted = inverted; }
        public override bool PassesFilter(Element element) => (element is FamilyInstance fi && fi.StructuralType == _type) != _inverted;
    }

    /// <summary>Panels of curtain walls and systems.</summary>
    public class Panel : FamilyInstance
    {
        public Panel(Document document, FamilySymbol symbol, XYZ point) : base(document, symbol, new LocationPoint(point), null, null, Structure.StructuralType.NonStructural) { }
    }

    /// <summary>The project's base point or survey point.</summary>
    public class BasePoint : Element
    {
        public BasePoint(Document document, bool isShared) : base(document)
        {
            IsShared = isShared;
            Category = Category.GetCategory(document, isShared ? BuiltInCategory.OST_SharedBasePoint : BuiltInCategory.OST_ProjectBasePoint);
        }
        public bool IsShared { get; }
        public XYZ Position { get; set; } = XYZ.Zero;
    }

    public class ProjectInfo : Element
    {
        public ProjectInfo(Document document) : base(document) { }
        public string Number { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
        public string ClientName { get; set; } = string.Empty;
    }

    /// <summary>Whether walls join others at their ends (0 start, 1 end).</summary>
    public static class WallUtils
    {
        /// <summary>
        /// Only a flag per wall end is kept here; no wall joins are made or broken, while in Revit
        /// allowing or disallowing a join at an end changes the wall's joins.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Wall, bool[]> Disallowed = new System.Runtime.CompilerServices.ConditionalWeakTable<Wall, bool[]>();
        public static bool IsWallJoinAllowedAtEnd(Wall wall, int end) => !Disallowed.GetValue(wall, _ => new bool[2])[end];
        public static void AllowWallJoinAtEnd(Wall wall, int end) => Disallowed.GetValue(wall, _ => new bool[2])[end] = false;
        public static void DisallowWallJoinAtEnd(Wall wall, int end) => Disallowed.GetValue(wall, _ => new bool[2])[end] = true;
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, int value) => new ValueRule(new ParameterValueProvider(parameter), p => p.StorageType == StorageType.Integer && p.AsInteger() == value);
        public static FilterRule CreateEqualsRule(ElementId parameter, ElementId value) => new ValueRule(new ParameterValueProvider(parameter), p => p.StorageType == StorageType.ElementId && p.AsElementId() == value);
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) =>
            new FilterStringRule(new ParameterValueProvider(parameter), new FilterStringEquals(), value, caseSensitive);
    }

    internal class ValueRule : FilterRule
    {
        private readonly ParameterValueProvider _provider; private readonly Func<Parameter, bool> _test;
        internal ValueRule(ParameterValueProvider provider, Func<Parameter, bool> test) { _provider = provider; _test = test; }
        internal override bool Passes(Element element) { var p = _provider.Find(element); return p != null && _test(p); }
    }

    public class GroupType : ElementType
    {
        public GroupType(Document document) : base(document) { }
        internal List<ElementId> MemberIds { get; set; } = new List<ElementId>();
        internal XYZ Origin { get; set; } = XYZ.Zero;

        /// <summary>Every placed group of this type in the document.</summary>
        public GroupSet Groups
        {
            get
            {
                var set = new GroupSet();
                foreach (var group in Document.Elements.OfType<Group>().Where(g => g.GetTypeId() == Id))
                    set.Insert(group);
                return set;
            }
        }
    }

    /// <summary>A set of groups, each held once.</summary>
    public class GroupSet : System.Collections.IEnumerable
    {
        private readonly List<Group> _items = new List<Group>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Group group)
        {
            if (_items.Contains(group)) return false;
            _items.Add(group);
            return true;
        }
        public bool Contains(Group group) => _items.Contains(group);
        public void Clear() => _items.Clear();
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Group : Element
    {
        public Group(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_IOSModelGroups); }
        public GroupType GroupType => Document.GetElement(GetTypeId()) as GroupType;
        public IList<ElementId> GetMemberIds() => Document.Elements.Where(e => e.GroupId == Id).Select(e => e.Id).ToList();

        /// <summary>Frees the members (they stay in the model) and deletes the group; the members' ids.</summary>
        public ICollection<ElementId> UngroupMembers()
        {
            var ids = GetMemberIds();
            foreach (var id in ids) Document.GetElement(id).GroupId = ElementId.InvalidElementId;
            Document.Delete(Id);
            return ids;
        }
    }

    public class FabricationHostedInfo
    {
        internal FabricationHostedInfo(ElementId hostId) { HostId = hostId; }
        public ElementId HostId { get; }
    }

    public partial class FabricationPart : Element
    {
        private readonly ElementId _hostId;
        public FabricationPart(Document document, Element host) : base(document) { _hostId = host?.Id; }
        public FabricationHostedInfo GetHostedInfo() => _hostId == null ? null : new FabricationHostedInfo(_hostId);
    }

    /// <summary>Passes elements whose bounding box meets the outline (touching counts).</summary>
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public double Tolerance { get; set; }
        public BoundingBoxIntersectsFilter(Outline outline) { _outline = outline; }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) { _outline = outline; Tolerance = tolerance; }

        public override bool PassesFilter(Element element)
        {
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            return box != null && new Outline(box.Min, box.Max).Intersects(_outline, Tolerance);
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class FabricSheet : Element
    {
        public FabricSheet(Document document, Element host) : base(document) { HostId = host.Id; }
        public ElementId HostId { get; }
    }

    public class RebarContainer : Element, System.Collections.Generic.IEnumerable<RebarContainerItem>
    {
        private readonly ElementId _hostId;
        private readonly System.Collections.Generic.List<RebarContainerItem> _items = new System.Collections.Generic.List<RebarContainerItem>();
        public RebarContainer(Document document, Element host) : base(document) { _hostId = host.Id; }
        public ElementId GetHostId() => _hostId;
        public RebarContainerItem AppendItem(System.Collections.Generic.IEnumerable<Curve> centerlineCurves) { var item = new RebarContainerItem(centerlineCurves); _items.Add(item); return item; }
        public System.Collections.Generic.IEnumerator<RebarContainerItem> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
