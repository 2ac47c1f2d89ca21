/*
 * Holds one numbering setup: the sort-and-numbering options, four lists of sort-mark configuration
 * slots for framing, connections, frame hosts and parts, and a link to the sort-mark configuration
 * folder. ConstructDefault builds the predefined setup with every slot unselected and pointing at
 * id "-1", and fills in the sort-mark path through the private TryGetSortMarkConfigurationPath
 * overload. Persist writes the instance as XML into the folder from
 * NumberingSetupRepository.GetPathToConfigs, the same folder the repository reads. When the steel
 * tool is active, the CNC position option is left out of the default.
 */
using BelveTra.Repository.Configuration;
using BelveTra.Utilities.AppDomainUtils;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    public class NumberingSetupConfiguration : IXmlConfiguration, IXmlConfigurationWithPersistance<NumberingSetupConfiguration>
    {
        #region Properties
        /// <summary>
        /// Each section starts as an empty configuration so a newly constructed instance has no
        /// null sections; ConstructDefault replaces them with populated ones.
        /// </summary>
        public SortAndNumberingConfiguration SortAndNumbering { get; set; } = new SortAndNumberingConfiguration();

        /// <summary>
        /// Slot lists: each item is one sort-mark configuration slot, and an item with DisplayModel
        /// id "-1" and IsSelected false is an empty slot that the repository's migration may fill.
        /// </summary>
        public SortElementsBySortMarkConfiguration SortStrFamings { get; set; } = new SortElementsBySortMarkConfiguration();
        public SortElementsBySortMarkConfiguration SortStrConnections { get; set; } = new SortElementsBySortMarkConfiguration();
        public SortElementsBySortMarkConfiguration SortFrameHosts { get; set; } = new SortElementsBySortMarkConfiguration();
        public SortElementsBySortMarkConfiguration SortParts { get; set; } = new SortElementsBySortMarkConfiguration();
        /// <summary>
        /// Holds the sort-mark configuration folder; ConstructDefault stores the detected path,
        /// which may be empty, in its single item.
        /// </summary>
        public SortMarkLink LinkToSortMark { get; set; } = new SortMarkLink();
        #endregion Properties

        #region Interface Members
        /// <summary>
        /// Persist uses this as the file name when no explicit name is given, so two setups with
        /// the same name write to one file.
        /// </summary>
        public string ConfigurationName { get; set; }

        public string GUID { get; set; }

        /// <summary>
        /// ConstructDefault sets this to true for the setup it builds.
        /// </summary>
        public bool IsPedefinedConfig { get; set; }

        /// <summary>
        /// Save configuration to specified file asn name. When Name is null, ConfigurationName is used as fileName, else Name.
        /// Fileextension is allways .xml
        /// </summary>
        public bool Persist(string name = "")
        {
            // Persist passes true, so the file goes into the unit-prefix subfolder, which is also
            // the folder the repository's GetPath returns.
            string path = NumberingSetupRepository.GetPathToConfigs(true);

            // GetPathToConfigs ignores a failed directory creation, so the check is repeated here;
            // a failure at this point throws out of Persist.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Whitespace counts as no name. Persist() on a setup named "Default Configuration"
            // writes "Default Configuration.xml", while Persist("Copy") writes "Copy.xml".
            if (string.IsNullOrWhiteSpace(name))
            {
                ApplicationData.SerializeXmlWithPath(this, System.IO.Path.Combine(path, this.ConfigurationName + ".xml"));
            }
            else
            {
                ApplicationData.SerializeXmlWithPath(this, System.IO.Path.Combine(path, name + ".xml"));
            }

            // Returns true on every path that completes; no failure is reported through the return
            // value.
            return true;
        }
        #endregion IsFilterConfiguration Members

        public static NumberingSetupConfiguration ConstructDefault()
        {
            // Resolved first so the path can go into LinkToSortMark; an empty string means neither
            // the stored settings nor the fallback folder gave a path.
            string sortMarkConfPath = TryGetSortMarkConfigurationPath();

            // The fixed GUID identifies the predefined setup, and both sort options start
            // unselected. Framing and connection lists get eight empty slots each, and frame hosts
            // and parts get five each. The repository pads loaded framing and connection lists up
            // to these counts and copies the whole parts list when a loaded one is empty.
            NumberingSetupConfiguration def = new NumberingSetupConfiguration()
            {
                ConfigurationName = "Default Configuration"
                ,
                GUID = "CD334AC6-6967-43B7-B28C-C316ED0851D4"
                ,
                IsPedefinedConfig = true
                ,
                SortAndNumbering = new SortAndNumberingConfiguration()
                {
                    Items = new List<MultiSelectSortNumberItemModel>()
                    {
                        new MultiSelectSortNumberItemModel(SortAndNumberingType.WritePossitionForCncMark, false)
                        ,
                        new MultiSelectSortNumberItemModel(SortAndNumberingType.SortStructuralFramingFromStartToEnd, false)
                    }
                }
                ,
                SortStrFamings = new SortElementsBySortMarkConfiguration()
                {
                    Items = new List<PersistableConfigurationSelectItemModel>()
                    {
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false)
                    }
                }
                ,
                SortStrConnections = new SortElementsBySortMarkConfiguration()
                {
                    Items = new List<PersistableConfigurationSelectItemModel>()
                    {
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false)
                    }
                }
                ,
                SortFrameHosts = new SortElementsBySortMarkConfiguration()
                {
                    Items = new List<PersistableConfigurationSelectItemModel>()
                    {
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false)
                    }
                }
                ,
                SortParts = new SortElementsBySortMarkConfiguration()
                {
                    Items = new List<PersistableConfigurationSelectItemModel>()
                    {
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false),
                        new PersistableConfigurationSelectItemModel(new Common.Model.DisplayModel("-1", Ac.Mui.Localization.GetString("cNone")), false)
                    }
                }
                ,
                LinkToSortMark = new SortMarkLink()
                {
                    Items = new List<Library.MultiSelectItemWithBrowseCommandModel>()
                    {
                        new Library.MultiSelectItemWithBrowseCommandModel() { Item = sortMarkConfPath, DisplayName = string.Empty }
                    }
                }
            };

            // In the steel tool the CNC position option is dropped, leaving only the start-to-end
            // framing option; the repository applies the same removal to loaded setups.
            if (GLOBAL_STATE.IsSteelTool())
            {
                def?.SortAndNumbering?.Items?.RemoveAll(x => x.Item == SortAndNumberingType.WritePossitionForCncMark);
            }

            return def;
        }

        /// <summary>
        /// Both public overloads share the private worker: this one discards the found flag and
        /// returns only the path, which may be empty.
        /// </summary>
        public static string TryGetSortMarkConfigurationPath()
        {
            bool foundSortMark = false;

            return TryGetSortMarkConfigurationPath(out foundSortMark);
        }

        /// <summary>
        /// Returns true only when stored settings supplied the path; the fallback
        /// Configurations\Common folder yields a non-empty path but false.
        /// </summary>
        public static bool AutoDetectSortMarkPath(out string path)
        {
            bool foundSortMark = false;

            path = TryGetSortMarkConfigurationPath(out foundSortMark);

            return foundSortMark;
        }

        private static string TryGetSortMarkConfigurationPath(out bool foundSortMark)
        {
            foundSortMark = false;

            string path = string.Empty;

            // Both the settings lookup and the fallback folder are rooted in this tool data
            // folder.
            string appFolder = ApplicationData.GetApplicationDataAndToolFolder("Tools 4 Revit", "SortMark1701");

            var _appSettings = Forms.SmartAssemblies.ConfigurationPathConfig.GetSettings(showDialogOnNull: false, appFolder: appFolder, isAllreadyConfigured: false);

            if (_appSettings != null)
            {
                path = _appSettings.GetPath();
                foundSortMark = true;
            }
            else
            {
                // Fallback: the folder is used only if it exists, and foundSortMark stays false.
                // For example, an existing appFolder\Configurations\Common is returned as the path
                // while AutoDetectSortMarkPath reports false.
                string expectedToolPath = System.IO.Path.Combine(appFolder, "Configurations", "Common");

                if (System.IO.Directory.Exists(expectedToolPath))
                {
                    path = expectedToolPath;
                }
            }

            return path;
        }
    }
}
