using Prism.Events;

namespace BelveTra.Revit.WPFStyles.Events
{
    /// <summary>
    /// Holds the styles library's one event aggregator, shared by its windows and the help window.
    /// </summary>
    public static class EventAgregatorProvider
    {
        private static readonly IEventAggregator _wpfStylesEventAggregator = new EventAggregator();

        public static IEventAggregator GetWpfStylesEventAggregator()
        {
            return _wpfStylesEventAggregator;
        }
    }
}
