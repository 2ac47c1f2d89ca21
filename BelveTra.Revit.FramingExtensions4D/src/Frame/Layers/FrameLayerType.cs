namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// Role of a compound-structure layer of a framed host.
    /// </summary>
    public enum FrameLayerType
    {
        INVALID,
        Frame,
        SecondaryFrame,
        Sheeting,
        Sheeting2,
        Nailer,
        Siding,
        VerticalSiding,
        Paneling,
        WoodLog,
        Batting,
        OtherMaterial,
        NotSet,
        Standart
    }
}
