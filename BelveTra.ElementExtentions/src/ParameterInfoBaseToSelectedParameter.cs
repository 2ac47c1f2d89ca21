/*
 * Turns a bound value into display text for WPF bindings: a ParameterInfoBase yields its GetName
 * result, and anything else, null included, yields the caption from Localization.GetString.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using Ac.Mui;


namespace BelveTra.ElementExtentions {


  public class ParameterInfoBaseToSelectedParameter : MarkupExtension, IValueConverter {


    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture) {
      ParameterInfoBase item = value as ParameterInfoBase;
      if (item != null) {
        return item.GetName();
      }
      else {
        return Localization.GetString("globalCaptionNoteSet", "<not set>");
      }
    }


    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture) {
      throw new NotImplementedException();
    }


    /// <summary>
    /// Returning this instance lets XAML use the converter inline as a markup extension, without
    /// declaring it as a resource first.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) {
      return this;
    }
  }
}
