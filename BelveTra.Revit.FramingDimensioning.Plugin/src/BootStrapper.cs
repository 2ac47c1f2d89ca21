using Prism.Events;

namespace BelveTra.Revit.FramingDimensioning.Plugin
{
    /// <summary>
    /// Started by StartUp once the menus exist. Each start takes its services from
    /// ItemsProviderFactory (a plain ItemsProvider unless a tool that embeds Smart Dimensions has
    /// set its own factory); the session's event aggregator is made here.
    /// </summary>
    public static class BootStrapper
    {
        public static IEventAggregator EventAggregator { get; private set; }

        public static void InitBootStrapper()
        {
            EventAggregator = new EventAggregator();
        }
    }
}
