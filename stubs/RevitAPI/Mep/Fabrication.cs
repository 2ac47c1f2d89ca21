// Stand-in for the Revit host (RevitAPI): fabrication parts, services and hangers. A document's fabrication
// configuration holds the loaded services (added by a model or test); a service holds groups of buttons,
// and a hanger button places a hanger part on a fabrication part, at a distance along it from a connector.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB.Fabrication;

namespace Autodesk.Revit.DB.Fabrication
{
    public enum FabricationAncillaryType { AdjustableHanger, NonAdjustableHanger, Other }
    public enum FabricationAncillaryUsageType { Length, Quantity }

    public class FabricationAncillaryUsage
    {
        public FabricationAncillaryType Type { get; set; }
        public FabricationAncillaryUsageType UsageType { get; set; }
        public double Length { get; set; }
    }
}

namespace Autodesk.Revit.DB
{
    public class FabricationConfiguration
    {
        private static readonly ConditionalWeakTable<Document, FabricationConfiguration> Configurations = new ConditionalWeakTable<Document, FabricationConfiguration>();
        public List<FabricationService> Services { get; } = new List<FabricationService>();
        public static FabricationConfiguration GetFabricationConfiguration(Document doc) => Configurations.GetOrCreateValue(doc);
        public IList<FabricationService> GetAllLoadedServices() => Services.ToList();
    }

    public class FabricationService
    {
        public List<List<FabricationServiceButton>> Groups { get; } = new List<List<FabricationServiceButton>>();
        public int GroupCount => Groups.Count;
        public int GetButtonCount(int group) => Groups[group].Count;
        public FabricationServiceButton GetButton(int group, int button) => Groups[group][button];
    }

    public class FabricationServiceButton
    {
        public FabricationServiceButton(bool isAHanger, params FabricationPartType[] partTypes) { IsAHanger = isAHanger; PartTypes = partTypes.ToList(); }
        public bool IsAHanger { get; }
        public List<FabricationPartType> PartTypes { get; }
        public bool ContainsFabricationPartType(FabricationPartType partType) => PartTypes.Contains(partType);
    }

    public class FabricationPartType : ElementType
    {
        public FabricationPartType(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_FabricationHangers); }
    }

    /// <summary>A hanger's rods run from the hanger's point up to their ends.</summary>
    public class FabricationRodInfo
    {
        private readonly FabricationPart _part;
        internal FabricationRodInfo(FabricationPart part) { _part = part; }
        public int RodCount => _part.RodEnds.Count;
        public XYZ GetRodEndPosition(int rodIndex) => _part.RodEnds[rodIndex];
        public double GetRodLength(int rodIndex) => ((_part.Location as LocationPoint)?.Point ?? _part.RodEnds[rodIndex]).DistanceTo(_part.RodEnds[rodIndex]);
    }

    public class MEPConnectorInfo
    {
        internal MEPConnectorInfo(bool isPrimary) { IsPrimary = isPrimary; IsSecondary = !isPrimary; }
        public bool IsPrimary { get; }
        public bool IsSecondary { get; }
    }

    public partial class Connector
    {
        /// <summary>The first connector of an element is its primary one, the others secondary.</summary>
        public MEPConnectorInfo GetMEPConnectorInfo() => new MEPConnectorInfo(Id == 0);
    }

    public partial class FabricationPart
    {
        /// <summary>A straight fabrication part (duct, pipe) of the given category between two points.</summary>
        public FabricationPart(Document document, BuiltInCategory category, XYZ start, XYZ end) : base(document)
        {
            Category = Category.GetCategory(document, category);
            Location = new LocationCurve(Line.CreateBound(start, end));
            ConnectorManager = new ConnectorManager(this);
            ConnectorManager.Add(ConnectorType.End, () => new Transform(Transform.Identity) { Origin = start });
            ConnectorManager.Add(ConnectorType.End, () => new Transform(Transform.Identity) { Origin = end });
        }

        public ConnectorManager ConnectorManager { get; }
        /// <summary>Rod ends and ancillaries of a hanger, as set by a model or test.</summary>
        public List<XYZ> RodEnds { get; } = new List<XYZ>();
        public List<FabricationAncillaryUsage> AncillaryUsage { get; } = new List<FabricationAncillaryUsage>();
        public FabricationRodInfo GetRodInfo() => new FabricationRodInfo(this);
        public IList<FabricationAncillaryUsage> GetPartAncillaryUsage() => AncillaryUsage.ToList();

        /// <summary>A hanger of the button's first type, on the host at the distance from the connector
        /// towards the host's other end.</summary>
        public static FabricationPart CreateHanger(Document document, FabricationServiceButton button, ElementId hostId, Connector connector, double distance, bool attachToHost)
        {
            var host = document.GetElement(hostId);
            var curve = (host.Location as LocationCurve).Curve;
            var start = connector.Origin;
            var other = curve.GetEndPoint(0).IsAlmostEqualTo(start) ? curve.GetEndPoint(1) : curve.GetEndPoint(0);
            var hanger = new FabricationPart(document, attachToHost ? host : null)
            {
                Category = Category.GetCategory(document, BuiltInCategory.OST_FabricationHangers),
                Location = new LocationPoint(start + (other - start).Normalize() * distance),
                TypeId = button.PartTypes.First().Id
            };
            return hanger;
        }
    }
}
