/*
 * Prism event that hands a CustomConnectionBaseBase payload to subscribers through the event
 * aggregator.
 */
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model.Database
{
    public class JoinDatabaseConfigurationChanged : PubSubEvent<CustomConnectionBaseBase>
    {
        public JoinDatabaseConfigurationChanged()
        {

        }
    }
}
