/*
 * Labels a kind of element geometry; the lowercase members alias Solid and Instance.
 */
namespace BelveTra.Geometry
{
    public enum ElementGeometryType
    {
        Undefined = 0,
        Solid = 1,
        Instance =2,
        solid = Solid,
        geometryReference = Instance,
        HorizontalFace = 4,
        VerticalFace = 5
    }
}
