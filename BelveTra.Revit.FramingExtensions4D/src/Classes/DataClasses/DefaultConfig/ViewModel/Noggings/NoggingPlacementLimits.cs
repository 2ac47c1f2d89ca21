namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Where a blocking row is placed relative to the openings of the frame.
    /// </summary>
    public enum NoggingPlacementLimits
    {
        All,
        SkipOpenings,
        OnlyOpenings,
        OnlyWindowsCat,
        OnlyDoorsCat,
        OnlyOpeningsCat,
        RemoveAtOpenings
    }
}
