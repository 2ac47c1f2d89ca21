namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// Which plate is cut where a top plate and a bottom plate meet.
    /// </summary>
    public enum PlatePlateCutType
    {
        None,
        TopPlateCutsBottomPlate,
        BottomPlateCutsTopPlate
    }
}
