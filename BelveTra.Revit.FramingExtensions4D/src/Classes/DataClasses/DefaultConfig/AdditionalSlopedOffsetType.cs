namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Extra offset of an array nogging on a sloped frame host: none, half or the full depth of the
    /// block times the tangent of the host slope (see ArrayNoggings.GetAdditionalOffsetBySlope).
    /// Stored by name in the configuration files.
    /// </summary>
    public enum AdditionalSlopedOffsetType
    {
        None = 0,
        HalfDepth = 1,
        FullDepth = 2
    }
}
