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

        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius,
            MultiplanarOption multiplanarOption, int barPositionIndex) => _centerline.Select(c => c.Clone()).ToList();
    }
}
