/*
 * Settings object implementing IXmlConfiguration, with identity fields next to spacing values.
 * Layout defaults to Start and the numeric values default to 0.
 */
using BelveTra.Repository.Configuration;

namespace BelveTra.SplitExtentions
{
    public class SplitBySpacingSettings : Repository.Configuration.IXmlConfiguration
    {
        /// <summary>
        /// GUID is a plain string, so no identifier format is enforced.
        /// </summary>
        public string GUID { get; set; }
        public string ConfigurationName { get; set; }
        public bool IsPedefinedConfig { get; set; }
        public Enums.SpacingType Layout { get; set; } = Enums.SpacingType.Start;
        public double Spacing { get; set; }
        public double MaxSpacing { get; set; }
        public double Offset { get; set; }
    }
}
