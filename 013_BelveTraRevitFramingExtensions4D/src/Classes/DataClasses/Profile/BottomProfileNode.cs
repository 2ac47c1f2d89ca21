namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// A node between two segments of the bottom profile.
    /// </summary>
    public class BottomProfileNode : ProfileNode
    {
    }
}
