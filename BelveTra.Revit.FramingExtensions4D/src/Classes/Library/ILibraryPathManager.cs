namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    /// <summary>
    /// Manages the library path offered first when families are loaded.
    /// </summary>
    public interface ILibraryPathManager
    {
    }
}
