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
        /// <summary>
        /// Other name of Undifiend.
        /// </summary>
        None = Undifiend,
    }
}
