using System.Linq;
using System.Windows;
using BelveTra.Wpf.UI.Themes;

namespace BelveTra.Wpf.UI
{
  /// <summary>
  /// Class used as the accessor to set and read application theme.
  /// </summary>
  public class Theme
  {
    /// <summary>
    /// Light is only the initial value; LoadThemeType overwrites it before any resources are
    /// written.
    /// </summary>
    public static ThemeType ThemeType { get; set; } = ThemeType.Light;

    /// <summary>
    /// Class containing available theme resources.
    /// </summary>
    internal static AvailableThemeResources AvailableResources { get; set; } = new AvailableThemeResources();

    /// <summary>
    /// Gets application's resource dictionary.
    /// </summary>
    [System.ThreadStatic]
    private static ResourceDictionary _resourceDictionary;
    /// <summary>
    /// ThreadStatic means each UI thread builds its own dictionary, so LoadThemeType on one thread
    /// does not restyle windows owned by another.
    /// </summary>
    internal static ResourceDictionary ResourceDictionary
    {
      get
      {
        if(_resourceDictionary != null)
        {
          return _resourceDictionary;
        }

        // Assign before loading: LoadThemeType reads this property again, and the null check would
        // otherwise recurse.
        _resourceDictionary = new ResourceDictionary();
        LoadThemeType(ThemeType);
        // Re-reads the property, which now returns the stored field.
        return ResourceDictionary;
      }
    }

    /// <summary>
    /// Method responsible for changing application theme to the theme type passed as an argument.
    /// </summary>
    /// <param name="type">ThemeType to be loaded and set as an application resources.</param>
    public static void LoadThemeType(ThemeType type)
    {
      // Set first so a click that reads ThemeType sees the new value even if loading throws.
      ThemeType = type;

      foreach (var resourceValue in AvailableResources.CommonResources.ThemeResourceValues)
      {
        SetResource(resourceValue.Key.ToString(), resourceValue.Value);
      }

      // The indexer throws KeyNotFoundException for a ThemeType with no registered resources.
      foreach (var resourceValue in AvailableResources.ThemesResources[type].ThemeResourceValues)
      {
        SetResource(resourceValue.Key.ToString(), resourceValue.Value);
      }
    }

    /// <summary>
    /// Retrieves a specific resource from current ResourceDictionary.
    /// </summary>
    /// <param name="resourceKey">ResourceKey you with to retrieve.</param>
    /// <returns>Object containing resource value or NULL. Requires casting in most of the cases.</returns>
    public static object GetResource(ThemeResourceKey resourceKey)
    {
      // Keys are enum names as strings, matching what LoadThemeType writes.
      return ResourceDictionary.Contains(resourceKey.ToString()) ? ResourceDictionary[resourceKey.ToString()] : null;
    }

    /// <summary>
    /// Method used for setting theme resource depending on the color value.
    /// </summary>
    /// <param name="key">Color key to set the value for.</param>
    /// <param name="resource">Object containing the value to be set. Depends on the control requirements.</param>
    public static void SetResource(object key, object resource)
    {
      // The indexer adds or replaces, so repeated loads never throw on existing keys.
      ResourceDictionary[key] = resource;
    }
  }
}
