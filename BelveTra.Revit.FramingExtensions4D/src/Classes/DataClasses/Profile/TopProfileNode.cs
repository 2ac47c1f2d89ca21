namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// A node between two segments of the top profile.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(TopLeftProfileNode))]
    [System.Xml.Serialization.XmlInclude(typeof(TopRightProfileNode))]
    public class TopProfileNode : ProfileNode
    {
    }
}
