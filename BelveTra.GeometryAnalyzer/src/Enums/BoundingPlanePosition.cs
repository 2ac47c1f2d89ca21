/*
 * Names the six bounding planes of a beam, with None meaning no plane.
 */
namespace BelveTra.GeometryAnalyzer.Enums
{
    public enum BoundingPlanePosition
    {
        None,
        Left,
        Right,
        /// <summary>
        /// Bottom is set to 4, so 3 is unused and Top, Back and Front follow as 5, 6 and 7.
        /// </summary>
        Bottom = 4,
        Top,
        Back,
        Front
    }
}
