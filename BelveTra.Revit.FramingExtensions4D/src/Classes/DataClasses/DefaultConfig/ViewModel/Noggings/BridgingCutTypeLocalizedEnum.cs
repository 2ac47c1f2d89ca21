/*
 * A WPF markup extension and multi-value converter that relabels cut-type enumeration members
 * before a binding shows them. values[0] holds the EnumerationMember array and values[1] holds the
 * join type identity. When the new steel cutting system is on and the identity is an opening
 * element, each member's Description is replaced by its OpeningElements caption. In every other
 * case the array comes back unchanged.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using static BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions.MultilangEnumerationExtension;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public class BridgingCutTypeLocalizedEnum
    : MarkupExtension, IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        // The cast and the loop sit inside try, so a missing or mistyped binding value leaves the
        // descriptions as they were. Members are changed in place, so the returned values[0] is
        // the same array that came in.
        CustomJoinTypeIdentity t = (CustomJoinTypeIdentity)values[1];
        if (OpeningCutter.NewCuttingSystemForSteel && t?.IsOpeningElement() == true)
        {
          foreach (EnumerationMember enu in values[0] as EnumerationMember[])
          {
            enu.Description =
              BridgingCutTypeUtils
                .GetCutTypeCaption((BridgingCutType)enu.Value, BridgingCutTypeSubTypes.OpeningElements);
          }
        }
      }
      catch
      {
        // ignored
      }

      return values[0];
    }
    
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    public BridgingCutTypeLocalizedEnum()
    {
    }

    /// <summary>
    /// Returning the instance itself lets XAML use this converter inline as a markup extension.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
