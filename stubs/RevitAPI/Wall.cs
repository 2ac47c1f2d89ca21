// Stand-in for the Revit host (RevitAPI): walls and wall types. Wall.Create adds a wall along a
// curve on a level, with its height, base offset and base level stored as its parameters.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class HostObject : Element
    {
        public HostObject(Document document) : base(document) { }
        /// <summary>The instances and openings placed in this host.</summary>
        public System.Collections.Generic.IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
            System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(Document.Elements, e => (e as FamilyInstance)?.Host == this || (e as Opening)?.Host == this), e => e.Id));
    }

    public class WallType : HostObjAttributes
    {
        public WallType(Document document) : base(document)
        {
            Category = Category.GetCategory(document, BuiltInCategory.OST_Walls);
            AddParameter(new Parameter(BuiltInParameter.FUNCTION_PARAM, "Function", StorageType.Integer, (int)WallFunction.Exterior));
        }
        private double? _width;
        /// <summary>The width set on the type, else that of its layers.</summary>
        public double Width { get => _width ?? GetCompoundStructure()?.GetWidth() ?? 0.0; set => _width = value; }
        public WallKind Kind { get; set; } = WallKind.Basic;
        /// <summary>The type's Function parameter.</summary>
        public WallFunction Function { get => (WallFunction)get_Parameter(BuiltInParameter.FUNCTION_PARAM).AsInteger(); set => get_Parameter(BuiltInParameter.FUNCTION_PARAM).Set((int)value); }
    }

    public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }

    /// <summary>A wall made on a face of a mass.</summary>
    public class FaceWall : HostObject
    {
        public FaceWall(Document document) : base(document) { }
    }

    public class Wall : HostObject
    {
        private Wall(Document document, Curve curve, WallType type, Level level, bool structural) : base(document)
        {
            Category = Category.GetCategory(document, BuiltInCategory.OST_Walls);
            Location = new LocationCurve(curve);
            TypeId = type?.Id ?? ElementId.InvalidElementId;
            LevelId = level.Id;
            Structural = structural;
            Name = type?.Name ?? string.Empty;
        }

        public WallType WallType => Document.GetElement(TypeId) as WallType;
        public double Width => WallType?.Width ?? 0.0;
        public bool Flipped { get; private set; }
        public bool Structural { get; }
        public CurtainGrid CurtainGrid { get; set; }

        public void Flip() => Flipped = !Flipped;

        /// <summary>
        /// A box along the straight location line, as wide as the type and as high as the
        /// unconnected height, from the base offset up; the given geometry when it has some.
        /// The doors it hosts cut their width and height out of it: one standing at the wall's
        /// foot notches its outline, a higher one leaves a hole.
        /// </summary>
        public override GeometryElement get_Geometry(Options options)
        {
            if (GeometryObjects.Count > 0 || !(((LocationCurve)Location).Curve is Line line) || Width <= 0) return base.get_Geometry(options);
            double bottom = ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + (get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0);
            double height = get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0;
            XYZ side = XYZ.BasisZ.CrossProduct(line.Direction) * (Width / 2);
            XYZ a = new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, bottom), b = new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, bottom);
            var doors = Document.Elements.OfType<FamilyInstance>().Where(d => d.Host == this && d.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Doors && d.Location is LocationPoint)
                .Select(d => DoorOpening(d, a, line)).Where(o => o != null).OrderBy(o => o[0]).ToList();
            if (doors.Count > 0)
            {
                // The elevation outline in the wall's back face, swept through its width.
                XYZ At(double s, double z) => a - side + line.Direction * s + XYZ.BasisZ * z;
                CurveLoop Loop(params XYZ[] pts) => CurveLoop.Create(pts.Select((p, i) => (Curve)Line.CreateBound(p, pts[(i + 1) % pts.Length])).ToList());
                var outline = new List<XYZ> { At(0, 0) };
                foreach (var o in doors.Where(o => o[2] <= 1e-9)) outline.AddRange(new[] { At(o[0], 0), At(o[0], o[3]), At(o[1], o[3]), At(o[1], 0) });
                outline.AddRange(new[] { At(line.Length, 0), At(line.Length, height), At(0, height) });
                var loops = new List<CurveLoop> { Loop(outline.ToArray()) };
                loops.AddRange(doors.Where(o => o[2] > 1e-9).Select(o => Loop(At(o[0], o[2]), At(o[0], o[3]), At(o[1], o[3]), At(o[1], o[2]))));
                return new GeometryElement(new GeometryObject[] { GeometryCreationUtilities.CreateExtrusionGeometry(loops, side, Width) }).WithReferences(this, options);
            }
            var profile = CurveLoop.Create(new List<Curve> { Line.CreateBound(a - side, b - side), Line.CreateBound(b - side, b + side), Line.CreateBound(b + side, a + side), Line.CreateBound(a + side, a - side) });
            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, XYZ.BasisZ, height);
            return new GeometryElement(new GeometryObject[] { solid }).WithReferences(this, options);
        }

        /// <summary>A door's opening along the wall and above its foot (start, end, bottom, top), within the wall; null when it misses it.</summary>
        private double[] DoorOpening(FamilyInstance door, XYZ foot, Line line)
        {
            double Size(BuiltInParameter p) => (door.get_Parameter(p) ?? door.Symbol?.get_Parameter(p))?.AsDouble() ?? 0;
            double height = get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0, w = Size(BuiltInParameter.FAMILY_WIDTH_PARAM);
            XYZ at = ((LocationPoint)door.Location).Point;
            double s = (at - foot).DotProduct(line.Direction), z = System.Math.Max(0, at.Z - foot.Z);
            var o = new[] { System.Math.Max(0, s - w / 2), System.Math.Min(line.Length, s + w / 2), z, System.Math.Min(height, z + Size(BuiltInParameter.FAMILY_HEIGHT_PARAM)) };
            return o[1] - o[0] > 1e-9 && o[3] - o[2] > 1e-9 ? o : null;
        }

        /// <summary>The exterior side: left of the location line looking down from above (right when flipped).</summary>
        public XYZ Orientation
        {
            get
            {
                var c = ((LocationCurve)Location).Curve;
                var o = XYZ.BasisZ.CrossProduct((c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize());
                return Flipped ? o.Negate() : o;
            }
        }

        /// <summary>A wall from a profile in a vertical plane: along the profile's lowest curve, as high as the profile.</summary>
        public static Wall Create(Document document, IList<Curve> profile, ElementId wallTypeId, ElementId levelId, bool structural, XYZ normal)
        {
            var points = profile.SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            double bottom = points.Min(p => p.Z), top = points.Max(p => p.Z);
            var baseCurve = profile.Where(c => System.Math.Abs(c.GetEndPoint(0).Z - bottom) < 1e-9 && System.Math.Abs(c.GetEndPoint(1).Z - bottom) < 1e-9)
                .OrderByDescending(c => c.Length).First();
            return Create(document, baseCurve, wallTypeId, levelId, top - bottom, 0, false, structural);
        }

        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural) =>
            Create(document, curve, ElementId.InvalidElementId, levelId, 10.0, 0.0, false, structural);

        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            var wall = new Wall(document, curve, document.GetElement(wallTypeId) as WallType, (Level)document.GetElement(levelId), structural) { Flipped = flip };
            wall.AddParameter(new Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT, "Base Constraint", StorageType.ElementId, levelId));
            wall.AddParameter(new Parameter(BuiltInParameter.WALL_BASE_OFFSET, "Base Offset", StorageType.Double, offset));
            wall.AddParameter(new Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, "Unconnected Height", StorageType.Double, height));
            return wall;
        }
    }
}
