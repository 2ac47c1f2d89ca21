/*
 * Names two marking info kinds: Beam is zero and Dummy is one.
 */
namespace BelveTra.GeometryAnalyzer.Models
{
    public enum MarkingInfoType
    {
        Beam,
        Dummy
    }
}
