/*
 * Pairs the join definition for bottom cripples with the settings that control their count,
 * spacing and alignment.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class BottomCrippleBlock
    {
        public CustomConnectionBase CustomConnection { get; set; }
        public BottomCrippleSettings Settings { get; set; }
    }
}
