/*
 * Holds one frame configuration record: identifier, name, material type, bearing classification
 * and opening type. Defaults make a parameterless construction, as XML deserialization uses, yield
 * a Wood, bearing, window record with empty strings.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class FrameConfigurationData
    {
        public string ConfigurationGUID { get; set; } = "";

        public string ConfigurationName { get; set; } = "";

        public ConfigurationType CT { get; set; } = ConfigurationType.Wood;

        public BearingType BearingTypeOf { get; set; } = BearingType.Bearing;

        public WallOpeningType OpeningType { get; set; } = WallOpeningType.Window;


        /// <summary>
        /// Left out of XML serialization, so after deserialization this stays null until the caller
        /// sets it.
        /// </summary>
        [XmlIgnore]
        public ConfigurationNameAndGuid CommonOpeningConfig { get; set; } = null;

        /// <summary>
        /// Also not serialized, so a deserialized record holds Invalid here until assigned.
        /// </summary>
        [XmlIgnore]
        public OpeningOpeningJoinType OpeningToOpeningJoinType { get; set; } = OpeningOpeningJoinType.Invalid;

        public FrameConfigurationData() { }

        /// <summary>
        /// Unless passed, the opening type is Window and the join type Invalid; the common opening
        /// configuration is not set here and stays null.
        /// </summary>
        public FrameConfigurationData(
            string configurationGUID,
            string confName,
            ConfigurationType confType,
            BearingType bearingType,
            WallOpeningType openingsType = WallOpeningType.Window,
            OpeningOpeningJoinType openingToOpeningJoinType = OpeningOpeningJoinType.Invalid
            )
        {
            ConfigurationGUID = configurationGUID;

            ConfigurationName = confName;
            CT = confType;

            BearingTypeOf = bearingType;
            OpeningType = openingsType;

            OpeningToOpeningJoinType = openingToOpeningJoinType;
        }
    }
}
