namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// A node between two segments of the bottom profile.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(BottomLeftProfileNode))]
    [System.Xml.Serialization.XmlInclude(typeof(BottomRightProfileNode))]
    public class BottomProfileNode : ProfileNode
    {
    }
}
