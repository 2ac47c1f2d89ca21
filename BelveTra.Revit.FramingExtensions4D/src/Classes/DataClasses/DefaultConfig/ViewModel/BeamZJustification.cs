namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// Kind of Beam z justification (members as the framing code uses them).
    /// </summary>
    public enum BeamZJustification
    {
        Top,
        Bottom,
        Origin
    }
}
