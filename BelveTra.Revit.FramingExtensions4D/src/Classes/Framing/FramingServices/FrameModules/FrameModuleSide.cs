namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FrameModules
{
    /// <summary>
    /// Side of a frame module, seen from the frame's start.
    /// </summary>
    public enum FrameModuleSide
    {
        Undefined,
        Left,
        Right
    }
}
