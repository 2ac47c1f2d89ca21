/*
 * Stores rename configurations that are saved to and loaded from an XML file at ConfigFilePath
 * through AppDomainUtils.ApplicationData. A RenameConfiguration owns a list of RenameConfig
 * entries; each entry has a name, a GUID and a list of ParameterInfoRename parts, and each part
 * pairs a ParameterInfo with prefix and postfix text. OpenConfiguration never returns null, and
 * SaveConfiguration sorts the entries by name before writing. The list methods match entries by
 * ConfigGuid, not by Name, and CurrentConfigGuid is cleared when the entry it points to is
 * removed.
 */
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;
using BelveTra.ElementExtentions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
using System.ComponentModel;

namespace BelveTra.Revit.Extentions.BIDGUI.Forms.NamingConfiguration
{
    public class ParameterInfoRename
    {
        public string Prefix { get; set; }
        public string Postfix { get; set; }
        public ParameterInfo ParameterInfo { get; set; }

        public ParameterInfoRename() { }

        public ParameterInfoRename(string prefix, string postfix, ParameterInfo parameterInfo)
        {
            Prefix = prefix;
            Postfix = postfix;
            ParameterInfo = parameterInfo;
        }

        /// <summary>
        /// The item carries this object and is labelled with the parameter name, so ParameterInfo
        /// must be set before calling.
        /// </summary>
        public MyListBoxItem ToListBoxItem()
        {
            return new MyListBoxItem(this, ParameterInfo.Name);
        }

