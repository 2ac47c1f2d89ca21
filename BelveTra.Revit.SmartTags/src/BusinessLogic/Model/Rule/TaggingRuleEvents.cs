/*
 * Declares two Prism pub/sub events: one carries a TaggingRuleWrapper payload, the other carries
 * no payload.
 */
using Prism.Events;

using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

namespace BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule
{
    public class TaggingRuleChangeEvent : PubSubEvent<TaggingRuleWrapper>
    {

    }
    public class TaggingOrderChangeEvent : PubSubEvent
    {

    }

}
