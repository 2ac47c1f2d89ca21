namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// Kind of Measure to (members as the framing code uses them).
    /// </summary>
    public enum MeasureTo
    {
        Bottom,
        Center,
        Top,
        OutsideBottom
    }
}
