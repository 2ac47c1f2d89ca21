namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Whether the sill and header of an opening were extended past its left or right side.
    /// </summary>
    public class OpeningExtensionInfo
    {
        public bool IsExtendedLeft { get; set; }

        public bool IsExtendedRight { get; set; }
    }
}
