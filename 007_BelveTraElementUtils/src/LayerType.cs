namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Undifiend is the first member and so the default value.
    /// </summary>
    public enum LayerType
    { 
        Undifiend,
        Top,
        Bottom, 
        Interior,
        Exterior,
        Side,
        Model,
        Structure,
        Finish1,
        Roof,
        ValleySlope,
        WallCoreCenterline,
        Simple,
        /// <summary>
        /// Other name of Undifiend.
        /// </summary>
        None = Undifiend,
        Undefined = Undifiend,
        Kein = Undifiend,
        /// <summary>
        /// Other name of Roof.
        /// </summary>
        ROOF = Roof,
    }
}
