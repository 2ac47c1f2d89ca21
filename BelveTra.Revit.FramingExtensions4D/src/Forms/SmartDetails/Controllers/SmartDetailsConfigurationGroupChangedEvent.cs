/*
 * Payload-free Prism event, so handlers must read any changed state themselves.
 */
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    public class SmartDetailsConfigurationGroupChangedEvent : PubSubEvent
    {
    }
}
