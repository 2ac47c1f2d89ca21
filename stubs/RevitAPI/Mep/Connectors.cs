// Stand-in for the Revit host (RevitAPI): MEP connectors. A connector belongs to the connector manager of
// a pipe, duct or fitting; connecting records both sides, and an end connector of a pipe or duct sits on
// the matching end of its location curve, facing out of the element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 19, Logical = 128, Reference = 256 }

    public enum ConnectorProfileType { Invalid = -1, Round = 0, Rectangular = 1, Oval = 2 }

    public enum FlowDirectionType { Undefined = -1, Bidirectional = 0, In = 1, Out = 2 }

    public enum PartType { Undefined = 0, Normal = 1, Elbow = 5, Tee = 6, Cross = 8, Cap = 9, Transition = 7, Union = 10, Damper = 26, BreaksInto = 27 }
    public enum Domain { DomainUndefined = 0, DomainHvac = 1, DomainElectrical = 2, DomainPiping = 3, DomainCableTrayConduit = 4 }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> _items = new List<Connector>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public void Insert(Connector connector) { if (!_items.Contains(connector)) _items.Add(connector); }
        public bool Contains(Connector connector) => _items.Contains(connector);
        public void Erase(Connector connector) => _items.Remove(connector);
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public partial class Connector
    {
        private readonly Func<Transform> _coordinateSystem;
        private readonly List<Connector> _refs = new List<Connector>();

        internal Connector(ConnectorManager manager, int id, ConnectorType type, Func<Transform> coordinateSystem)
        {
            ConnectorManager = manager;
            Id = id;
            ConnectorType = type;
            _coordinateSystem = coordinateSystem;
        }

        public int Id { get; }
        public ConnectorManager ConnectorManager { get; }
        public Element Owner => ConnectorManager.Owner;
        public ConnectorType ConnectorType { get; }
        public Transform CoordinateSystem => _coordinateSystem();
        public XYZ Origin => CoordinateSystem.Origin;
        public ConnectorProfileType Shape { get; set; } = ConnectorProfileType.Round;
        public double Radius { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public FlowDirectionType Direction { get; set; }
        public Plumbing.PipeSystemType PipeSystemType { get; set; }
        public Mechanical.DuctSystemType DuctSystemType { get; set; }
        /// <summary>
        /// A fitting's or other family instance's connector gives null here, as only MEP curves
        /// record a system; in Revit those connectors report the system they belong to as well.
        /// </summary>
        public MEPSystem MEPSystem => (Owner as MEPCurve)?.MEPSystem;
        private Domain? _domain;
        /// <summary>Piping for a pipe's connectors, HVAC for a duct's, unless set.</summary>
        public Domain Domain
        {
            get => _domain ?? (Owner is Plumbing.Pipe ? Domain.DomainPiping : Owner is Mechanical.Duct ? Domain.DomainHvac : Domain.DomainUndefined);
            set => _domain = value;
        }
        /// <summary>The bend angle of a fitting connector, in radians.</summary>
        public double Angle { get; set; }
        public double PressureDrop { get; set; }

        /// <summary>
        /// Only connectors joined with ConnectTo are listed; Revit's AllRefs also holds the logical
        /// connectors of the owner's MEP system.
        /// </summary>
        public ConnectorSet AllRefs
        {
            get
            {
                var set = new ConnectorSet();
                _refs.ForEach(set.Insert);
                return set;
            }
        }

        public bool IsConnected => _refs.Count > 0;
        public bool IsConnectedTo(Connector other) => _refs.Contains(other);

        public void ConnectTo(Connector other)
        {
            if (other == this || IsConnectedTo(other))
                throw new Exceptions.InvalidOperationException("The connectors are already connected.");
            _refs.Add(other);
            other._refs.Add(this);
        }

        public void DisconnectFrom(Connector other)
        {
            if (!IsConnectedTo(other))
                throw new Exceptions.InvalidOperationException("The connectors are not connected.");
            _refs.Remove(other);
            other._refs.Remove(this);
        }
    }

    public class ConnectorManager
    {
        private readonly List<Connector> _connectors = new List<Connector>();

        internal ConnectorManager(Element owner) { Owner = owner; }

        public Element Owner { get; }

        internal Connector Add(ConnectorType type, Func<Transform> coordinateSystem)
        {
            var connector = new Connector(this, _connectors.Count, type, coordinateSystem);
            _connectors.Add(connector);
            return connector;
        }

        public ConnectorSet Connectors => ToSet(_connectors);
        public ConnectorSet UnusedConnectors => ToSet(_connectors.Where(c => !c.IsConnected));
        public Connector Lookup(int index) => _connectors.FirstOrDefault(c => c.Id == index);

        private static ConnectorSet ToSet(IEnumerable<Connector> connectors)
        {
            var set = new ConnectorSet();
            foreach (var c in connectors) set.Insert(c);
            return set;
        }
    }

    /// <summary>The MEP side of a family instance (fitting, accessory, equipment): its connectors.</summary>
    public class MEPModel
    {
        internal MEPModel(FamilyInstance owner) { ConnectorManager = new ConnectorManager(owner); }
        public ConnectorManager ConnectorManager { get; }
    }

    public class MechanicalFitting : MEPModel
    {
        internal MechanicalFitting(FamilyInstance owner, PartType partType) : base(owner) { PartType = partType; }
        public PartType PartType { get; }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>A connector as placed in a family document.</summary>
    public class ConnectorElement : Element
    {
        public ConnectorElement(Document document, ConnectorProfileType shape) : base(document)
        {
            Shape = shape;
            Category = Category.GetCategory(document, BuiltInCategory.OST_ConnectorElem);
        }

        public ConnectorProfileType Shape { get; }
    }
}
