/*
 * Builds the light palette, which Theme starts with because ThemeType defaults to Light. It is a
 * map from ThemeResourceKey to brush that Theme.LoadThemeType copies into the shared resource
 * dictionary after the common values. SolidColorBrushFromHex parses the hex strings and gives a
 * transparent brush for malformed text; Color.FromRgb entries are fully opaque. Its key set
 * differs from the dark palette's: only this palette has ControlFocusBorder. Loading overwrites
 * keys without clearing old ones, so after a switch to dark that resource keeps the value set
 * here.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BelveTra.Wpf.UI.Utilities;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// Class containing Light theme colors.
  /// </summary>
  internal class LightTheme: IThemeResources
  {
    /// <summary>
    /// Gets or sets the theme color values.
    /// </summary>
    public Dictionary<ThemeResourceKey, object> ThemeResourceValues { get; set; }

    /// <summary>
    /// Creates a new instance of LightTheme and initializes the color values.
    /// </summary>
    public LightTheme()
    {
      // Each key may be added only once. A duplicate makes Dictionary.Add throw and breaks
      // construction of AvailableThemeResources, which builds every palette up front.
      this.ThemeResourceValues = new Dictionary<ThemeResourceKey, object>();
      // The common resources also set WindowBorder. LoadThemeType writes the common values first,
      // so this entry is the one that takes effect.
      this.ThemeResourceValues.Add(ThemeResourceKey.WindowBorder, "#DDDDDD".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ContentBackground, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ContentForeground, "#000000".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ButtonBackground, "#EAEAEA".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.TabSecondaryBackground, "#DDDDDD".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlForeground, "#3F3F3F".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlBackground, "#F0F0F0".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlContentBackground, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlHighlightBackground, new SolidColorBrush(Color.FromRgb(190, 230, 253)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlMouseOverBackground, "#EDEFF2".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlPressedBackground, "#BFC2C4".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlBorder, "#ACACAC".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlDefaultBorder, "#000000".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlMouseOverBorder, new SolidColorBrush(Color.FromRgb(69, 127, 177)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlPressedBorder, "#3CC0FF".SolidColorBrushFromHex());
      // Only this palette defines ControlFocusBorder. A change here also shows while the dark
      // theme is active, unless dark was loaded first.
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlFocusBorder, new SolidColorBrush(Color.FromRgb(131, 132, 131)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlDisabledBackground, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlDisabledBorder, new SolidColorBrush(Color.FromRgb(214, 223, 229)));
      this.ThemeResourceValues.Add(ThemeResourceKey.GroupBoxHeaderBorder, new SolidColorBrush(Color.FromRgb(214, 223, 229)));
      this.ThemeResourceValues.Add(ThemeResourceKey.GroupBoxHeaderForeground, new SolidColorBrush(Colors.Black));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListMouseOverBackground, new SolidColorBrush(Color.FromRgb(220, 236, 252)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListMouseOverBorder, new SolidColorBrush(Color.FromRgb(126, 180, 234)));
      // ListSelectedBackground and ListSelectedBorder share one RGB value, so a selected item
      // shows no separate border color.
      this.ThemeResourceValues.Add(ThemeResourceKey.ListSelectedBackground, new SolidColorBrush(Color.FromRgb(126, 180, 234)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListSelectedBorder, new SolidColorBrush(Color.FromRgb(126, 180, 234)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListSelectedForeground, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.GlyphForeground, "#646769".SolidColorBrushFromHex());
    }
  }
}
