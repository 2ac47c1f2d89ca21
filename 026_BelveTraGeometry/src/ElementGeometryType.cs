namespace BelveTra.Geometry
{
    /// <summary>
    /// Shape of an element's geometry.
    /// </summary>
    public enum ElementGeometryType
    {
        Undefined = 0,
        Solid = 1,
        Instance =2,
        solid = Solid,
        geometryReference = 3,
        HorizontalFace = 4,
        VerticalFace = 5
    }
}
