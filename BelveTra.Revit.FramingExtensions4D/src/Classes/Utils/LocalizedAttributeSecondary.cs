namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// A second localized description of an enum value, shown where the shorter or alternative
    /// caption is wanted (MultilangEnumerationExtensionSecondary).
    /// </summary>
    public class LocalizedAttributeSecondary : LocalizedAttribute
    {
        public LocalizedAttributeSecondary(string displayNameKey, string defaultValue)
            : base(displayNameKey, defaultValue)
        {
        }
    }
}
