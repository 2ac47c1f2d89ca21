/*
 * Parameterless Prism event that ConfigurationGroupItemVm publishes when IsSelected changes.
 */
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.ConfigurationGroup
{
    public class ConfigurationGroupItemIsSelectedChangedEvent : PubSubEvent
    {
        public ConfigurationGroupItemIsSelectedChangedEvent()
        {
        }
    }
}
