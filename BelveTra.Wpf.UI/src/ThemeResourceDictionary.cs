using System.Windows;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// ResourceDictionary used to bind controls to the theme-dependent colors. It points to main Theme ResourceDictionary and once the reference is set, all controls will be updated.
  /// </summary>
  public class ThemeResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// Creates a new instance of ThemeResourceDictionary and adds reference to main application's resources.
    /// </summary>
    public ThemeResourceDictionary()
    {
      // Merges the shared per-thread dictionary by reference, so later LoadThemeType calls update
      // every control using it.
      MergedDictionaries.Add(Theme.ResourceDictionary);
    }
  }
}
