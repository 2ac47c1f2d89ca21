/*
 * Holds one mutable configuration entry that pairs a count with an axis and a configuration type,
 * set together by the constructor or one at a time through the properties.
 */
namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration
{
    public class ConfigItem
    {
        private int _count = 0;
        private AxisType _axis;
        private ConfigType _configurationType;

        public AxisType Axis { get => _axis; set => _axis = value; }
        public int Count { get => _count; set => _count = value; }
        public ConfigType ConfigurationType { get => _configurationType; set => _configurationType = value; }
    
        /// <summary>
        /// Stores the arguments without checks, so any count, including zero or negative, is kept.
        /// </summary>
        public ConfigItem(int count, AxisType axis, ConfigType configurationType)
        {
            _count = count;
            _axis = axis;
            _configurationType = configurationType;
        }
    }
}
