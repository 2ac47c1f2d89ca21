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

    public class Ceiling : CeilingAndFloor
    {
        public Ceiling(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Ceilings); }
    }

    public class Floor : CeilingAndFloor
    {
        public Floor(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Floors); }

        public double SpanDirectionAngle { get; set; }
        public IList<ElementId> GetSpanDirectionSymbolIds() => new List<ElementId>();
        /// <summary>Shape edits of the slab; the stand-in's floors have none.</summary>
        public SlabShapeEditor SlabShapeEditor { get; } = new SlabShapeEditor();
        public FloorType FloorType => Document.GetElement(TypeId) as FloorType;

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
        public RoofType RoofType => Document.GetElement(TypeId) as RoofType;
        /// <summary>Shape edits of the slab; the stand-in's roofs have none.</summary>
        public SlabShapeEditor SlabShapeEditor { get; } = new SlabShapeEditor();
    }

    public class SlabShapeEditor
    {
        public bool IsEnabled { get; set; }
        public void ResetSlabShape() => IsEnabled = false;
    }

    public class CeilingType : HostObjAttributes
    {
        public CeilingType(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Ceilings); }
    }

    public class FloorType : HostObjAttributes
    {
        public bool IsFoundationSlab { get; set; }
        public FloorType(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Floors); }
    }

    public class RoofType : HostObjAttributes
    {
        public RoofType(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Roofs); }
    }

    public class FootPrintRoof : RoofBase
    {
        public FootPrintRoof(Document document) : base(document) { }
        internal ModelCurveArray Footprint { get; set; } = new ModelCurveArray();
        /// <summary>The model curves of the roof's footprint sketch, as one profile.</summary>
        public ModelCurveArrArray GetProfiles() { var profiles = new ModelCurveArrArray(); profiles.Append(Footprint); return profiles; }
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
        public ElementId LinkedElementId => ElementId.InvalidElementId;
        public ElementId LinkInstanceId => ElementId.InvalidElementId;
    }

    /// <summary>The element that makes the parts of its source elements.</summary>
    public class PartMaker : Element
    {
        internal PartMaker(Document document, ICollection<ElementId> sources) : base(document) { Sources = sources.ToList(); }
        internal List<ElementId> Sources { get; }
        public ICollection<LinkElementId> GetSourceElementIds() => Sources.Select(id => new LinkElementId(id)).ToList();
    }

    /// <summary>Parts: CreateParts makes one part per source element, with a part maker; parts can be divided further.</summary>
    public static class PartUtils
    {
        public static bool AreElementsValidForCreateParts(Document document, ICollection<ElementId> elementIds) =>
            elementIds.All(id => document.GetElement(id) is HostObject || document.GetElement(id) is Part);

        public static void CreateParts(Document document, ICollection<ElementId> elementIds)
        {
            new PartMaker(document, elementIds);
            foreach (var id in elementIds)
            {
                var source = document.GetElement(id);
                var part = new Part(document, new[] { id });
                part.GeometryObjects.AddRange(source.GeometryObjects);
            }
        }

        public static PartMaker GetAssociatedPartMaker(Document document, ElementId elementId) =>
            document.Elements.OfType<PartMaker>().FirstOrDefault(m => m.Sources.Contains(elementId));

        public static bool HasAssociatedParts(Document document, ElementId elementId) => GetAssociatedParts(document, elementId, false, false).Count > 0;

        /// <summary>The parts made from the element, and (with includeAllChildren) the parts made from those.</summary>
        public static ICollection<ElementId> GetAssociatedParts(Document document, ElementId elementId, bool includePartsWithAssociatedParts, bool includeAllChildren)
        {
            var direct = document.Elements.OfType<Part>().Where(p => p.GetSourceElementIds().Any(s => s.HostElementId == elementId)).Select(p => p.Id).ToList();
            var result = direct.Where(id => includePartsWithAssociatedParts || !HasAssociatedParts(document, id)).ToList();
            if (includeAllChildren)
                foreach (var id in direct) result.AddRange(GetAssociatedParts(document, id, includePartsWithAssociatedParts, true));
            return result;
        }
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
        /// <summary>Gives the part back the shape of its source (drops its own shape edits).</summary>
        public void ResetPartShape() { }
    }
}
