namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// A node between two segments of the top profile.
    /// </summary>
    public class TopProfileNode : ProfileNode
    {
    }
}
