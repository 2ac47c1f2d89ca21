/*
 * Turns hex color text into a Color or a SolidColorBrush, and falls back to Colors.Transparent
 * when ColorConverter returns null or throws.
 */
using System;
using System.Windows.Media;

namespace BelveTra.Wpf.UI.Utilities
{
  internal static class ColorUtils
  {
    internal static Color ColorFromHex(this string colorHex)
    {
      try
      {
        return (Color?)ColorConverter.ConvertFromString(colorHex) ?? Colors.Transparent;
      }
      catch (Exception)
      {
        // ignored
      }

      return Colors.Transparent;
    }

    public static SolidColorBrush SolidColorBrushFromHex(this string colorHex)
    {
      return new SolidColorBrush(ColorFromHex(colorHex));
    }
  }
}
