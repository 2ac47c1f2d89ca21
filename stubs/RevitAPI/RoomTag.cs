// Stand-in for the Revit host (RevitAPI): room tags and the leader end condition of tags (the members
// that the smart tags call).
namespace Autodesk.Revit.DB
{
    public enum LeaderEndCondition { Attached = 0, Free = 1 }
}

namespace Autodesk.Revit.DB.Architecture
{
    public enum SpatialElementTagOrientation { Horizontal = 0, Vertical = 1, Model = 2 }

    public class RoomTag : Element
    {
        public RoomTag(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_RoomTags); }

        public bool HasLeader { get; set; }
        public XYZ TagHeadPosition { get; set; }
        public SpatialElementTagOrientation TagOrientation { get; set; }
    }
}
