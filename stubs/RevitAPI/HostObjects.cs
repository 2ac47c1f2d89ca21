// Stand-in for the Revit host (RevitAPI): floors, roofs and parts. A floor finds its top or bottom face among the
// planar faces of its geometry; a part knows the elements it was made from.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FloorFace { Top = 0, Bottom = 1 }

    public class CeilingAndFloor : HostObject
    {
        public CeilingAndFloor(Document document) : base(document) { }
    }

    public class Floor : CeilingAndFloor
    {
        public Floor(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Floors); }

        public double SpanDirectionAngle { get; set; }

        private PlanarFace FaceAbove(XYZ point, FloorFace side) =>
            GeometryObjects.OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).OfType<PlanarFace>()
                .Where(f => side == FloorFace.Top ? f.FaceNormal.Z > 1e-9 : f.FaceNormal.Z < -1e-9)
                .FirstOrDefault(f => f.Intersect(Line.CreateUnbound(point, XYZ.BasisZ)) == SetComparisonResult.Overlap);

        public XYZ GetVerticalProjectionPoint(XYZ point, FloorFace side)
        {
            var face = FaceAbove(point, side);
            if (face == null) return null;
            face.Intersect(Line.CreateUnbound(point, XYZ.BasisZ), out var results);
            return results.get_Item(0).XYZPoint;
        }

        public XYZ GetNormalAtVerticalProjectionPoint(XYZ point, FloorFace side) => FaceAbove(point, side)?.FaceNormal;
    }

    public class RoofBase : HostObject
    {
        public RoofBase(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Roofs); }
    }

    public class FootPrintRoof : RoofBase
    {
        public FootPrintRoof(Document document) : base(document) { }
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
        public ElementId LinkedElementId => ElementId.InvalidElementId;
        public ElementId LinkInstanceId => ElementId.InvalidElementId;
    }

    public class Part : Element
    {
        private readonly List<LinkElementId> _sources;

        public Part(Document document, IEnumerable<ElementId> sourceElementIds) : base(document)
        {
            _sources = sourceElementIds.Select(id => new LinkElementId(id)).ToList();
            Category = Category.GetCategory(document, BuiltInCategory.OST_Parts);
        }

        public ICollection<LinkElementId> GetSourceElementIds() => _sources.ToList();
    }
}
