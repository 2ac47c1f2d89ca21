using Prism.Events;

namespace BelveTra.Wpf.UI.Events
{
  /// <summary>
  /// Published when the help button of the window chrome is pressed.
  /// </summary>
  public class PressWindowsChromeHelpButtonEvent : PubSubEvent<PressWindowsChromeHelpButtonPayload>
  {
  }

  public class PressWindowsChromeHelpButtonPayload
  {
    public string ViewId { get; set; }
  }

  /// <summary>
  /// Published when the sync button of the window chrome is pressed.
  /// </summary>
  public class PressWindowsChromeSyncButtonEvent : PubSubEvent
  {
  }
}
