/*
 * Names a rebar's orientation: horizontal, vertical or none.
 */
namespace BelveTra.ElementUtils
{
    public enum RebarOrientation
    {
        Horizontal, 
        Vertical,
        None
    }
}
