/*
 * Attributes whose text is looked up through Localization on every read, not when the attribute is
 * constructed. LocalizedAttribute keeps the resource key as its base description value and returns
 * the localized Description, with a default as fallback; EnumHellper reads it to label enum
 * fields. LocalizedDisplayNameAttribute does the same for DisplayName.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    using Ac.Mui;
    using System.ComponentModel;


    public class LocalizedAttribute : DescriptionAttribute
    {
        private string _defaultValue;
       
        /// <summary>
        /// The key goes to the base constructor, so DescriptionValue holds the key while
        /// Description returns the translated text.
        /// </summary>
        public LocalizedAttribute(string displayNameKey,
            string defaultValue)
            : base(displayNameKey)
        {
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// The resource key of the text.
        /// </summary>
        public string Key => DescriptionValue;

        public override string Description
        {
            get
            {
                return Localization.GetString(DescriptionValue, _defaultValue);
            }
        }
    }

    class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string _resourceName;
        private readonly string _defaultValue;
        /// <summary>
        /// The base display name is never set; the overridden getter supplies all of the text.
        /// </summary>
        public LocalizedDisplayNameAttribute(string resourceName,
            string defaultValue)
        {
            _resourceName = resourceName;
            _defaultValue = defaultValue;
        }

        public override string DisplayName
        {
            get
            {
                return Localization.GetString(_resourceName, _defaultValue);
            }
        }
    }
}
