namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    /// <summary>
    /// Creates the studs of a frame; returns true when the user cancelled.
    /// </summary>
    public interface IStudsCreator
    {
        bool CreateStuds();
    }
}
