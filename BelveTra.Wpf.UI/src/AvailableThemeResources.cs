using System.Collections.Generic;
using BelveTra.Wpf.UI.Themes;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// Class containing available theme resources allowing to change the application's theme.
  /// </summary>
  internal class AvailableThemeResources
  {
    /// <summary>
    /// Contains the available theme resources.
    /// </summary>
    public Dictionary<ThemeType, IThemeResources> ThemesResources { get; set; }

    /// <summary>
    /// Contains common resources to every available theme.
    /// </summary>
    public IThemeResources CommonResources { get; set; }

    /// <summary>
    /// Creates a new instance of AvailableThemeResources and initializes the resources.
    /// </summary>
    public AvailableThemeResources()
    {
      // Common resources are created once here and written before the theme-specific set on every
      // theme load.
      this.CommonResources = new CommonTheme();
      this.ThemesResources = new Dictionary<ThemeType, IThemeResources>();
      // Dictionary.Add throws on a duplicate key, so each ThemeType may be registered only once; a
      // type with no entry fails later in Theme.LoadThemeType.
      this.ThemesResources.Add(ThemeType.Light, new LightTheme());
      this.ThemesResources.Add(ThemeType.Dark, new DarkTheme());
    }
  }
}
