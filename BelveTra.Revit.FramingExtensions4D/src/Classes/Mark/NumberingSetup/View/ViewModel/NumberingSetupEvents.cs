/*
 * Declares three Prism events without payloads, for sort mark configurations: path changed, some
 * configurations found, and none found.
 */
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel
{
	public class SortMarkConfigurationsPathChangedEvent : PubSubEvent { }
	public class SortMarkConfigurationsSomeConfigurationsFoundEvent : PubSubEvent { }
	public class SortMarkConfigurationsNoneConfigurationsFoundEvent : PubSubEvent { }	
}
