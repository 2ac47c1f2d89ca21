// Stand-in for the Revit host (RevitAPI): pipes, ducts, their types, segments, systems and routing
// preferences. Pipe.Create and Duct.Create add a curve element with one end connector at each end of its
// location line (a pipe also carries its diameter parameter, a stored value); a type's routing preferences name the
// segment and fitting types the suite looks up.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum MEPSystemClassification { UndefinedSystemClassification = 0, SupplyAir = 1, ReturnAir = 2, ExhaustAir = 3, SupplyHydronic = 7, ReturnHydronic = 8, Sanitary = 16, DomesticColdWater = 19 }

    public enum JunctionType { Tee = 0, Tap = 1 }

    public enum PreferredJunctionType { Tee = 0, Tap = 1 }

    public enum RoutingPreferenceRuleGroupType { Undefined = -1, Segments = 0, Elbows = 1, Junctions = 2, Crosses = 3, Transitions = 4, Unions = 5, MechanicalJoints = 6, TransitionsRectangularToRound = 7, TransitionsRectangularToOval = 8, TransitionsOvalToRound = 9, Caps = 10 }

    public enum RoutingPreferenceErrorLevel { None = -1, OnlyErrors = 0, ErrorsAndWarnings = 1 }

    public class RoutingCondition
    {
        public RoutingCondition(double size) { Size = size; }
        public double Size { get; }
    }

    public class RoutingConditions
    {
        public RoutingConditions(RoutingPreferenceErrorLevel errorLevel) { ErrorLevel = errorLevel; }
        public RoutingPreferenceErrorLevel ErrorLevel { get; }
        public IList<RoutingCondition> Conditions { get; } = new List<RoutingCondition>();
        public void AppendCondition(RoutingCondition condition) => Conditions.Add(condition);
    }

    public class RoutingPreferenceRule
    {
        public RoutingPreferenceRule(ElementId mepPartId, string description) { MEPPartId = mepPartId; Description = description; }
        public ElementId MEPPartId { get; }
        public string Description { get; }
    }

    /// <summary>Rules per group, tried in order: the first one is the preferred part.</summary>
    public class RoutingPreferenceManager
    {
        private readonly Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> _rules =
            new Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>>();

        public PreferredJunctionType PreferredJunctionType { get; set; }

        private List<RoutingPreferenceRule> Group(RoutingPreferenceRuleGroupType group) =>
            _rules.TryGetValue(group, out var list) ? list : (_rules[group] = new List<RoutingPreferenceRule>());

        public void AddRule(RoutingPreferenceRuleGroupType groupType, RoutingPreferenceRule rule) => Group(groupType).Add(rule);
        public int GetNumberOfRules(RoutingPreferenceRuleGroupType groupType) => Group(groupType).Count;
        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType groupType, int index) => Group(groupType)[index];

        /// <summary>
        /// The conditions are ignored and the first rule of the group always wins, whatever the
        /// size; Revit picks the first rule whose size ranges match the conditions.
        /// </summary>
        public ElementId GetMEPPartId(RoutingPreferenceRuleGroupType groupType, RoutingConditions conditions) =>
            Group(groupType).FirstOrDefault()?.MEPPartId ?? ElementId.InvalidElementId;
    }

    public class MEPCurveType : HostObjAttributes
    {
        public MEPCurveType(Document document) : base(document) { }
        public RoutingPreferenceManager RoutingPreferenceManager { get; } = new RoutingPreferenceManager();
    }

    public class MEPSize
    {
        /// <summary>
        /// usedInSizeLists and usedInSizing are dropped here, while Revit's MEPSize keeps them as
        /// UsedInSizeLists and UsedInSizing.
        /// </summary>
        public MEPSize(double nominalDiameter, double innerDiameter, double outerDiameter, bool usedInSizeLists, bool usedInSizing)
        {
            NominalDiameter = nominalDiameter;
            InnerDiameter = innerDiameter;
            OuterDiameter = outerDiameter;
        }

        public double NominalDiameter { get; }
        public double InnerDiameter { get; }
        public double OuterDiameter { get; }
    }

    public class Segment : Element
    {
        private readonly List<MEPSize> _sizes = new List<MEPSize>();
        public Segment(Document document) : base(document) { }
        public void AddSize(MEPSize size) => _sizes.Add(size);
        public ICollection<MEPSize> GetSizes() => _sizes.ToList();
    }

    public class MEPSystemType : ElementType
    {
        public MEPSystemType(Document document, MEPSystemClassification classification) : base(document) { SystemClassification = classification; }
        public MEPSystemClassification SystemClassification { get; }
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    /// <summary>A system: the elements whose connectors were added to it.</summary>
    public class MEPSystem : Element
    {
        private readonly List<ElementId> _elements = new List<ElementId>();

        public MEPSystem(Document document) : base(document) { ConnectorManager = new ConnectorManager(this); }

        public ConnectorManager ConnectorManager { get; }

        public ElementSet Elements
        {
            get
            {
                var set = new ElementSet();
                foreach (var id in _elements) set.Insert(Document.GetElement(id));
                return set;
            }
        }

        public void Add(ConnectorSet connectors)
        {
            foreach (Connector c in connectors)
            {
                if (!_elements.Contains(c.Owner.Id)) _elements.Add(c.Owner.Id);
                if (c.Owner is MEPCurve curve) curve.MEPSystem = this;
            }
        }

        public void Remove(ISet<ElementId> elementIds)
        {
            foreach (var id in elementIds)
            {
                _elements.Remove(id);
                if (Document.GetElement(id) is MEPCurve curve && curve.MEPSystem == this) curve.MEPSystem = null;
            }
        }
    }

    /// <summary>A pipe, duct or other curve element of a system, with an end connector at each end.</summary>
    public class MEPCurve : HostObject
    {
        protected MEPCurve(Document document, ElementId typeId, ElementId levelId, XYZ start, XYZ end) : base(document)
        {
            TypeId = typeId;
            LevelId = levelId;
            Location = new LocationCurve(Line.CreateBound(start, end));
            ConnectorManager = new ConnectorManager(this);
            ConnectorManager.Add(ConnectorType.End, () => EndFrame(0));
            ConnectorManager.Add(ConnectorType.End, () => EndFrame(1));
        }

        private Transform EndFrame(int end)
        {
            var curve = ((LocationCurve)Location).Curve;
            var outward = (curve.GetEndPoint(end) - curve.GetEndPoint(1 - end)).Normalize();
            var x = (Math.Abs(outward.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(outward).Normalize();
            return new Transform(Transform.Identity) { Origin = curve.GetEndPoint(end), BasisX = x, BasisY = outward.CrossProduct(x), BasisZ = outward };
        }

        /// <summary>
        /// A straight run's solid: a box along its location line, as wide and high as its diameter
        /// (or its width and height); the given geometry when it has some, none while it is unsized.
        /// </summary>
        public override GeometryElement get_Geometry(Options options)
        {
            var end = ConnectorManager.Lookup(0);
            double width = end.Radius > 0 ? end.Radius * 2 : end.Width, height = end.Radius > 0 ? end.Radius * 2 : end.Height;
            if (GeometryObjects.Count > 0 || !(((LocationCurve)Location).Curve is Line line) || width <= 0 || height <= 0) return base.get_Geometry(options);
            // The section is a rectangle even for a round pipe, where Revit gives a cylinder; for
            // a run of diameter 0.5 this makes a 0.5 by 0.5 box along the line.
            var x = (Math.Abs(line.Direction.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(line.Direction).Normalize() * (width / 2);
            var y = line.Direction.CrossProduct(x).Normalize() * (height / 2);
            var s = line.GetEndPoint(0);
            var profile = CurveLoop.Create(new List<Curve> { Line.CreateBound(s - x - y, s + x - y), Line.CreateBound(s + x - y, s + x + y), Line.CreateBound(s + x + y, s - x + y), Line.CreateBound(s - x + y, s - x - y) });
            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, line.Direction, line.Length);
            return new GeometryElement(new GeometryObject[] { solid }).WithReferences(this, options);
        }

        /// <summary>A copy has connectors of its own, sized as these, on its own ends.</summary>
        internal override Element CopyInDocument(Document destination = null)
        {
            var copy = (MEPCurve)base.CopyInDocument(destination);
            copy.ConnectorManager = new ConnectorManager(copy);
            for (int end = 0; end < 2; end++)
            {
                int e = end;
                var from = ConnectorManager.Lookup(end);
                var to = copy.ConnectorManager.Add(ConnectorType.End, () => copy.EndFrame(e));
                to.Shape = from.Shape; to.Radius = from.Radius; to.Width = from.Width; to.Height = from.Height;
            }
            return copy;
        }

        public ConnectorManager ConnectorManager { get; private set; }
        public MEPSystem MEPSystem { get; internal set; }
        public Level ReferenceLevel { get => Document.GetElement(LevelId) as Level; set => LevelId = value.Id; }

        public double Diameter
        {
            get => ConnectorManager.Lookup(0).Radius * 2;
            set { foreach (Connector c in ConnectorManager.Connectors) c.Radius = value / 2; }
        }
    }

    public class InsulationLiningBase : Element
    {
        public InsulationLiningBase(Document document, ElementId hostElementId) : base(document) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType { UndefinedSystemType = 0, SupplyHydronic = 7, ReturnHydronic = 8, Sanitary = 16, DomesticColdWater = 19, OtherPipe = 27 }

    public class PipeType : MEPCurveType
    {
        public PipeType(Document document) : base(document) { }
    }

    public class PipingSystemType : MEPSystemType
    {
        public PipingSystemType(Document document, MEPSystemClassification classification) : base(document, classification) { }
    }

    public class PipingSystem : MEPSystem
    {
        public PipingSystem(Document document) : base(document) { }
    }

    public class PipeSegment : Segment
    {
        public PipeSegment(Document document) : base(document) { }
    }

    public class Pipe : MEPCurve
    {
        private Pipe(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ start, XYZ end, bool placeholder)
            : base(document, pipeTypeId, levelId, start, end)
        {
            Category = Category.GetCategory(document, placeholder ? BuiltInCategory.OST_PlaceHolderPipes : BuiltInCategory.OST_PipeCurves);
            IsPlaceholder = placeholder;
            AddParameter(new Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, "System Type", StorageType.ElementId, systemTypeId));
            // This diameter parameter starts at zero and is stored apart from the connectors'
            // radius, so setting Diameter leaves it unchanged; in Revit this parameter and
            // Diameter always agree.
            AddParameter(new Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, "Diameter", StorageType.Double, 0.0));
        }

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint) =>
            new Pipe(document, systemTypeId, pipeTypeId, levelId, startPoint, endPoint, false);

        public static Pipe CreatePlaceholder(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint) =>
            new Pipe(document, systemTypeId, pipeTypeId, levelId, startPoint, endPoint, true);

        public bool IsPlaceholder { get; }
        public PipeType PipeType
        {
            get => Document.GetElement(TypeId) as PipeType;
            set => TypeId = value.Id;
        }
    }

    /// <summary>Placeholders are turned into fittings only where a fitting type is set in the routing
    /// preferences; the stand-in holds none, so nothing is connected and false comes back.</summary>
    public static class PlumbingUtils
    {
        public static bool ConnectPipePlaceholdersAtTee(Document document, Connector connector1, Connector connector2, Connector connector3) => false;
        public static bool ConnectPipePlaceholdersAtCross(Document document, ElementId id1, ElementId id2) => false;
        public static bool ConnectPipePlaceholdersAtCross(Document document, ElementId id1, ElementId id2, ElementId id3) => false;
        public static bool ConnectPipePlaceholdersAtCross(Document document, Connector connector1, Connector connector2, Connector connector3, Connector connector4) => false;
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public enum DuctSystemType { UndefinedSystemType = 0, SupplyAir = 1, ReturnAir = 2, ExhaustAir = 3, OtherAir = 4 }

    public class DuctType : MEPCurveType
    {
        public DuctType(Document document) : base(document) { }
    }

    public class MechanicalSystemType : MEPSystemType
    {
        public MechanicalSystemType(Document document, MEPSystemClassification classification) : base(document, classification) { }
    }

    public class Duct : MEPCurve
    {
        private Duct(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, ductTypeId, levelId, start, end)
        {
            Category = Category.GetCategory(document, BuiltInCategory.OST_DuctCurves);
            AddParameter(new Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM, "System Type", StorageType.ElementId, systemTypeId));
        }

        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ point1, XYZ point2) =>
            new Duct(document, systemTypeId, ductTypeId, levelId, point1, point2);

        public DuctType DuctType => Document.GetElement(TypeId) as DuctType;
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : MEPCurve
    {
        private CableTray(Document document, ElementId typeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, typeId, levelId, start, end) { }
    }

    public class CableTrayType : MEPCurveType
    {
        public CableTrayType(Document document) : base(document) { }
    }

    public class ConduitType : MEPCurveType
    {
        public ConduitType(Document document) : base(document) { }
    }
}
