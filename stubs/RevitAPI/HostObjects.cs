// Stand-in for the Revit host (RevitAPI): floors, roofs and parts. A floor finds its top or bottom face among the
// planar faces of its geometry; a part knows the elements it was made from (a wall of several layers gives one part
// per layer), and its planar faces can be offset.
using System;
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

    /// <summary>A foundation under a wall, of the structural foundation category.</summary>
    public class WallFoundation : HostObject
    {
        public WallFoundation(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_StructuralFoundation); }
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

    /// <summary>How a roof's eave is cut (read from ROOF_EAVE_CUT_PARAM as an integer).</summary>
    public enum EaveCutterType
    {
    }

    /// <summary>A roof extruded from a profile; no members of its own are called.</summary>
    public class ExtrusionRoof : RoofBase
    {
        public ExtrusionRoof(Document document) : base(document) { }
    }

    public class FootPrintRoof : RoofBase
    {
        public FootPrintRoof(Document document) : base(document) { }
        internal ModelCurveArray Footprint { get; set; } = new ModelCurveArray();
        /// <summary>The model curves of the roof's footprint sketch, as one profile.</summary>
        public ModelCurveArrArray GetProfiles() { var profiles = new ModelCurveArrArray(); profiles.Append(Footprint); return profiles; }
        private readonly Dictionary<ElementId, double> _slopes = new Dictionary<ElementId, double>();
        /// <summary>Whether the footprint curve defines a slope; its slope is the rise over run.</summary>
        public bool get_DefinesSlope(ModelCurve curve) => _slopes.ContainsKey(curve.Id);
        public void set_DefinesSlope(ModelCurve curve, bool definesSlope) { if (!definesSlope) _slopes.Remove(curve.Id); else if (!_slopes.ContainsKey(curve.Id)) _slopes[curve.Id] = 0; }
        public double get_SlopeAngle(ModelCurve curve) => _slopes.TryGetValue(curve.Id, out var s) ? s : 0;
        public void set_SlopeAngle(ModelCurve curve, double slope) => _slopes[curve.Id] = slope;

        /// <summary>
        /// The footprint at the level's elevation plus ROOF_LEVEL_OFFSET_PARAM, its top rising inward from the first
        /// slope-defining curve by that curve's slope, 1 foot thick (vertically); without a footprint, the geometry given.
        /// </summary>
        public override GeometryElement get_Geometry(Options options)
        {
            if (Footprint.Size == 0) return base.get_Geometry(options);
            var pts = Footprint.Cast<ModelCurve>().Select(m => m.GeometryCurve.GetEndPoint(0)).Select(p => new XYZ(p.X, p.Y, 0)).ToList();
            double z0 = ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + (get_Parameter(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM)?.AsDouble() ?? 0);
            System.Func<XYZ, XYZ> top = p => p + XYZ.BasisZ * z0;
            var sloped = Footprint.Cast<ModelCurve>().FirstOrDefault(m => _slopes.ContainsKey(m.Id));
            if (sloped != null)
            {
                XYZ a = sloped.GeometryCurve.GetEndPoint(0), along = (sloped.GeometryCurve.GetEndPoint(1) - a).Normalize();
                var inward = XYZ.BasisZ.CrossProduct(along);
                var centre = pts.Aggregate(XYZ.Zero, (sum, p) => sum + p) / pts.Count;
                if ((centre - new XYZ(a.X, a.Y, 0)).DotProduct(inward) < 0) inward = inward.Negate();
                double slope = _slopes[sloped.Id];
                top = p => p + XYZ.BasisZ * (z0 + slope * (p - new XYZ(a.X, a.Y, 0)).DotProduct(inward));
            }
            var upper = pts.Select(top).ToList();
            var lower = upper.Select(p => p - XYZ.BasisZ).ToList();
            if (CurveLoop.Create(upper.Select((p, i) => (Curve)Line.CreateBound(p, upper[(i + 1) % upper.Count])).ToList()).GetPlane().Normal.Z < 0) { upper.Reverse(); lower.Reverse(); }
            var faces = new List<PlanarFace> { BooleanOperationsUtils.Polygon(upper), BooleanOperationsUtils.Polygon(Enumerable.Reverse(lower).ToList()) };
            for (int i = 0; i < upper.Count; i++)
            {
                int j = (i + 1) % upper.Count;
                faces.Add(BooleanOperationsUtils.Polygon(new List<XYZ> { lower[i], lower[j], upper[j], upper[i] }));
            }
            return new GeometryElement(new GeometryObject[] { new Solid(faces) });
        }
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
        /// <summary>Set when the part maker divides volumes; parts made by CreateParts have none.</summary>
        internal PartMakerMethodToDivideVolumes DivideMethod { get; set; }
    }

    /// <summary>How a part maker divides volumes: the division sketch, its profile type and the gap.</summary>
    public class PartMakerMethodToDivideVolumes
    {
        internal List<Curve> SketchCurves { get; } = new List<Curve>();
        public ElementId ProfileType { get; set; } = ElementId.InvalidElementId;
        public double DivisionGap { get; set; }
        public bool ProfileFlipAcross { get; set; }
        public bool ProfileFlipAlong { get; set; }
        public void GetSketchCurves(out IList<Curve> curves) { curves = SketchCurves.ToList(); }
    }

    /// <summary>Parts: CreateParts makes one part per source element, of its geometry, with a part maker; parts can be divided further.</summary>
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
                var layers = (source as Wall)?.WallType?.GetCompoundStructure()?.GetLayers();
                if (layers != null && layers.Count > 1 && source.GeometryObjects.Count == 0 && ((LocationCurve)source.Location).Curve is Line line)
                {
                    // A wall of several layers gives one part per layer: its slab of the wall box,
                    // the first layer on the exterior side.
                    var wall = (Wall)source;
                    var solid = wall.get_Geometry(new Options()).OfType<Solid>().First();
                    double outer = wall.Width / 2;
                    foreach (var layer in layers)
                    {
                        var part = new Part(document, new[] { id });
                        part.GeometryObjects.Add(Part.Slab(solid, wall.Orientation, outer - layer.Width, outer));
                        outer -= layer.Width;
                    }
                    continue;
                }
                var whole = new Part(document, new[] { id });
                whole.GeometryObjects.AddRange((IEnumerable<GeometryObject>)source.get_Geometry(new Options()) ?? source.GeometryObjects);
            }
        }

        /// <summary>A merged part is made from several parts.</summary>
        public static bool IsMergedPart(Part part) =>
            part.GetSourceElementIds().Count(s => part.Document.GetElement(s.HostElementId) is Part) > 1;

        /// <summary>The parts merged into the part; none when it is not merged.</summary>
        public static ICollection<ElementId> GetMergedParts(Part part) =>
            IsMergedPart(part) ? part.GetSourceElementIds().Select(s => s.HostElementId).ToList() : new List<ElementId>();

        /// <summary>The divide method of the part maker, or null when it does not divide volumes.</summary>
        public static PartMakerMethodToDivideVolumes GetPartMakerMethodToDivideVolumeFW(PartMaker partMaker) => partMaker?.DivideMethod;

        /// <summary>Parts can be divided or merged while they are parts that are not yet divided or merged further.</summary>
        public static bool ArePartsValidForDivide(Document document, ICollection<ElementId> elementIdsToDivide) =>
            elementIdsToDivide.Count > 0 && elementIdsToDivide.All(id => document.GetElement(id) is Part && !HasAssociatedParts(document, id));

        public static bool ArePartsValidForMerge(Document document, ICollection<ElementId> partIds) =>
            partIds.Count > 1 && ArePartsValidForDivide(document, partIds);

        /// <summary>
        /// Divides each part by the lines on the sketch plane: a line cuts a piece along the plane through it and the
        /// sketch plane's normal where it runs across the whole piece; one new part a piece, made from the divided part.
        /// </summary>
        public static PartMaker DivideParts(Document document, ICollection<ElementId> elementIdsToDivide, ICollection<ElementId> intersectingReferenceIds, IList<Curve> curveArray, ElementId sketchPlaneId)
        {
            var normal = ((SketchPlane)document.GetElement(sketchPlaneId)).GetPlane().Normal;
            var maker = new PartMaker(document, elementIdsToDivide) { DivideMethod = new PartMakerMethodToDivideVolumes() };
            maker.DivideMethod.SketchCurves.AddRange(curveArray);
            foreach (var id in elementIdsToDivide)
            {
                var pieces = document.GetElement(id).GeometryObjects.OfType<Solid>().ToList();
                foreach (var line in curveArray.OfType<Line>())
                {
                    XYZ dir = line.Direction, side = dir.CrossProduct(normal).Normalize(), p0 = line.GetEndPoint(0);
                    if (side.IsZeroLength()) continue;
                    pieces = pieces.SelectMany(s =>
                    {
                        var pts = s.Edges.Cast<Edge>().SelectMany(e => e.Tessellate()).ToList();
                        var along = pts.Select(p => (p - p0).DotProduct(dir)).ToList();
                        var across = pts.Select(p => (p - p0).DotProduct(side)).ToList();
                        bool spans = along.Min() >= -1e-6 && along.Max() <= line.Length + 1e-6;
                        if (!spans || across.Max() <= 1e-6 || across.Min() >= -1e-6) return new[] { s };
                        return new[] { BooleanOperationsUtils.CutWithHalfSpace(s, Plane.CreateByNormalAndOrigin(side, p0)),
                            BooleanOperationsUtils.CutWithHalfSpace(s, Plane.CreateByNormalAndOrigin(side.Negate(), p0)) }.Where(x => x != null);
                    }).ToList();
                }
                foreach (var piece in pieces) new Part(document, new[] { id }).GeometryObjects.Add(piece);
            }
            return maker;
        }

        /// <summary>One part made from the given parts, of their geometry together.</summary>
        public static PartMaker CreateMergedPart(Document document, ICollection<ElementId> partIds)
        {
            var maker = new PartMaker(document, partIds);
            new Part(document, partIds).GeometryObjects.AddRange(partIds.SelectMany(id => document.GetElement(id).GeometryObjects));
            return maker;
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
            AddParameter(new Parameter(BuiltInParameter.DPART_EXCLUDED, "Exclude", StorageType.Integer, 0));
        }

        public ICollection<LinkElementId> GetSourceElementIds() => _sources.ToList();
        /// <summary>The category of the element the part was made from.</summary>
        public ElementId OriginalCategoryId => _sources.Select(s => Document.GetElement(s.HostElementId)?.Category?.Id).FirstOrDefault(id => id != null) ?? ElementId.InvalidElementId;
        /// <summary>The part maker that made this part from its sources.</summary>
        public PartMaker PartMaker => Document.Elements.OfType<PartMaker>().FirstOrDefault(m => _sources.Any(s => m.Sources.Contains(s.HostElementId)));
        private List<GeometryObject> _original;
        private readonly Dictionary<int, double> _faceOffsets = new Dictionary<int, double>();

        /// <summary>Gives the part back the shape of its source (drops its face offsets).</summary>
        public void ResetPartShape()
        {
            if (_original != null) { GeometryObjects.Clear(); GeometryObjects.AddRange(_original); }
            _faceOffsets.Clear();
        }

        /// <summary>A planar face of the part's solid can be offset.</summary>
        public bool CanOffsetFace(Face face) => FaceIndex(face) >= 0;

        public double GetFaceOffset(Face face) => _faceOffsets.TryGetValue(FaceIndex(face), out var offset) ? offset : 0;

        /// <summary>
        /// Moves the face along its normal to the given distance from its original place: the
        /// corners on its plane move, so the faces beside it stretch with it.
        /// </summary>
        public void SetFaceOffset(Face face, double offset)
        {
            int index = FaceIndex(face);
            if (index < 0) throw new Exceptions.ArgumentException("The face cannot be offset.");
            var solid = GeometryObjects.OfType<Solid>().First();
            var moved = solid.Faces.Cast<PlanarFace>().ElementAt(index);
            var shift = moved.FaceNormal * (offset - GetFaceOffset(face));
            Func<XYZ, XYZ> move = p => Math.Abs((p - moved.Origin).DotProduct(moved.FaceNormal)) < 1e-9 ? p + shift : p;
            var faces = solid.Faces.Cast<PlanarFace>().Select(f => new PlanarFace(f.EdgeLoops.Cast<EdgeArray>()
                .Select(l => CurveLoop.Create(l.Cast<Edge>().Select(e => (Curve)Line.CreateBound(move(e.AsCurve().GetEndPoint(0)), move(e.AsCurve().GetEndPoint(1)))).ToList())).ToList())).ToList();
            if (_original == null) _original = GeometryObjects.ToList();
            GeometryObjects[GeometryObjects.IndexOf(solid)] = new Solid(faces);
            _faceOffsets[index] = offset;
        }

        private int FaceIndex(Face face)
        {
            var solid = GeometryObjects.OfType<Solid>().FirstOrDefault();
            if (!(face is PlanarFace pf) || solid == null) return -1;
            var faces = solid.Faces.Cast<Face>().ToList();
            return faces.FindIndex(f => f is PlanarFace q && q.FaceNormal.IsAlmostEqualTo(pf.FaceNormal) && Math.Abs((pf.Origin - q.Origin).DotProduct(q.FaceNormal)) < 1e-9);
        }

        /// <summary>The part of the solid between two planes parallel to the side direction, at the given distances from its middle.</summary>
        internal static Solid Slab(Solid solid, XYZ side, double from, double to)
        {
            var faces = solid.Faces.Cast<PlanarFace>().ToList();
            double middle = faces.Select(f => f.Origin.DotProduct(side)).Min() + (faces.Select(f => f.Origin.DotProduct(side)).Max() - faces.Select(f => f.Origin.DotProduct(side)).Min()) / 2;
            Func<XYZ, XYZ> clamp = p =>
            {
                double d = p.DotProduct(side) - middle;
                return d > to ? p - side * (d - to) : d < from ? p + side * (from - d) : p;
            };
            return new Solid(faces.Select(f => new PlanarFace(f.EdgeLoops.Cast<EdgeArray>()
                .Select(l => CurveLoop.Create(l.Cast<Edge>().Select(e => (Curve)Line.CreateBound(clamp(e.AsCurve().GetEndPoint(0)), clamp(e.AsCurve().GetEndPoint(1)))).ToList())).ToList())).ToList());
        }
    }
}
