using System;
using System.Windows;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// Resource used for pointing to theme-dependent colors. It is a dynamic resource pointing to color resource depending on currently used theme.
  /// </summary>
  public class ThemeResourceExtension : DynamicResourceExtension
  {
    /// <summary>
    /// Hides the base key so XAML can pass an enum value while the base stores its name as a
    /// string.
    /// </summary>
    public new ThemeResourceKey ResourceKey
    {
      get
      {
        // A failed parse leaves result at the enum default, so a non-matching key reads back as
        // that default.
        Enum.TryParse<ThemeResourceKey>(base.ResourceKey.ToString(), out var result);
        return result;
      }
      set { base.ResourceKey = value.ToString(); }
    }
  }
}
