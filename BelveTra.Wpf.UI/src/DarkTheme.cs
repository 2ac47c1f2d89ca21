/*
 * Builds the dark palette, a map from ThemeResourceKey to brush that Theme.LoadThemeType copies
 * into the shared resource dictionary after the common values when ThemeType.Dark is selected. Hex
 * strings go through SolidColorBrushFromHex, which gives a transparent brush for any string it
 * cannot parse; entries built with Color.FromRgb are fully opaque. Loading only overwrites keys
 * and never removes them. So a key that the light palette defines but this one lacks, such as
 * ControlFocusBorder, keeps its light value after a switch to dark, and has no entry at all if
 * dark is loaded first.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using BelveTra.Wpf.UI.Utilities;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// Class containing Dark theme colors.
  /// </summary>
  internal class DarkTheme: IThemeResources
  {
    /// <summary>
    /// Gets or sets the theme color values.
    /// </summary>
    public Dictionary<ThemeResourceKey, object> ThemeResourceValues { get; set; }

    /// <summary>
    /// Creates a new instance of DarkTheme and initializes the color values.
    /// </summary>
    public DarkTheme()
    {
      // A key repeated in this constructor makes Dictionary.Add throw. WindowBorder here replaces
      // the common entry only because it is written later during loading.
      this.ThemeResourceValues = new Dictionary<ThemeResourceKey, object>();
      this.ThemeResourceValues.Add(ThemeResourceKey.WindowBorder, "#6C6C6C".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ContentBackground, "#484848".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ContentForeground, "#F4F6F9".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ButtonBackground, "#6C6C6C".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.TabSecondaryBackground, "#6C6C6C".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlForeground, "#F4F6F9".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlBackground, "#2D3136".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlContentBackground, "#1C1E22".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlHighlightBackground, new SolidColorBrush(Color.FromRgb(190, 230, 253)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlMouseOverBackground, "#4C525E".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlPressedBackground, "#222529".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlBorder, "#616D7B".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlDefaultBorder, new SolidColorBrush(Color.FromRgb(173, 178, 181)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlMouseOverBorder, new SolidColorBrush(Color.FromRgb(69, 127, 177)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlPressedBorder, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.GroupBoxHeaderBorder, new SolidColorBrush(Color.FromRgb(214, 223, 229)));
      this.ThemeResourceValues.Add(ThemeResourceKey.GroupBoxHeaderForeground, new SolidColorBrush(Colors.WhiteSmoke));
      // These list entries, like ControlHighlightBackground above, use the same RGB values as the
      // light palette, so hover and selection look alike in both themes.
      this.ThemeResourceValues.Add(ThemeResourceKey.ListMouseOverBackground, new SolidColorBrush(Color.FromRgb(220, 236, 252)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListMouseOverBorder, new SolidColorBrush(Color.FromRgb(126, 180, 234)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListSelectedBackground, new SolidColorBrush(Color.FromRgb(126, 180, 234)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListSelectedBorder, new SolidColorBrush(Color.FromRgb(126, 180, 234)));
      this.ThemeResourceValues.Add(ThemeResourceKey.ListSelectedForeground, "#FFFFFF".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.GlyphForeground, "#EBECED".SolidColorBrushFromHex());
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlDisabledBackground, "#222529".SolidColorBrushFromHex());
      // Here ControlDisabledBorder has the same RGB as ControlDefaultBorder, while the light
      // palette gives the two different values.
      this.ThemeResourceValues.Add(ThemeResourceKey.ControlDisabledBorder, new SolidColorBrush(Color.FromRgb(173, 178, 181)));
    }
  }
}
