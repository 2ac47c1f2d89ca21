namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    /// <summary>
    /// Updates the studs of a framed frame.
    /// </summary>
    public interface IStudsUpdater
    {
        void UpdateStuds();
    }
}
