// Stand-in for the Revit host (RevitAPI): elements placed on or in a host (openings, divided surfaces,
// fabrication parts, fabric sheets and rebar containers), detail curves drawn in a view, groups, the
// wall function, and the filter for elements whose bounding box meets an outline.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum WallFunction { Interior = 0, Exterior = 1, Foundation = 2, Retaining = 3, Soffit = 4, Coreshaft = 5 }

    public class Opening : Element
    {
        public Opening(Document document, Element host) : base(document) { Host = host; }
        public Element Host { get; }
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
    public class Group : Element
    {
        public Group(Document document) : base(document) { }
        public IList<ElementId> GetMemberIds() => Document.Elements.Where(e => e.GroupId == Id).Select(e => e.Id).ToList();
    }

    public class FabricationHostedInfo
    {
        internal FabricationHostedInfo(ElementId hostId) { HostId = hostId; }
        public ElementId HostId { get; }
    }

    public class FabricationPart : Element
    {
        private readonly ElementId _hostId;
        public FabricationPart(Document document, Element host) : base(document) { _hostId = host?.Id; }
        public FabricationHostedInfo GetHostedInfo() => _hostId == null ? null : new FabricationHostedInfo(_hostId);
    }

    /// <summary>Passes elements whose bounding box meets the outline (touching counts).</summary>
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        private readonly double _tolerance;
        public BoundingBoxIntersectsFilter(Outline outline) { _outline = outline; }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) { _outline = outline; _tolerance = tolerance; }

        public override bool PassesFilter(Element element)
        {
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            return box != null && new Outline(box.Min, box.Max).Intersects(_outline, _tolerance);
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

    public class RebarContainer : Element
    {
        private readonly ElementId _hostId;
        public RebarContainer(Document document, Element host) : base(document) { _hostId = host.Id; }
        public ElementId GetHostId() => _hostId;
    }
}
