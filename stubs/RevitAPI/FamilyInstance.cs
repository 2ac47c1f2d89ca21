// Stand-in for the Revit host (RevitAPI): an instance of a family type placed at a point or along
// a curve, on a level or in a host; made by Document.Create.NewFamilyInstance.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public partial class FamilyInstance : Instance
    {
        internal FamilyInstance(Document document, FamilySymbol symbol, Location location, Level level, Element host, StructuralType structuralType) : base(document)
        {
            // A beam placed at a point gets a location line from there along X, as the host gives it one.
            if (structuralType == StructuralType.Beam && location is LocationPoint at)
                location = new LocationCurve(Line.CreateBound(at.Point, at.Point + XYZ.BasisX));
            Symbol = symbol;
            TypeId = symbol.Id;
            Name = symbol.Name;
            Category = symbol.Category;
            document?.AddBoundParameters(this);
            Location = location;
            LevelId = level?.Id ?? ElementId.InvalidElementId;
            Host = host;
            StructuralType = structuralType;
            // A point-placed instance on a level carries its height above that level.
            if (location is LocationPoint point && level != null)
                AddParameter(new Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM, "Elevation from Level", StorageType.Double, point.Point.Z - level.Elevation));
            // A sprinkler or plumbing fixture placed at a point has one pipe connector there.
            if (location is LocationPoint end && (symbol.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers || symbol.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures))
                (MEPModel = new MEPModel(this)).ConnectorManager.Add(ConnectorType.End, () => new Transform(Transform.Identity) { Origin = end.Point }).Domain = Domain.DomainPiping;
            // A structural member on a level carries that level as its reference level.
            if (structuralType != StructuralType.NonStructural && level != null)
                AddParameter(new Parameter(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, "Reference Level", StorageType.ElementId, level.Id));
            // Framing along a curve carries the rotation of its section about the curve.
            if (location is LocationCurve && Category?.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                AddParameter(new Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, "Cross-Section Rotation", StorageType.Double, 0.0));
            // A member along a curve on a level carries the heights of its ends above that level.
            if (location is LocationCurve along && along.Curve.IsBound && level != null)
            {
                AddParameter(new Parameter(BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION, "Start Level Offset", StorageType.Double, along.Curve.GetEndPoint(0).Z - level.Elevation));
                AddParameter(new Parameter(BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION, "End Level Offset", StorageType.Double, along.Curve.GetEndPoint(1).Z - level.Elevation));
            }
        }

        public FamilySymbol Symbol { get; }
        public Element Host { get; }
        public StructuralType StructuralType { get; }

        /// <summary>Placement: at the location point (turned by its rotation), or at the start of the location curve with X along it.</summary>
        public override Transform GetTransform()
        {
            if (Location is LocationCurve lc && lc.Curve.IsBound)
            {
                var t = Transform.Identity;
                var x = (lc.Curve.GetEndPoint(1) - lc.Curve.GetEndPoint(0)).Normalize();
                var up = System.Math.Abs(x.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ;
                t.Origin = lc.Curve.GetEndPoint(0); t.BasisX = x; t.BasisY = up.CrossProduct(x).Normalize(); t.BasisZ = x.CrossProduct(t.BasisY);
                return t;
            }
            var rotation = Transform.CreateRotation(XYZ.BasisZ, (Location as LocationPoint)?.Rotation ?? 0).Multiply(base.GetTransform());
            rotation.Origin = (Location as LocationPoint)?.Point ?? rotation.Origin;
            return rotation;
        }

        public XYZ HandOrientation => GetTransform().BasisX;
        /// <summary>The family's Y; on a framing member drawn as its swept section, the direction of the section's b, as a framing family's width runs along its Y.</summary>
        public XYZ FacingOrientation => Location is LocationCurve lc && lc.Curve is Line line && line.IsBound && GeometryObjects.Count == 0 && !(Symbol?.GeometryObjects.Count > 0)
            && Category?.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming ? SectionWidthDirection(line) : GetTransform().BasisY;

        /// <summary>Its own geometry when it has some, else its type's geometry placed by its transform, else a framing member's swept section.</summary>
        public override GeometryElement get_Geometry(Options options) =>
            (base.get_Geometry(options) ?? (Symbol?.GeometryObjects.Count > 0 ? new GeometryElement(new[] { new GeometryInstance(new GeometryElement(Symbol.GeometryObjects), GetTransform()) { Symbol = Symbol } })
                : FramingSolid() is Solid solid ? new GeometryElement(new GeometryObject[] { solid }) : null)).WithReferences(this, options);

        /// <summary>
        /// Structural framing along a line: its section (b by h, from the instance or its type), centred on the line,
        /// swept along it, lengthened by its end extensions and cut back by its end flanges. Unrotated, b stands upright across the line (a vertical
        /// member's b lies along its placement's X, which turns with it) and h lies across it level, as the framing
        /// engine lays plates b high and studs b wide in the wall's plane; the cross-section rotation turns both.
        /// </summary>
        private Solid FramingSolid()
        {
            if (Category?.Id.IntegerValue != (int)BuiltInCategory.OST_StructuralFraming || !(Location is LocationCurve lc) || !(lc.Curve is Line line) || !line.IsBound) return null;
            double Size(params string[] names) => names.Select(n => LookupParameter(n) ?? Symbol?.LookupParameter(n)).FirstOrDefault(p => p?.StorageType == StorageType.Double)?.AsDouble() ?? 0;
            double b = Size("b", "bf", "B", "BF"), h = Size("h", "d", "H", "D");
            if (b <= 0 || h <= 0) return null;
            XYZ x = line.Direction, across = SectionWidthDirection(line);
            XYZ w = across * (b / 2), d = x.CrossProduct(across) * (h / 2);
            // The family cuts its bottom (start) and top (end) back by half the flange of the member it ends on.
            double start = (_extension?.get_Extension(0) ?? 0) - Size("Bottom Flange") / 2, end = (_extension?.get_Extension(1) ?? 0) - Size("Top Flange") / 2;
            XYZ p0 = line.GetEndPoint(0) - x * start;
            double length = line.Length + start + end;
            if (length <= 0) return null;
            var corners = new[] { p0 - w - d, p0 + w - d, p0 + w + d, p0 - w + d };
            var profile = CurveLoop.Create(corners.Select((p, i) => (Curve)Line.CreateBound(p, corners[(i + 1) % 4])).ToList());
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, x, length);
        }

        /// <summary>Where a framing member's b lies: upright across a level line, along its placement's X on a vertical one, turned by the cross-section rotation.</summary>
        private XYZ SectionWidthDirection(Line line)
        {
            XYZ x = line.Direction, u = System.Math.Abs(x.Z) > 0.999 ? Transform.BasisX - x * Transform.BasisX.DotProduct(x) : x.CrossProduct(XYZ.BasisZ.CrossProduct(x));
            u = u.Normalize();
            double a = get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE)?.AsDouble() ?? 0;
            return u * System.Math.Cos(a) + x.CrossProduct(u) * System.Math.Sin(a);
        }

        /// <summary>The face the instance is hosted on; the stand-in's instances are hosted on none.</summary>
        public Reference HostFace => null;
        /// <summary>Room calculation points of the family; the stand-in's families define none.</summary>
        public bool HasSpatialElementCalculationPoint => false;
        public bool HasSpatialElementFromToCalculationPoints => false;
        public XYZ GetSpatialElementCalculationPoint() => null;
        public IList<XYZ> GetSpatialElementFromToCalculationPoints() => null;

        public GeometryElement GetOriginalGeometry(Options options) =>
            Symbol?.GeometryObjects.Count > 0 ? new GeometryElement(Symbol.GeometryObjects).GetTransformed(GetTransform()) : null;

        /// <summary>Named references of the family; the stand-in's families define none.</summary>
        public IList<Reference> GetReferences(FamilyInstanceReferenceType referenceType) => new List<Reference>();
        public Reference GetReferenceByName(string name) => null;
        /// <summary>The family's named references hold none of the stand-in's references.</summary>
        public FamilyInstanceReferenceType GetReferenceType(Reference reference) => FamilyInstanceReferenceType.NotAReference;
        public string GetReferenceName(Reference reference) => null;
        /// <summary>Hand and facing before any flip; the stand-in's instances are never flipped.</summary>
        public XYZ GetOriginalHandOrientation() => HandOrientation;
        public XYZ GetOriginalFacingOrientation() => FacingOrientation;

        /// <summary>Nested instances: the stand-in's families nest none.</summary>
        public ICollection<ElementId> GetSubComponentIds() => new List<ElementId>();
        public ElementId StructuralMaterialId { get; set; } = ElementId.InvalidElementId;
        public bool FacingFlipped { get; private set; }
        public bool HandFlipped { get; private set; }
        public bool CanFlipFacing => true;
        public bool CanFlipHand => true;
        public bool CanFlipWorkPlane => true;
        public bool IsWorkPlaneFlipped { get; set; }
        public bool flipFacing() { FacingFlipped = !FacingFlipped; return true; }
        public bool flipHand() { HandFlipped = !HandFlipped; return true; }
        public StructuralInstanceUsage StructuralUsage { get; set; } = StructuralInstanceUsage.Undefined;

        /// <summary>End extensions of framing along a curve; null for instances placed at a point.</summary>
        public IExtension ExtensionUtility => Location is LocationCurve ? _extension ?? (_extension = new FramingExtension()) : null;
        private IExtension _extension;

        private readonly HashSet<ElementId> _copingIds = new HashSet<ElementId>();
        public ICollection<ElementId> GetCopingIds() => _copingIds.ToList();
        public bool AddCoping(FamilyInstance cutter) => _copingIds.Add(cutter.Id);
        public bool RemoveCoping(FamilyInstance cutter) => _copingIds.Remove(cutter.Id);
        public StructuralMaterialType StructuralMaterialType { get; set; }
        public MEPModel MEPModel { get; internal set; }
    }
}

