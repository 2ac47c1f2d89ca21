/*
 * Holds a configuration's name and GUID, either copied from an IXmlConfiguration or built as a
 * placeholder, and treats two instances as equal when their GUID strings match, ignoring the name.
 */
#region Usings

using BelveTra.Repository.Configuration.Interfaces;
using System.Xml.Serialization;

#endregion
namespace BelveTra.Repository.Configuration
{
    public class ConfigurationNameAndGuid: IConfiguration
    {
        #region Constructors

        public ConfigurationNameAndGuid()
        {
        }

        public ConfigurationNameAndGuid(IXmlConfiguration config)
        {
            // A null config leaves both properties null instead of throwing.
            ConfigurationName = config?.ConfigurationName;
            GUID = config?.GUID;
        }

        #endregion

        #region Properties

        public string ConfigurationName { get; set; }
        public string GUID { get; set; }

        #endregion

        #region Methods

        public override bool Equals(object obj)
        {
            if (!(obj is ConfigurationNameAndGuid config))
            {
                return false;
            }

            return GUID == config.GUID;
        }

        public override int GetHashCode()
        {
            // When GUID is set, hashes the same value that Equals compares, so equal instances
            // fall into the same hash bucket.
            return GUID == null ? base.GetHashCode() : GUID.GetHashCode();
        }

        /// <summary>
        /// Builds a placeholder whose name is noneString; its fixed GUID "-1" makes it equal to
        /// every other GetNone result, whatever the text.
        /// </summary>
        public static ConfigurationNameAndGuid GetNone(string noneString)
        {
            return new ConfigurationNameAndGuid { ConfigurationName = noneString, GUID = "-1" };
        }

        #endregion
    }
}
