namespace BelveTra.Wpf.UI.Themes
{
  /// <summary>
  /// Themes the application can load (see AvailableThemeResources).
  /// </summary>
  public enum ThemeType
  {
    Light,
    Dark
  }
}