namespace Autodesk.Revit.DB
{
    public interface IExtension
    {
        bool get_Extended(int end);
        void set_Extended(int end, bool extended);
        double get_Extension(int end);
        void set_Extension(int end, double extension);
        bool get_IsMiterLocked(int end);
        void set_IsMiterLocked(int end, bool locked);
    }

    internal class FramingExtension : IExtension
    {
        private readonly bool[] _extended = new bool[2], _miter = new bool[2];
        private readonly double[] _extension = new double[2];
        public bool get_Extended(int end) => _extended[end];
        public void set_Extended(int end, bool extended) => _extended[end] = extended;
        public double get_Extension(int end) => _extension[end];
        public void set_Extension(int end, double extension) => _extension[end] = extension;
        public bool get_IsMiterLocked(int end) => _miter[end];
        public void set_IsMiterLocked(int end, bool locked) => _miter[end] = locked;
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralInstanceUsage { Undefined = -1, Wall = 0, Column = 1, Girder = 2, Joist = 3, Purlin = 4, Brace = 5, HorizontalBracing = 6, KickerBracing = 7, Other = 8, TrussChord = 9, TrussWeb = 10, Automatic = 11, GirderRafter = 12 }

    /// <summary>Whether framing ends join others; kept per instance end in memory.</summary>
    public static class StructuralFramingUtils
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<FamilyInstance, bool[]> Disallowed =
            new System.Runtime.CompilerServices.ConditionalWeakTable<FamilyInstance, bool[]>();
        public static bool IsJoinAllowedAtEnd(FamilyInstance familyInstance, int end) => !Disallowed.GetValue(familyInstance, _ => new bool[2])[end];
        public static void DisallowJoinAtEnd(FamilyInstance familyInstance, int end) => Disallowed.GetValue(familyInstance, _ => new bool[2])[end] = true;
        public static void AllowJoinAtEnd(FamilyInstance familyInstance, int end) => Disallowed.GetValue(familyInstance, _ => new bool[2])[end] = false;
    }

    public enum StructuralType { NonStructural = 0, Beam = 1, Brace = 2, Column = 3, Footing = 4, UnknownFraming = 5 }
}
