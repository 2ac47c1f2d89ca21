namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area
{
    /// <summary>
    /// Kind of Frame area calculation (members as the framing code uses them).
    /// </summary>
    public enum FrameAreaCalculationType
    {
        AreaIncludingOpenings,
        AreaExcludingOpenings,
        AreaByLengthAndHeight
    }
}
