namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// How a corner brace is placed; with both ends by offsets its depth follows from them.
    /// </summary>
    public enum CornerBracePlacementType
    {
        BySlope,
        BothEndsByOffsets
    }
}
