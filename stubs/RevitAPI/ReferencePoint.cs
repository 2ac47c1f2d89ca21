// Stand-in for the Revit host (RevitAPI): a reference point (a placed point, possibly a node of an analytical hub).
namespace Autodesk.Revit.DB
{
    public class ReferencePoint : Element
    {
        private readonly ElementId _hubId;
        public ReferencePoint(Document document, XYZ position, ElementId hubId = null) : base(document) { Position = position; _hubId = hubId ?? ElementId.InvalidElementId; }
        public XYZ Position { get; set; }
        public ElementId GetHubId() => _hubId;
    }
}
