// Stand-in for the Revit host (RevitAPI): Document.Create, the creation calls of a project document.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document : ItemFactoryBase
    {
        private readonly Autodesk.Revit.DB.Document _document;

        internal Document(Autodesk.Revit.DB.Document document) : base(document) { _document = document; }

        /// <summary>A framing family driven by a curve gets a one-foot curve along X from the point (the caller sets its curve).</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            new FamilyInstance(_document, symbol, symbol?.Family?.FamilyPlacementType == FamilyPlacementType.CurveDrivenStructural
                ? new LocationCurve(Line.CreateBound(location, location + XYZ.BasisX)) : (Location)new LocationPoint(location), level, null, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) =>
            new FamilyInstance(_document, symbol, new LocationPoint(location), level, host, structuralType);

        /// <summary>A tag of the room in the view, its head at the point.</summary>
        public Autodesk.Revit.DB.Architecture.RoomTag NewRoomTag(LinkElementId roomId, UV point, ElementId viewId) =>
            new Autodesk.Revit.DB.Architecture.RoomTag(_document) { OwnerViewId = viewId, TagHeadPosition = new XYZ(point.U, point.V, 0), Location = new LocationPoint(new XYZ(point.U, point.V, 0)) };

        /// <summary>A group of the elements, of a new group type whose origin is the first member's location point.</summary>
        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            var groupType = new GroupType(_document) { Name = "Group " + (_document.Elements.OfType<GroupType>().Count() + 1) };
            var origin = elementIds.Select(id => _document.GetElement(id).Location).OfType<LocationPoint>().Select(l => l.Point).FirstOrDefault() ?? XYZ.Zero;
            groupType.MemberIds = elementIds.ToList();
            groupType.Origin = origin;
            var group = new Group(_document) { TypeId = groupType.Id, Location = new LocationPoint(origin) };
            foreach (var id in elementIds) _document.GetElement(id).GroupId = group.Id;
            return group;
        }

        /// <summary>A new group of the type at the point: copies of the type's members, moved from its origin to the point.</summary>
        public Group PlaceGroup(XYZ location, GroupType groupType)
        {
            var group = new Group(_document) { TypeId = groupType.Id, Location = new LocationPoint(location) };
            foreach (var id in ElementTransformUtils.CopyElements(_document, groupType.MemberIds, _document, Transform.CreateTranslation(location - groupType.Origin), null))
                _document.GetElement(id).GroupId = group.Id;
            return group;
        }

        /// <summary>A floor over the closed profile, its geometry the profile extruded down by its type's thickness (or 1 foot).</summary>
        public Floor NewFloor(CurveArray profile, FloorType floorType, Level level, bool structural)
        {
            var floor = new Floor(_document) { TypeId = floorType?.Id ?? ElementId.InvalidElementId, LevelId = level?.Id ?? ElementId.InvalidElementId };
            var loop = CurveLoop.Create(profile.Cast<Curve>().ToList());
            floor.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, -XYZ.BasisZ, 1.0));
            return floor;
        }

        public Floor NewFloor(CurveArray profile, bool structural) => NewFloor(profile, null, null, structural);

        /// <summary>A footprint roof over the footprint; each footprint curve is mapped to a model curve of the roof's sketch.</summary>
        public FootPrintRoof NewFootPrintRoof(CurveArray footPrint, Level level, RoofType roofType, out ModelCurveArray footPrintToModelCurvesMapping)
        {
            var roof = new FootPrintRoof(_document) { TypeId = roofType?.Id ?? ElementId.InvalidElementId, LevelId = level?.Id ?? ElementId.InvalidElementId };
            footPrintToModelCurvesMapping = new ModelCurveArray();
            foreach (Curve c in footPrint)
                footPrintToModelCurvesMapping.Append(NewModelCurve(c, SketchPlane.Create(_document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, c.GetEndPoint(0)))));
            roof.Footprint = footPrintToModelCurvesMapping;
            roof.AddParameter(new Parameter(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, "Base Offset From Level", StorageType.Double, 0.0));
            return roof;
        }

        public Floor NewSlab(CurveArray profile, Level level, Line slopedArrow, double slope, bool isStructural) => NewFloor(profile, null, level, isStructural);

        /// <summary>A space on the level at the point (no boundary yet).</summary>
        public Autodesk.Revit.DB.Mechanical.Space NewSpace(Level level, UV point) =>
            new Autodesk.Revit.DB.Mechanical.Space(_document, new Curve[0], level?.Elevation ?? 0, 8) { LevelId = level?.Id ?? ElementId.InvalidElementId };

        public Autodesk.Revit.DB.Mechanical.Space NewSpace(Level level, Phase phase, UV point) => NewSpace(level, point);

        /// <summary>An area boundary line of the plan's area scheme, drawn on the sketch plane.</summary>
        public ModelCurve NewAreaBoundaryLine(SketchPlane sketchPlane, Curve geometryCurve, ViewPlan areaView)
        {
            ModelCurve line = NewModelCurve(geometryCurve, sketchPlane);
            line.Category = Category.GetCategory(_document, BuiltInCategory.OST_AreaSchemeLines);
            return line;
        }

        public Autodesk.Revit.DB.Mechanical.Zone NewZone(Level level, Phase phase) => new Autodesk.Revit.DB.Mechanical.Zone(_document) { LevelId = level?.Id ?? ElementId.InvalidElementId };

        /// <summary>A view-specific instance (annotation, detail item) owned by the view.</summary>
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView) => symbol is AnnotationSymbolType ast ? new AnnotationSymbol(_document, ast, origin, specView) :
            new FamilyInstance(_document, symbol, new LocationPoint(origin), null, null, StructuralType.NonStructural) { OwnerViewId = specView.Id };

        /// <summary>A line-based detail instance drawn in the view along the line.</summary>
        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, View specView) =>
            new FamilyInstance(_document, symbol, new LocationCurve(line), null, null, StructuralType.NonStructural) { OwnerViewId = specView.Id };

        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            new FamilyInstance(_document, symbol, new LocationCurve(curve), level, null, structuralType);

        /// <summary>Face-based instances: hosted by the element of the referenced face, at the point or along the line.</summary>
        public FamilyInstance NewFamilyInstance(Reference reference, XYZ location, XYZ referenceDirection, FamilySymbol symbol) =>
            new FamilyInstance(_document, symbol, new LocationPoint(location), null, _document.GetElement(reference.ElementId), StructuralType.NonStructural);

        /// <summary>Face-based instances on a face: hosted by the face's element, X along the reference direction
        /// (or the line), Z along the face normal.</summary>
        public FamilyInstance NewFamilyInstance(Face face, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            var host = face.Reference == null ? null : _document.GetElement(face.Reference.ElementId);
            var instance = new FamilyInstance(_document, symbol, new LocationPoint(location), null, host, StructuralType.NonStructural);
            var z = face.ComputeNormal(face.Project(location)?.UVPoint ?? new UV(0, 0)).Normalize();
            var x = referenceDirection.Normalize();
            instance.Transform = new Transform(Transform.Identity) { BasisX = x, BasisY = z.CrossProduct(x).Normalize(), BasisZ = z };
            return instance;
        }

        public FamilyInstance NewFamilyInstance(Face face, Line position, FamilySymbol symbol) =>
            new FamilyInstance(_document, symbol, new LocationCurve(position), null, face.Reference == null ? null : _document.GetElement(face.Reference.ElementId), StructuralType.NonStructural);

        public FamilyInstance NewFamilyInstance(Reference reference, Line position, FamilySymbol symbol) =>
            new FamilyInstance(_document, symbol, new LocationCurve(position), null, _document.GetElement(reference.ElementId), StructuralType.NonStructural);

        // MEP fittings: the fitting type comes from the routing preferences of the first connector's pipe or duct
        // type; the new fitting gets one connector on each given connector, facing it, and is connected to it.
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            NewFitting(RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow, connector1, connector2);

        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            NewFitting(RoutingPreferenceRuleGroupType.Junctions, PartType.Tee, connector1, connector2, connector3);

        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            NewFitting(RoutingPreferenceRuleGroupType.Crosses, PartType.Cross, connector1, connector2, connector3, connector4);

        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2) =>
            NewFitting(RoutingPreferenceRuleGroupType.Transitions, PartType.Transition, connector1, connector2);

        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2) =>
            NewFitting(RoutingPreferenceRuleGroupType.Unions, PartType.Union, connector1, connector2);

        /// <summary>A tap: the run gets a curve connector where the branch meets it, joined to the fitting.</summary>
        public FamilyInstance NewTakeoffFitting(Connector connector, MEPCurve curve)
        {
            var fitting = NewFitting(RoutingPreferenceRuleGroupType.Junctions, PartType.Tee, connector);
            var frame = new Transform(Transform.Identity) { Origin = ((LocationCurve)curve.Location).Curve.Project(connector.Origin).XYZPoint };
            var tap = curve.ConnectorManager.Add(ConnectorType.Curve, () => frame);
            tap.Radius = connector.Radius;
            var own = fitting.MEPModel.ConnectorManager.Add(ConnectorType.End, () => frame);
            own.Radius = connector.Radius;
            own.ConnectTo(tap);
            return fitting;
        }

        private const double UnionLength = 0.001;

        private FamilyInstance NewFitting(RoutingPreferenceRuleGroupType group, PartType partType, params Connector[] connectors)
        {
            var type = _document.GetElement(connectors[0].Owner.GetTypeId()) as MEPCurveType;
            var symbol = _document.GetElement(type?.RoutingPreferenceManager.GetMEPPartId(group, null)) as FamilySymbol
                ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("No fitting is set in the routing preferences.");
            var fitting = NewFamilyInstance(connectors[0].Origin, symbol, null, StructuralType.NonStructural);
            fitting.MEPModel = new MechanicalFitting(fitting, partType);
            foreach (var c in connectors)
            {
                var frame = new Transform(c.CoordinateSystem) { BasisY = c.CoordinateSystem.BasisY.Negate(), BasisZ = c.CoordinateSystem.BasisZ.Negate() };
                // A union has a length of its own: its two ends lie half of it back on either side of the cut.
                if (partType == PartType.Union) frame.Origin = c.Origin - c.CoordinateSystem.BasisZ * (UnionLength / 2);
                var own = fitting.MEPModel.ConnectorManager.Add(ConnectorType.End, () => frame);
                own.Shape = c.Shape;
                own.Radius = c.Radius;
                own.Width = c.Width;
                own.Height = c.Height;
                own.ConnectTo(c);
            }
            return fitting;
        }
    }
}
