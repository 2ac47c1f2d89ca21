/*
 * Tells whether a beam end is free or connected.
 */
namespace BelveTra.GeometryAnalyzer.Enums
{
    public enum BeamEndType
    {
        FreeEnd,
        ConnectedEnd
    }
}
