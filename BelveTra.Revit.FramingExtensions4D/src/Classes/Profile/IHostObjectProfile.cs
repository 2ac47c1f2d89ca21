namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    /// <summary>
    /// The profile of a framing host in one of its layers.
    /// </summary>
    public interface IHostObjectProfile
    {
    }
}
