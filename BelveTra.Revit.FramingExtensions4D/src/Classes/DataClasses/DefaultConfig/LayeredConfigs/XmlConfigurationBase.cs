/*
 * Holds the common data of an XML-serialized configuration: a name, a GUID created for each new
 * instance and a predefined flag. It also carries a validity flag that is kept out of the XML.
 * Persist and Get are empty defaults for subclasses to override; Get just returns a new T.
 */
using BelveTra.Repository.Configuration;
using System;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs
{
    public class XmlConfigurationBase : IXmlConfigurationBase
    {
        private string _configurationName = "";
        /// <summary>
        /// Each new instance gets its own GUID; deserializing through the GUID setter replaces it
        /// with the stored one.
        /// </summary>
        private string _GUID = Guid.NewGuid().ToString();
        private bool _IsPedefinedConfig = false;
        /// <summary>
        /// XmlIgnore keeps validity out of the file, so after a load it is false until code sets
        /// it.
        /// </summary>
        [XmlIgnore]
        public bool IsValid
        {
            get => _isValid;
            set => _isValid = value;
        }

        private bool _isValid = false;

        public XmlConfigurationBase() { }
        public XmlConfigurationBase(string name, bool isPredefinedConfig = false)
        {
            _configurationName = name;
            _IsPedefinedConfig = isPredefinedConfig;
        }

        public string GUID
        {
            get => this._GUID;
            set => this._GUID = value;
        }

        public string ConfigurationName
        {
            get => _configurationName;
            set => _configurationName = value;
        }

        public bool IsPedefinedConfig
        {
            get => _IsPedefinedConfig;
            set => _IsPedefinedConfig = value;
        }

        public virtual void Persist(string name = "")
        {
        }

        public virtual T Get<T>(string configurationName) where T: XmlConfigurationBase, new()
        {
            return new T();
        }
    }
}
