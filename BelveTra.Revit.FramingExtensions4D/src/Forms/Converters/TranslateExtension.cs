/*
 * Markup extensions that put localized text into XAML when the markup is loaded. One looks the key
 * up through FramingLocalizationUtils and wraps the result in an optional prefix and postfix; the
 * other reads it from the ResourceSmartDetails resources. ProvideValue returns a plain string
 * once, so a later language change does not update it.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Resources;
using System;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    using Classes.Utils;

    public class TranslateExtension : MarkupExtension
    {
        private string _key;
        private string _defaultValue;
        [ConstructorArgument("defaultValue")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }
        /// <summary>
        /// Both default to empty, so the concatenation in ProvideValue adds nothing unless they are
        /// set.
        /// </summary>
        private string _perfix = string.Empty;
        private string _postfix = string.Empty;

        public TranslateExtension() { }

        public TranslateExtension(string key, string defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// ConstructorArgument links these properties to the key and defaultValue parameters of the
        /// two-argument constructor for XAML serialization.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [ConstructorArgument("prefix")]
        public string Prefix
        {
            get { return _perfix; }
            set { _perfix = value; }
        }

        [ConstructorArgument("postfix")]
        public string Postfix
        {
            get { return _postfix; }
            set { _postfix = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null or empty default is passed on as "", so the lookup receives "" as its
            // fallback in both cases.
            if (!string.IsNullOrEmpty(_defaultValue))
            {
                return _perfix +
                       FramingLocalizationUtils.GetString(_key,
                           _defaultValue)
                       + _postfix;
            }

            return _perfix +
                   FramingLocalizationUtils.GetString(_key, "") + _postfix;
        }
    }

    public class TranslateSmartDetailsExtension : MarkupExtension
    {
        private string _key;
        private string _defaultValue;
        [ConstructorArgument("defaultValue")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        private string _postfix = "";

        public TranslateSmartDetailsExtension() { }

        public TranslateSmartDetailsExtension(string key, string defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        [ConstructorArgument("key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        [ConstructorArgument("postfix")]
        public string Postfix
        {
            get { return _postfix; }
            set { _postfix = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A key missing from the resources gives null, as ResourceManager.GetString does, and
            // a null key throws.
            return ResourceSmartDetails.ResourceManager.GetString(_key);
        }
    }
}
