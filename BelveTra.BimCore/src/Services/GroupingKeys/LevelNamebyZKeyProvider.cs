/*
 * Provides a grouping key that groups BIM elements by level name, reading the value through a
 * LevelNamebyZProvider. The key carries a fixed identifier and a localized display name; the
 * remaining properties are plain settable values that no code here reads.
 */
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Services.ElementPropertiesProviders;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Interfaces;
using System.Xml.Serialization;

namespace BelveTra.BimCore.Services.GroupingKeys
{
  public class LevelNamebyZKeyProvider<T> : IKeyProvider<T> where T : IBimElement
  {
    /// <summary>
    /// Marked XmlIgnore so serialization skips the static identifier; the instance Guid property
    /// below holds the value.
    /// </summary>
    [XmlIgnore]
    public static string GUID = "909CB72E-4FE6-4DE4-B282-786B4433C020";

    public string Guid { get; set; } = GUID;

    /// <summary>
    /// The localized lookup falls back to "By Level." when the resource key gives no text.
    /// </summary>
    public string Name { get; set; } = Ac.Mui.Localization.GetString("labelByLevel", "By Level.");

    /// <summary>
    /// The 'as' cast yields null when LevelNamebyZProvider does not implement IValueProvider&lt;T,
    /// object&gt; for this T, and Provide then returns null for every item.
    /// </summary>
    public IValueProvider<T, object> KeyValueProvider { get; set; } = new LevelNamebyZProvider() as IValueProvider<T, object>;

    public IValueProvider<object, object> KeyValueFormatter { get; set; }

    public object Provide(T item)
    {
      return KeyValueProvider?.Provide(item);
    }

    public string SplitValueCharacter { get; set; }

    public int TakeSplitMember { get; set; }

    public int NumberOfLetters { get; set; }
  }
}
