using System.Collections.Generic;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// A set of theme resource values, written into the theme dictionary by Theme.LoadThemeType.
  /// </summary>
  internal interface IThemeResources
  {
    Dictionary<ThemeResourceKey, object> ThemeResourceValues { get; set; }
  }
}
