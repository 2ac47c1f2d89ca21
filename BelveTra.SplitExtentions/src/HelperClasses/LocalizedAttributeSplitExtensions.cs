/*
 * A description attribute that builds its text on each read from a localization lookup of the key
 * passed to the base attribute, wrapped in an optional prefix and postfix.
 */
using Ac.Mui;
using System.ComponentModel;

namespace BelveTra.SplitExtentions.HelperClasses
{
    public class LocalizedAttributeSplitExtensions : DescriptionAttribute
    {
        private string _defaultValue;
        private string _postfix;
        private string _prefix;

        public LocalizedAttributeSplitExtensions(string displayNameKey, string defaultValue, string prefix, string postfix) : base(displayNameKey)
        {
            _defaultValue = defaultValue;
            _prefix = prefix;
            _postfix = postfix;
        }

        public LocalizedAttributeSplitExtensions(string displayNameKey, string defaultValue) : this(displayNameKey, defaultValue, "", "")
        {

        }

        /// <summary>
        /// The key is DescriptionValue, set by the base constructor, and the lookup runs on every
        /// read instead of once at construction.
        /// </summary>
        public override string Description => _prefix + Localization.GetString(this.DescriptionValue, _defaultValue) + _postfix;
    }
}