        /// <summary>
        /// Compares StorageType, ParameterType, Instance, IsShared and Name in that order and stops
        /// at the first mismatch. Prefix and Postfix are not compared. A null other gives false,
        /// and so does any exception, such as one from a null ParameterInfo on either side.
        /// </summary>
        public bool isEqual(ParameterInfoRename other)
        {
            bool result = true;
            if (other != null)
            {
                try
                {
                    if (ParameterInfo.StorageType != other.ParameterInfo.StorageType)
                        result = false;
                    if (result)
                    {
                        if (ParameterInfo.ParameterType != other.ParameterInfo.ParameterType)
                            result = false;
                        if (result)
                        {
                            if (ParameterInfo.Instance != other.ParameterInfo.Instance)
                                result = false;
                            if (result)
                            {
                                if (ParameterInfo.IsShared != other.ParameterInfo.IsShared)
                                    result = false;
                                if (result)
                                {
                                    if (ParameterInfo.Name != other.ParameterInfo.Name)
                                        result = false;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception during the comparison counts as not equal instead of reaching
                    // the caller.
                    result = false;
                }
            }
            else
                result = false;
            return result;
        }
    }

    public class RenameConfiguration
    {
        /// <summary>
        /// Holds the ConfigGuid of the selected entry, or an empty string after that entry is
        /// removed by RemoveItemFromConfig.
        /// </summary>
        public string CurrentConfigGuid;
        public List<RenameConfig> RenameConfigs;
        public string ConfigFilePath { get; set; }

        public RenameConfiguration() { }
        public RenameConfiguration(string configFilePath)
        {
            ConfigFilePath = configFilePath;
        }

        /// <summary>
        /// Any exception or non-matching result while reading is replaced by a fresh instance bound
        /// to configFilePath. That instance has RenameConfigs still null, so callers must handle a
        /// null list.
        /// </summary>
        public static RenameConfiguration OpenConfiguration(string configFilePath)
        {
            RenameConfiguration result = null;
            try
            {
                result = AppDomainUtils.ApplicationData.DeserializeXml(typeof(RenameConfiguration), configFilePath) as RenameConfiguration;
            }
            catch
            {
                result = null;
            }
            if (result == null)
                result = new RenameConfiguration(configFilePath);
            return result;
        }

        /// <summary>
        /// Exceptions are swallowed, so a failed write gives the caller no signal.
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                if (RenameConfigs != null && RenameConfigs.Count > 0)
                {
                    // Sorting replaces the stored list, so the in-memory order also changes to
                    // name order. OrderBy is stable, so entries with equal names keep their
                    // relative order.
                    RenameConfigs = RenameConfigs.OrderBy(x => x.Name).ToList();
                }

                AppDomainUtils.ApplicationData.SerializeXml(this, ConfigFilePath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null entries and blank names are skipped, so the result can hold fewer names than
        /// RenameConfigs has entries.
        /// </summary>
        public List<string> GetConfigNames()
        {
            List<string> result = new List<string>();
            if (RenameConfigs != null)
            {
                foreach (RenameConfig config in RenameConfigs)
                {
                    if (config != null && !string.IsNullOrWhiteSpace(config.Name))
                        result.Add(config.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Acts as an insert-or-update keyed on ConfigGuid. A match gets the new Name and the same
        /// RenameParts list reference, and only the first match changes. With no match, the passed
        /// object itself is appended.
        /// </summary>
        internal void UpdateRenameCofig(RenameConfig renameConfigSelected)
        {
            if (RenameConfigs == null)
            {
                RenameConfigs = new List<RenameConfig>();
                RenameConfigs.Add(renameConfigSelected);
            }
            else
            {
                bool isSuccess = false;
                foreach (RenameConfig config in this.RenameConfigs)
                {
                    if (config.ConfigGuid == renameConfigSelected.ConfigGuid)
                    {
                        isSuccess = true;
                        config.Name = renameConfigSelected.Name;
                        config.RenameParts = renameConfigSelected.RenameParts;
                        break;
                    }
                }
                if (!isSuccess)
                {
                    this.Add(renameConfigSelected);
                }
            }
        }

        internal void RemoveItemFromConfig(RenameConfig renameConfigSelected)
        {
            if (RenameConfigs != null && RenameConfigs.Count > 0)
            {
                // Rebuilds the list without every entry carrying that GUID, not only the first
                // one.
                RenameConfigs = this.RenameConfigs.Where(config => config.ConfigGuid != renameConfigSelected.ConfigGuid).ToList();
            }
            // This check runs even when the list is null or empty.
            if (CurrentConfigGuid == renameConfigSelected.ConfigGuid)
            {
                CurrentConfigGuid = string.Empty;
            }
        }

        /// <summary>
        /// Updates Name and RenameParts on the first entry with the same GUID. Nothing is added
        /// when there is no match.
        /// </summary>
        internal static void UpdateConfigInList(RenameConfig renameConfigSelected, ref BindingList<RenameConfig> renameConfigs)
        {
            if (renameConfigSelected != null && renameConfigs != null)
            {
                foreach (RenameConfig config in renameConfigs)
                {
                    if (config.ConfigGuid == renameConfigSelected.ConfigGuid)
                    {
                        config.Name = renameConfigSelected.Name;
                        config.RenameParts = renameConfigSelected.RenameParts;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the BindingList overload, this one copies only RenameParts and leaves Name
        /// unchanged.
        /// </summary>
        internal static void UpdateConfigInList(RenameConfig renameConfigSelected, ref List<RenameConfig> renameConfigs)
        {
            if (renameConfigSelected != null && renameConfigs != null)
            {
                foreach (RenameConfig config in renameConfigs)
                {
                    if (config.ConfigGuid == renameConfigSelected.ConfigGuid)
                    {
                        config.RenameParts = renameConfigSelected.RenameParts;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Appends without any duplicate-GUID check and creates the list on first use.
        /// </summary>
        internal void Add(RenameConfig newConfig)
        {
            if (RenameConfigs == null)
                RenameConfigs = new List<RenameConfig>();

            RenameConfigs.Add(newConfig);
        }
    }

    public class RenameConfig
    {
        public List<ParameterInfoRename> RenameParts;

        /// <summary>
        /// A read-only alias that always returns Name.
        /// </summary>
        public string ConfigName
        {
            get
            {
                return Name;
            }
        }

        public string Name = string.Empty;
        public string ConfigGuid = string.Empty;

        /// <summary>
        /// Each instance gets a new GUID, so two configs with the same name stay distinct to the
        /// GUID-based lookups.
        /// </summary>
        public RenameConfig()
        {
            ConfigGuid = Guid.NewGuid().ToString();
        }

        public RenameConfig(string name)
        {
            ConfigGuid = Guid.NewGuid().ToString();
            Name = name;
        }
    }
}
