namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// Marks a cutter that leaves alone the plate ends inverted with the separate CNC command
    /// (BeamsUnCuterWithCNCInverse).
    /// </summary>
    public interface ICutBeamsWithBeamEndCutterCncInverse
    {
    }
}
