// Stand-in for the Revit host (RevitAPI): GeometryObject, the base of curves, faces, edges, solids and geometry elements.
namespace Autodesk.Revit.DB
{
    public abstract class GeometryObject
    {
        public int Id { get; internal set; } = -1;
        public ElementId GraphicsStyleId { get; internal set; } = ElementId.InvalidElementId;
        public bool IsElementGeometry { get; internal set; }
        public bool IsValidObject => true;
        public void SetGraphicsStyleId(ElementId id) => GraphicsStyleId = id;
    }
}
