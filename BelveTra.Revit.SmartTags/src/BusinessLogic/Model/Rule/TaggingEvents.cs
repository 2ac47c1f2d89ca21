using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using Prism.Events;

namespace BelveTra.Revit.SmartTags.BusinessLogic.Model.Rule
{
    /// <summary>Published with the configuration chosen in the editor.</summary>
    public class TaggingConfigurationChangeEvent : PubSubEvent<TaggingConfigurationWrapper>
    {
    }

    /// <summary>Published with the rules in the editor's tree order.</summary>
    public class TaggingRulesOrderChangeEvent : PubSubEvent<IEnumerable<TaggingRule>>
    {
    }

    /// <summary>The details tabs of the selected rule are to be rebuilt in rule order.</summary>
    public class TaggingDetailsOrderChangeEvent : PubSubEvent
    {
    }
}
