/*
 * Parameterless Prism event that ConfigurationGroupItemVm publishes when a Name change is raised.
 */
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs.ConfigurationGroup
{
    public class ConfigurationGroupItemNameChangedEvent : PubSubEvent
    {
        public ConfigurationGroupItemNameChangedEvent()
        {
        }
    }
}
