using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Events
{
    /// <summary>
    /// Fired when user selects another measure configuration in UI
    /// </summary>
    public class MeasureConfigurationChangeEvent : Prism.Events.PubSubEvent<MeasureConfigurationWrapper> { }

    /// <summary>
    /// Fired when user selects another measure rules details order in UI. Also used for show all/ show selected details
    /// </summary>
    public class MeasureDetailsOrderChangeEvent : Prism.Events.PubSubEvent { }
    /// <summary>
    /// Fired when user selects another measure rule in UI
    /// </summary>
    public class MeasureRuleChangeEvent : Prism.Events.PubSubEvent<MeasureRuleWrapper> { }

    /// <summary>
    /// Fired when user selects another measure rules order in UI
    /// </summary>
    public class MeasureOrderChangeEvent : Prism.Events.PubSubEvent { }

    /// <summary>
    /// Carries the full rule sequence in its new order, unlike the parameterless order events, so
    /// subscribers get the result rather than having to re-read it.
    /// </summary>
    public class MeasureRulesOrderChangeEvent : Prism.Events.PubSubEvent<IEnumerable<MeasureRule>> { }

    /// <summary>
    /// Fired when user changes state of check boxes inside add tree view and need update selection tree view
    /// </summary>
    public class TreeNodesChangeEvent : Prism.Events.PubSubEvent { }
}
