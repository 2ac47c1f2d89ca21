/*
 * Payload-free Prism event that notifies subscribers but carries no data.
 */
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    public class SmartDetailsConfgurationViewCurrentCategoryChangedEvent : PubSubEvent
    {
    }

}
