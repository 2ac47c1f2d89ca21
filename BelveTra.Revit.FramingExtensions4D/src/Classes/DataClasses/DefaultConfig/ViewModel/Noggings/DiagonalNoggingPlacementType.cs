namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Kind of Diagonal nogging placement (members as the framing code uses them).
    /// </summary>
    public enum DiagonalNoggingPlacementType
    {
        None,
        OnlyHorizontal,
        OnlySloped,
        All
    }
}
