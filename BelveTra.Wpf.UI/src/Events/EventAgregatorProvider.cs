using Prism.Events;

namespace BelveTra.Wpf.UI.Events
{
  /// <summary>
  /// Holds the library's one event aggregator, shared by the window chrome and its listeners.
  /// </summary>
  public static class EventAgregatorProvider
  {
    private static readonly IEventAggregator _wpfUIEventAggregator = new EventAggregator();

    public static IEventAggregator GetWpfUIEventAggregator()
    {
      return _wpfUIEventAggregator;
    }
  }
}
