namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly
{
    /// <summary>
    /// What an assembly is built on: a framed host or a framed part.
    /// </summary>
    public enum FrameAssemblyType
    {
        Frame,
        FramedPart
    }
}
