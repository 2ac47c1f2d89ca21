/*
 * Holds the identity of an XML configuration: a GUID created for each instance, a name that starts
 * empty and a predefined flag. Unlike XmlConfigurationBase it has no validity flag and no Persist
 * or Get methods.
 */
using BelveTra.Repository.Configuration;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs
{
    public class XmlConfigutationSimpleBase : IXmlConfiguration
    {
        public string GUID
        {
            get => _guid;
            set => _guid = value;
        }

        public string ConfigurationName
        {
            get => _configurationName;
            set => _configurationName = value;
        }

        public bool IsPedefinedConfig
        {
            get => _isPedefinedConfig;
            set => _isPedefinedConfig = value;
        }

        /// <summary>
        /// Replaced by the stored value when an instance is deserialized through the GUID setter.
        /// </summary>
        private string _guid = Guid.NewGuid().ToString();
        private string _configurationName = "";
        private bool _isPedefinedConfig = false;
    }
}
