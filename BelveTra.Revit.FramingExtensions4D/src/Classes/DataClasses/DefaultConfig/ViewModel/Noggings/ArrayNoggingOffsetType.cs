namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Kind of Array nogging offset (members as the framing code uses them).
    /// </summary>
    public enum ArrayNoggingOffsetType
    {
        OnLayerCenter,
        OnLayerTop,
        OnLayerBottom
    }
}
