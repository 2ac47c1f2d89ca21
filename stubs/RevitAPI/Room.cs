// Stand-in for the Revit host (RevitAPI): rooms, spatial elements bounded by walls (Autodesk.Revit.DB.Architecture).
namespace Autodesk.Revit.DB
{
    public class SpatialElement : Element
    {
        public SpatialElement(Document document) : base(document) { }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        public Room(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Rooms); }
    }
}
