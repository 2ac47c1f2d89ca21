/*
 * Holds one named configuration (GUID, name, predefined flag) together with a list of
 * AroundDoorSplitSettingsItem entries, and exposes them through the IXmlConfiguration and
 * IConfiguration interfaces.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using System.Collections.Generic;

namespace BelveTra.SplitExtentions
{
    public class AroundDoorSplitSettings : IXmlConfiguration, IConfiguration
    {
        public string GUID { get; set; }

        public string ConfigurationName { get; set; }

        private bool _isPedefinedConfig;
        public bool IsPedefinedConfig 
        {
            get => _isPedefinedConfig;
            set => _isPedefinedConfig = value;
        }

        private List<AroundDoorSplitSettingsItem> _items = new List<AroundDoorSplitSettingsItem>();
        /// <summary>
        /// Never returns null: if the list was set to null, the getter creates a new empty list,
        /// stores it and returns that one.
        /// </summary>
        public List<AroundDoorSplitSettingsItem> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<AroundDoorSplitSettingsItem>();
                }

                return _items;
            }
            set => _items = value;
        }
    }
}
