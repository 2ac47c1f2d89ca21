/*
 * Names which kind of geometry a reference sits on, with zero meaning Unknown.
 */
namespace BelveTra.Geometry
{
    public enum ReferenceLocation
    {
        Unknown = 0,
        Point = 1,
        Edge = 2,
        Face = 3,
        ReferencePlane = 4,
        Top = 5,
        Left = 6,
        FaceEdge = 7,
    }
}
