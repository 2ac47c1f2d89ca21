/*
 * A XAML markup extension with the same key, default value and postfix settings as
 * TranslateExtension. Its ProvideValue does no localization lookup. It returns the stored key
 * string as it is, so the default value and postfix do not affect what XAML receives.
 */
using System;
using System.Windows.Markup;


namespace BelveTra.SplitExtentions.View.Converters
{
    [MarkupExtensionReturnType(typeof(string))]
    public class TranslateSmartDetailsExtension : MarkupExtension
    {
        #region HELPERS

        private string _key;
        private string _defaultValue;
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

        [ConstructorArgument("defaultValue")]
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        #endregion



        public override object ProvideValue(IServiceProvider serviceProvider)
        {

            // The result is the raw key, so a key of "Width" appears in the UI as "Width", with no
            // lookup and no postfix.
            return _key;

        }


    }
}
