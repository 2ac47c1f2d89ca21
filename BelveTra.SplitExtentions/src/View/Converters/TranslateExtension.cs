/*
 * Localizes text in XAML in two ways. As a markup extension it looks up a fixed key once and
 * appends a postfix. As a value converter it looks up the bound value as a key. Both ways go
 * through Ac.Mui.Localization.GetString, and neither supports converting back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;


namespace BelveTra.SplitExtentions.View.Converters
{
    [MarkupExtensionReturnType(typeof(string))]
    public class TranslateExtension : MarkupExtension, IValueConverter
    {
        private string _key;
        private string _defaultValue;
        /// <summary>
        /// The postfix starts as an empty string, so appending it leaves the looked-up text
        /// unchanged unless one is set.
        /// </summary>
        private string _postfix = "";

        public TranslateExtension() { }

        public TranslateExtension(string key, string defaultValue)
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

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // When a default is set it is passed along as the fallback; otherwise only the key is
            // used. Either way the postfix is appended, so key "save" with postfix ":" gives the
            // translated text followed by ":".
            return (_defaultValue != null) ? Ac.Mui.Localization.GetString(_key, _defaultValue) + _postfix : Ac.Mui.Localization.GetString(_key) + _postfix;
        }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
             // The bound value's text is the lookup key, and the converter parameter's text is the
             // fallback.
             return Ac.Mui.Localization.GetString(value.ToString(), parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
