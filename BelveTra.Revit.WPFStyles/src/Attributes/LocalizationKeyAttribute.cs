using System;

namespace BelveTra.Revit.WPFStyles.Attributes
{
    /// <summary>
    /// Names the resource key of an enum member's display text and the text used when the key has
    /// no translation. The third argument is empty at every use and is not kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizationKeyAttribute : Attribute
    {
        public LocalizationKeyAttribute(string key, string defaultValue, string description)
        {
            Key = key;
            DefaultValue = defaultValue;
        }

        public string Key { get; }

        public string DefaultValue { get; }

        /// <summary>
        /// Looks the key up through the caller's localisation (key, default value).
        /// </summary>
        public string GetLocalizedString(Func<string, string, string> getString)
        {
            return getString(Key, DefaultValue);
        }
    }
}
