/*
 * Holds two ConfigurationRanges, one for bearing walls and one for non-bearing walls, each created
 * with the argument true. Both setters go through SetProperty with the property name, so changes
 * can be reported under that name to anything bound to them.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class OpeningConfigurationRanges : BelveTra.Revit.WPFStyles.Base.BindableBase
    {
        private ConfigurationRanges bearingWalls = new ConfigurationRanges(true);
        public OpeningConfigurationRanges()
        { }

        public ConfigurationRanges BearingWalls { get => bearingWalls; set => SetProperty(ref bearingWalls, value, "BearingWalls"); }

        private ConfigurationRanges nonBearingWalls = new ConfigurationRanges(true);
        public ConfigurationRanges NonBearingWalls { get => nonBearingWalls; set => SetProperty( ref nonBearingWalls, value, "NonBearingWalls"); }
    }
}
