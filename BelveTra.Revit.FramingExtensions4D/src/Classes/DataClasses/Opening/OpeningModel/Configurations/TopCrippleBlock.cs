/*
 * Pairs the join definition for top cripples with the settings that control their layout.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class TopCrippleBlock
    {
        public CustomConnectionBase CustomConnection { get; set; }
        public TopCrippleSettings Settings { get; set; }
    }
}
