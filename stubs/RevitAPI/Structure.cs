// Stand-in for the Revit host (RevitAPI): structural elements: rebars (bars along stored centerline curves).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public enum TrussMemberType { Web = 0, TopChord = 1, BottomChord = 2 }

    public class TrussMemberInfo
    {
        public ElementId hostTrussId;
        public TrussMemberType memberTypeKey;
        public bool lockedToTruss;
    }

    public class TrussType : ElementType
    {
        public TrussType(Document document) : base(document) { }
    }

    /// <summary>A truss along a curve; its members are framing elements it keeps by id with their member type.</summary>
    public class Truss : Element
    {
        private readonly Dictionary<ElementId, TrussMemberType> _members = new Dictionary<ElementId, TrussMemberType>();

        private Truss(Document document, ElementId trussTypeId, Curve curve) : base(document)
        {
            TypeId = trussTypeId; Location = new LocationCurve(curve);
            Category = Category.GetCategory(document, BuiltInCategory.OST_Truss);
        }

        public static Truss Create(Document document, ElementId trussTypeId, ElementId sketchPlaneId, Curve trussCurve) =>
            new Truss(document, trussTypeId, trussCurve);

        public TrussType TrussType => Document.GetElement(TypeId) as TrussType;
        public ICollection<ElementId> Members => _members.Keys.ToList();
        public void AddMember(ElementId memberId, TrussMemberType type) => _members[memberId] = type;

        public TrussMemberInfo GetTrussMemberInfo(ElementId elementId) =>
            _members.TryGetValue(elementId, out var t) ? new TrussMemberInfo { hostTrussId = Id, memberTypeKey = t, lockedToTruss = true } : null;
    }

    /// <summary>An analytical node where framing meets; connections are made through its connector manager.</summary>
    public class Hub : Element
    {
        private readonly XYZ _origin;
        private ConnectorManager _connectors;
        public Hub(Document document, XYZ origin) : base(document) { _origin = origin; }
        public XYZ GetOrigin() => _origin;
        public ConnectorManager GetHubConnectorManager() => _connectors ?? (_connectors = new ConnectorManager(this));
    }

    /// <summary>The analytical model of a structural element.</summary>
    public class AnalyticalModel : Element
    {
        private readonly ElementId _elementId;
        public AnalyticalModel(Document document, Element element) : base(document) { _elementId = element.Id; }
        public ElementId GetElementId() => _elementId;
        public Curve GetCurve() => GetCurves(AnalyticalCurveType.ActiveCurves).FirstOrDefault();
        /// <summary>The analytical curves: the element's location curve.</summary>
        public IList<Curve> GetCurves(AnalyticalCurveType curveType) =>
            Document.GetElement(_elementId)?.Location is LocationCurve lc ? new List<Curve> { lc.Curve } : new List<Curve>();
        /// <summary>True when the analytical model is one curve (a beam or brace on a location curve).</summary>
        public bool IsSingleCurve() => GetCurves(AnalyticalCurveType.ActiveCurves).Count == 1;
        private readonly Dictionary<AnalyticalElementSelector, XYZ> _offsets = new Dictionary<AnalyticalElementSelector, XYZ>();
        /// <summary>Stores the offset of the analytical curve (end or whole); the stand-in keeps the curve
        /// itself on the location curve, so only GetOffset reports it.</summary>
        public void SetOffset(AnalyticalElementSelector selector, XYZ offset) => _offsets[selector] = offset;
        public XYZ GetOffset(AnalyticalElementSelector selector) => _offsets.TryGetValue(selector, out var o) ? o : XYZ.Zero;
    }

    /// <summary>The analytical model of a beam, brace or column: one stick along its element's curve.</summary>
    public class AnalyticalModelStick : AnalyticalModel
    {
        public AnalyticalModelStick(Document document, Element element) : base(document, element) { }
    }

    /// <summary>A beam system: beams laid in a sketched profile; it keeps the ids of its beams.</summary>
    public class BeamSystem : Element
    {
        private readonly List<ElementId> _beamIds;
        public BeamSystem(Document document, IEnumerable<Curve> profile, IEnumerable<ElementId> beamIds) : base(document)
        {
            Profile = new CurveArray();
            foreach (var c in profile) Profile.Append(c);
            _beamIds = beamIds.ToList();
        }
        public CurveArray Profile { get; }
        public FamilySymbol BeamType { get; set; }
        public ICollection<ElementId> GetBeamIds() => _beamIds.ToList();
    }

    public enum AnalyticalCurveType { ActiveCurves = 0, RigidLinkHead = 1, RigidLinkTail = 2, RawCurves = 3, ApproximatedCurves = 4 }

    public enum RebarLayoutRule { None = -1, Single = 0, FixedNumber = 1, MaximumSpacing = 2, NumberWithSpacing = 3, MinimumClearSpacing = 4 }

    public enum MultiplanarOption { IncludeOnlyPlanarCurves = 0, IncludeAllMultiplanarCurves = 1 }

    public class Rebar : Element
    {
        private readonly List<Curve> _centerline;

        public Rebar(Document document, Element host, IEnumerable<Curve> centerlineCurves) : base(document)
        {
            _centerline = centerlineCurves.ToList();
            HostId = host?.Id ?? ElementId.InvalidElementId;
            Category = Category.GetCategory(document, BuiltInCategory.OST_Rebar);
        }

        private ElementId HostId { get; }
        public ElementId GetHostId() => HostId;
        public ElementId RebarShapeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetShapeId() => RebarShapeId;
        public RebarLayoutRule LayoutRule { get; set; } = RebarLayoutRule.Single;
        public int Quantity { get; set; } = 1;
        public int NumberOfBarPositions => Quantity;
        public bool DoesBarExistAtPosition(int barPosition) => barPosition >= 0 && barPosition < NumberOfBarPositions;
        /// <summary>Shape-driven when it has a shape; else free form.</summary>
        public bool IsRebarShapeDriven() => RebarShapeId != ElementId.InvalidElementId;
        public RebarShapeDrivenAccessor GetShapeDrivenAccessor() => IsRebarShapeDriven() ? new RebarShapeDrivenAccessor(this) : null;
        public RebarFreeFormAccessor GetFreeFormAccessor() => IsRebarShapeDriven() ? null : new RebarFreeFormAccessor(this);

        /// <summary>The value of the parameter for the bar at the index: the stand-in's bars share their rebar's values.</summary>
        public ParameterValue GetParameterValueAtIndex(ElementId paramId, int barPositionIndex)
        {
            var p = Parameters.Cast<Parameter>().FirstOrDefault(x => x.Id == paramId);
            return p == null ? null : p.StorageType == StorageType.String ? new StringParameterValue(p.AsString()) : (ParameterValue)new DoubleParameterValue(p.AsDouble());
        }

        /// <summary>The line the set's bars are laid along, where the model gives one; else the first centre line.</summary>
        public Curve DistributionPath { get; set; }
        internal Curve Path => DistributionPath ?? _centerline.FirstOrDefault();

        /// <summary>A bar draws as its centre line; a set with a distribution path draws each of its bars along it.</summary>
        public override GeometryElement get_Geometry(Options options) =>
            new GeometryElement(Enumerable.Range(0, DistributionPath == null ? 1 : Quantity).SelectMany(i => _centerline.Select(c => (GeometryObject)(DistributionPath == null || Quantity < 2 ? c.Clone()
                : c.CreateTransformed(Transform.CreateTranslation((DistributionPath.GetEndPoint(1) - DistributionPath.GetEndPoint(0)) * i / (Quantity - 1))))))).WithReferences(this, options);

        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius,
            MultiplanarOption multiplanarOption, int barPositionIndex) => _centerline.Select(c => c.Clone()).ToList();

        private readonly RebarViewSettings _viewSettings = new RebarViewSettings();
        public void SetUnobscuredInView(View view, bool unobscured) => _viewSettings.SetUnobscuredInView(view, unobscured);
        public bool IsUnobscuredInView(View view) => _viewSettings.IsUnobscuredInView(view);
        public void SetSolidInView(View3D view, bool solid) => _viewSettings.SetSolidInView(view, solid);
        public void SetPresentationMode(View view, RebarPresentationMode mode) => _viewSettings.SetPresentationMode(view, mode);
        public RebarPresentationMode GetPresentationMode(View view) => _viewSettings.GetPresentationMode(view);

    }

    public class RebarShapeDrivenAccessor
    {
        private readonly Rebar _rebar;
        internal RebarShapeDrivenAccessor(Rebar rebar) { _rebar = rebar; }
        /// <summary>The normal of the bar's plane.</summary>
        public XYZ Normal => PlaneNormal(CurveLoop.Create(_rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeOnlyPlanarCurves, 0)));

        internal static XYZ PlaneNormal(CurveLoop loop) => loop.HasPlane() ? loop.GetPlane().Normal : XYZ.BasisZ;
        public Line GetDistributionPath() => _rebar.Path is Curve c ? Line.CreateBound(c.GetEndPoint(0), c.GetEndPoint(1)) : null;
    }

    public class RebarFreeFormAccessor
    {
        private readonly Rebar _rebar;
        internal RebarFreeFormAccessor(Rebar rebar) { _rebar = rebar; }
        public IList<Curve> GetCustomDistributionPath() => _rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeOnlyPlanarCurves, 0);
    }

    public class RebarShape : ElementType
    {
        public RebarShape(Document document) : base(document) { }
        public RebarStyle RebarStyle { get; set; } = RebarStyle.Standard;
        /// <summary>True for a shape of one straight segment.</summary>
        public bool SimpleLine { get; set; }
        /// <summary>The shape's segments as the rebar browser draws them.</summary>
        public List<Curve> Segments { get; } = new List<Curve>();
        public IList<Curve> GetCurvesForBrowser() => Segments;
    }

    /// <summary>How a bar set shows in views: kept per view id.</summary>
    public class RebarViewSettings
    {
        private readonly Dictionary<ElementId, bool> _unobscured = new Dictionary<ElementId, bool>();
        private readonly Dictionary<ElementId, bool> _solid = new Dictionary<ElementId, bool>();
        private readonly Dictionary<ElementId, RebarPresentationMode> _presentation = new Dictionary<ElementId, RebarPresentationMode>();
        public void SetUnobscuredInView(View view, bool unobscured) => _unobscured[view.Id] = unobscured;
        public bool IsUnobscuredInView(View view) => _unobscured.TryGetValue(view.Id, out var v) && v;
        public void SetSolidInView(View3D view, bool solid) => _solid[view.Id] = solid;
        public bool IsSolidInView(View3D view) => _solid.TryGetValue(view.Id, out var v) && v;
        public void SetPresentationMode(View view, RebarPresentationMode mode) => _presentation[view.Id] = mode;
        public RebarPresentationMode GetPresentationMode(View view) => _presentation.TryGetValue(view.Id, out var v) ? v : RebarPresentationMode.All;
    }

    /// <summary>A bar set laid by area or path reinforcement: its curves and its distribution path.</summary>
    public class RebarInSystem : Element
    {
        private readonly List<Curve> _centerline;
        public RebarInSystem(Document document, IEnumerable<Curve> centerlineCurves) : base(document) { _centerline = centerlineCurves.ToList(); }
        public ElementId RebarShapeId { get; set; } = ElementId.InvalidElementId;
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, MultiplanarOption multiplanarOption, int barPositionIndex) =>
            _centerline.Select(c => c.Clone()).ToList();
        public Line GetDistributionPath() => _centerline.Count == 0 ? null : Line.CreateBound(_centerline[0].GetEndPoint(0), _centerline[0].GetEndPoint(1));
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius) =>
            GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, MultiplanarOption.IncludeOnlyPlanarCurves, 0);
        /// <summary>The normal of the plane of the bars.</summary>
        public XYZ Normal => _centerline.Count > 1 ? RebarShapeDrivenAccessor.PlaneNormal(CurveLoop.Create(_centerline)) : XYZ.BasisZ;
        /// <summary>The area or path reinforcement that laid the bars.</summary>
        public ElementId SystemId { get; set; } = ElementId.InvalidElementId;

        private readonly RebarViewSettings _viewSettings = new RebarViewSettings();
        public void SetUnobscuredInView(View view, bool unobscured) => _viewSettings.SetUnobscuredInView(view, unobscured);
        public bool IsUnobscuredInView(View view) => _viewSettings.IsUnobscuredInView(view);
        public void SetSolidInView(View3D view, bool solid) => _viewSettings.SetSolidInView(view, solid);
        public void SetPresentationMode(View view, RebarPresentationMode mode) => _viewSettings.SetPresentationMode(view, mode);
        public RebarPresentationMode GetPresentationMode(View view) => _viewSettings.GetPresentationMode(view);
    }

    /// <summary>Reinforcement laid over an area; its bars are RebarInSystem elements.</summary>
    public class AreaReinforcement : Element
    {
        public AreaReinforcement(Document document) : base(document) { }
        /// <summary>The bars laid by it: the RebarInSystem elements that name it as their system.</summary>
        public IList<ElementId> GetRebarInSystemIds() => Document.Elements.OfType<RebarInSystem>().Where(r => r.SystemId == Id).Select(r => r.Id).ToList();
    }

    /// <summary>Reinforcement laid along a path; its bars are RebarInSystem elements.</summary>
    public class PathReinforcement : Element
    {
        public PathReinforcement(Document document) : base(document) { }
        /// <summary>The bars laid by it: the RebarInSystem elements that name it as their system.</summary>
        public IList<ElementId> GetRebarInSystemIds() => Document.Elements.OfType<RebarInSystem>().Where(r => r.SystemId == Id).Select(r => r.Id).ToList();
    }

    /// <summary>A bar set inside a rebar container.</summary>
    public class RebarContainerItem
    {
        private readonly List<Curve> _centerline;
        public RebarContainerItem(IEnumerable<Curve> centerlineCurves) { _centerline = centerlineCurves.ToList(); }
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius) => _centerline.Select(c => c.Clone()).ToList();
        public Line GetDistributionPath() => _centerline.Count == 0 ? null : Line.CreateBound(_centerline[0].GetEndPoint(0), _centerline[0].GetEndPoint(1));
    }

    /// <summary>The rebars hosted by an element.</summary>
    public class RebarHostData
    {
        private readonly Element _host;
        private RebarHostData(Element host) { _host = host; }
        public static RebarHostData GetRebarHostData(Element host) => host == null ? null : new RebarHostData(host);
        public bool IsValidHost() => _host.IsValidObject;
        public IList<Rebar> GetRebarsInHost() => _host.Document.Elements.OfType<Rebar>().Where(r => r.GetHostId() == _host.Id).ToList();

    }
}

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>The analytical model made for this element in its document, or null.</summary>
        public Structure.AnalyticalModel GetAnalyticalModel() =>
            Document.Elements.OfType<Structure.AnalyticalModel>().FirstOrDefault(a => a.GetElementId() == Id);
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>Which part of an analytical element an operation applies to.</summary>
    public enum AnalyticalElementSelector { StartOrBase = 0, EndOrTop = 1, Whole = 2 }
}
