/*
 * Holds the resource values that both themes share: opacity, margins, paddings, sizes, radii and a
 * few window and validation brushes, keyed by ThemeResourceKey. Theme.LoadThemeType writes these
 * into the shared resource dictionary before the selected theme's own values. So when a theme also
 * defines a key, such as WindowBorder, the theme's value wins over the one set here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BelveTra.Wpf.UI.Utilities;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// Class containing common colors for all available themes.
  /// </summary>
  internal class CommonTheme: IThemeResources
  {
    /// <summary>
    /// Gets or sets the theme color values.
    /// </summary>
    public Dictionary<ThemeResourceKey, object> ThemeResourceValues { get; set; }

    /// <summary>
    /// Creates a new instance of CommonTheme and initializes the color values.
    /// </summary>
    public CommonTheme()
    {
      // Each key may be added only once, since Dictionary.Add throws ArgumentException on a
      // repeated key and construction of AvailableThemeResources would then fail.
      this.ThemeResourceValues = new Dictionary<ThemeResourceKey, object>();
      // Values are stored as object and passed to the resource dictionary unchanged, so numeric
      // entries are written as double literals to match the double-typed properties they feed.
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlDisabledOpacity, 0.3);
      this.ThemeResourceValues.Add(ThemeResourceKey.WindowBorder, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.WindowActiveBorder, "#DDDDDD".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.WindowControlMouseOverBackground, new SolidColorBrush(Color.FromRgb(240, 240, 240)));
      this.ThemeResourceValues.Add(ThemeResourceKey.WindowHeaderBackground, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.WindowHeaderForeground, "#000000".SolidColorBrushFromHex());
      // Thickness arguments run left, top, right, bottom. ButtonContentPadding below, for example,
      // pads 5 on the sides and 0 above and below.
      this.ThemeResourceValues.Add(ThemeResourceKey.ContentControlMargin, new Thickness(10.0D, 10.0D, 10.0D, 10.0D));
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlBorderRadius, new CornerRadius(3));
      this.ThemeResourceValues.Add(ThemeResourceKey.ButtonContentPadding, new Thickness(5.0D, 0.0D, 5.0d, 0.0D));
      this.ThemeResourceValues.Add(ThemeResourceKey.ButtonMargin, new Thickness(5.0D, 5.0D, 5.0D, 5.0D));
      this.ThemeResourceValues.Add(ThemeResourceKey.ComboBoxMargin, new Thickness(5.0D, 5.0D, 5.0D, 5.0D));
      this.ThemeResourceValues.Add(ThemeResourceKey.CommonItemHeight, 20.0D);
      this.ThemeResourceValues.Add(ThemeResourceKey.ButtonMinHeight, 20.0D);
      this.ThemeResourceValues.Add(ThemeResourceKey.ButtonMinWidth, 85.0D);
      this.ThemeResourceValues.Add(ThemeResourceKey.Button_BigIcon, 27.0D);
      this.ThemeResourceValues.Add(ThemeResourceKey.IconButtonContentPadding, new Thickness(4.0D, 0.0D, 4.0D, 0.0D));
      this.ThemeResourceValues.Add(ThemeResourceKey.SingleValueTextBoxHeight, 20.0D);
      this.ThemeResourceValues.Add(ThemeResourceKey.ValueChangedBackgroundBrush, new SolidColorBrush(Colors.LightSteelBlue));
      this.ThemeResourceValues.Add(ThemeResourceKey.HasErrorBorderBrush, new SolidColorBrush(Colors.Red));
      this.ThemeResourceValues.Add(ThemeResourceKey.HasErrorBackgroundBrush, new SolidColorBrush(Colors.LightCoral));
      this.ThemeResourceValues.Add(ThemeResourceKey.OkButtonBorderBrush, new SolidColorBrush(Colors.Black));
    }
  }
}
