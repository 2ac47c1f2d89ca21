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
        /// <summary>A roof panel's face (sleepers are laid on it).</summary>
        Panel,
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
