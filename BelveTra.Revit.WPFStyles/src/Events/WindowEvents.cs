using Prism.Events;

namespace BelveTra.Revit.WPFStyles.Events
{
    /// <summary>
    /// Asks the help window to show the page of HelpKey.
    /// </summary>
    public class UpdateToolTipHelpWindowEvent : PubSubEvent<UpdateToolTipHelpWindowPayload>
    {
    }

    public class UpdateToolTipHelpWindowPayload
    {
        public string HelpKey { get; set; }
    }

    /// <summary>
    /// Tells the help window where the main window now stands.
    /// </summary>
    public class MainWindowLocationChangedEvent : PubSubEvent<MainWindowLocationChangedPayload>
    {
    }

    public class MainWindowLocationChangedPayload
    {
        public double Left { get; set; }

        public double Top { get; set; }
    }

    /// <summary>
    /// Published when the sync button of a window's chrome is pressed.
    /// </summary>
    public class PressWindowsChromeSyncButtonEvent : PubSubEvent
    {
    }
}
