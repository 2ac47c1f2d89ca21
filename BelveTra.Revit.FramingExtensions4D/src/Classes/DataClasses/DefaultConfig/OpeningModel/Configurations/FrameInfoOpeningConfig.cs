/*
 * Holds one opening framing configuration and stores it as an XML file in a folder derived from
 * the parent framing configuration and its bearing type. GetPath resolves that folder, and
 * GetFullPath appends the file name. Persist writes the file and can read it back, and Get loads a
 * file by name, falling back to an empty instance on failure. The IsAllOpeningTypesValid overloads
 * check the single and layered beam types against a type cache. They clear and refill this
 * configuration's rows in the missing-types logger, keyed by GUID, and collect items not found in
 * the current project.
 */
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations
{
    public class FrameInfoOpeningConfig : DefaultOpeningFrameInfoBase, IXmlConfigurationBaseWithConfigurationData<FrameInfoOpeningConfig>
    {
        /// <summary>
        /// Decides if the instance is a valid configuration instance or is just empty.
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get; set; } = false;

        /// <summary>
        /// These are public get/set properties, so XmlSerializer writes them; the initial values
        /// remain only when a loaded file lacks the element.
        /// </summary>
        public BearingType FrameHostBearingType { get; set; } = BearingType.Bearing;
        public StructuralMaterialType MeterialType { get; set; } = StructuralMaterialType.Wood;
        /// <summary>
        /// A new instance gets a fresh GUID, and a loaded one takes the GUID stored in its file.
        /// The value keys this configuration's rows in FramingMissingTypesErrorLoger, both when
        /// they are cleared and when they are logged.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Used as the file name stem by GetFullPath when no name override is given.
        /// </summary>
        public string ConfigurationName { get; set; } = "";
        public bool IsPedefinedConfig { get; set; } = false;
        public WallOpeningType OpeningType { get; set; } = WallOpeningType.Window;

        /// <summary>
        /// Marked XmlIgnore, so it is not saved and is Wood on every newly constructed or
        /// deserialized instance.
        /// </summary>
        [XmlIgnore]
        public ConfigurationType CT = ConfigurationType.Wood;

        public FrameInfoOpeningConfig()
        { }

        /// <summary>
        /// Takes the folder name from the cached configuration repository entry whose GUID matches
        /// confData.ConfigurationGUID. If the GUID is blank, or the lookup throws (for example,
        /// First throws when nothing matches), confData.ConfigurationName is used instead.
        /// createDirectoryIfNotExists is passed through unchanged.
        /// </summary>
        public static string GetPath(FrameConfigurationData confData, bool createDirectoryIfNotExists = true)
        {
            string tfConfName = confData.ConfigurationName;

            try
            {
                if (!string.IsNullOrWhiteSpace(confData.ConfigurationGUID))
                    tfConfName = WallPlusConfigRepository.GetCachedConfigurationsRepository(true).Configurations
                        .First(x => x.Item.GUID == confData.ConfigurationGUID)
                        .Item.ConfigurationName;
            }
            catch { }

            return GetPath(tfConfName, confData.BearingTypeOf, createDirectoryIfNotExists);
        }

        /// <summary>
        /// Builds the path &lt;framing configurations
        /// root&gt;\&lt;configurationName&gt;\&lt;bearing folder&gt;. Only BearingType.NonBearing
        /// selects "Non-bearing Walls", and every other value selects "Bearing Walls". For example,
        /// the name "Std" with NonBearing yields &lt;root&gt;\Std\Non-bearing Walls.
        /// </summary>
        private static string GetPath(string configurationName, BearingType bearingType, bool createDirectoryIfNotExists = true)
        {
            string fp = Path.Combine(ConfigurationRepositoryPathUtils.GetPathToFramingConfigurations(), configurationName);
            string bearingDirName = "Bearing Walls";
            if (bearingType == BearingType.NonBearing)
                bearingDirName = "Non-bearing Walls";
            // we need to make subfolders here to separate configs
            string res = Path.Combine(fp, bearingDirName);
            // When createDirectoryIfNotExists is false, the path is returned even if the folder
            // does not exist, so a following file read can fail.
            if (!Directory.Exists(res))
                if (createDirectoryIfNotExists)
                    Directory.CreateDirectory(res);

            return res;
        }

        /// <summary>
        /// Returns null on any failure; on success returns the read-back copy when
        /// getPerisitedItemBack is true, otherwise this instance.
        /// </summary>
        public FrameInfoOpeningConfig Persist(FrameConfigurationData confData, string name = "", bool getPerisitedItemBack = false)
        {
            try
            {
                // GetFullPath creates the folder first, and a blank name writes
                // <ConfigurationName>.xml.
                string path = GetFullPath(confData, name);
                BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, path);
                
                // The read-back copy is a new object built from the file, so XmlIgnore members
                // such as IsValid and CT hold their defaults rather than this instance's values.
                if (getPerisitedItemBack)
                {
                    Type t = typeof(FrameInfoOpeningConfig);
                    return BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXmlFromPath(t, path, false) as FrameInfoOpeningConfig;
                }

                return this;
            }
            catch
            { }

            // Reached only when path resolution, serialization or the read-back threw.
            return null;
        }

        /// <summary>
        /// Resolves the folder through GetPath(confData), makes sure the folder exists, then
        /// appends the file name through the folder overload.
        /// </summary>
        public string GetFullPath(FrameConfigurationData confData
                                    , string name = "")
        {
            string fp = GetPath(confData);

            if (!Directory.Exists(fp))
                Directory.CreateDirectory(fp);

            return GetFullPath(fp, name);
        }

        /// <summary>
        /// Gets full config path to be persited or deserialized
        /// </summary>
        /// <returns></returns>
        public string GetFullPath(string folderPath
                                    , string name = "")
        {
            // A null, empty or whitespace name falls back to ConfigurationName; any other name is
            // used as given. For example, folder F with name "" and ConfigurationName "Window A"
            // gives F\Window A.xml, while name "Copy" gives F\Copy.xml. ".xml" is always appended,
            // so a name already ending in .xml gets the extension twice.
            string res = "";

            // override name 
            if (string.IsNullOrWhiteSpace(name))
            {
                res = Path.Combine(folderPath, ConfigurationName + ".xml");
            }
            else
            {
                res = Path.Combine(folderPath, name + ".xml");
            }

            return res;
        }

        /// <summary>
        /// Loads &lt;folder&gt;\&lt;openingConfigurationName&gt;.xml from the folder GetPath
        /// resolves for confData. Any exception yields a new instance flagged
        /// IsEmptyAndInitalizedFromDefaultConstructor instead of null. The as-cast still returns
        /// null if deserialization returns null or another type without throwing.
        /// </summary>
        public static FrameInfoOpeningConfig Get(FrameConfigurationData confData, string openingConfigurationName, bool createDirecotryIfNotExists = true)
        {

            try
            {
                return BelveTra.Utilities.AppDomainUtils.ApplicationData
                        .DeserializeXmlFromPath(typeof(FrameInfoOpeningConfig)
                                                , Path.Combine(
                                                    GetPath(confData, createDirecotryIfNotExists)
                                                    , openingConfigurationName + ".xml")
                                                , false
                                                ) as FrameInfoOpeningConfig;
            }
            catch
            { }

            return new FrameInfoOpeningConfig {  IsEmptyAndInitalizedFromDefaultConstructor = true };
        }



        /// <summary>
        /// Always logs, and discards the list of missing types; it delegates to the overload that
        /// reads the filter from beamCache.
        /// </summary>
        public bool IsAllOpeningTypesValid(StructuralMaterialType materialType, BeamTypesCahce beamCache, string configurationPath)
        {
            return this.IsAllOpeningTypesValid(materialType, beamCache, out _, true, configurationPath);
        }

        /// <summary>
        /// Takes the filter from beamCache.LastSeenTypesFilter. This catch handles a failure before
        /// the main check runs, such as a null beamCache; the result is then false and missingTypes
        /// stays the empty list created above.
        /// </summary>
        public bool IsAllOpeningTypesValid(StructuralMaterialType materialType, BeamTypesCahce beamCache, out List<SerializedTypeByDepth> missingTypes, bool log = true, string configurationPath = "")
        {
            missingTypes = new List<SerializedTypeByDepth>();
            bool res = true;
            try
            {
                res = this.IsAllOpeningTypesValid(beamCache, materialType, beamCache.LastSeenTypesFilter, out missingTypes, log, configurationPath);
            }
            catch
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Runs in a fixed order. It clears this configuration's old logger rows, checks the four
        /// single types, checks each layered and custom connection group, and then scans the custom
        /// connections for items not found in the project. res starts true and is ANDed with the
        /// custom Definition.Items checks. An exception outside the per-group try blocks makes it
        /// false.
        /// </summary>
        public bool IsAllOpeningTypesValid(BeamTypesCahce beamCache, StructuralMaterialType mt, TypesFilter typeFilter, out List<SerializedTypeByDepth> missingTypes, bool log = true, string configurationPath = "")
        {
            bool res = true;
            missingTypes = new List<SerializedTypeByDepth>();
            try
            {

                // One TypesChecker built from the filter serves every check below. The four
                // single-type CheckType calls pass the UID, family name and type name by ref, so
                // the checker can rewrite those fields on this instance. The calls also share one
                // by-ref flag.
                var var = new TypesChecker(typeFilter);

                // Removing earlier rows for this GUID first stops repeated validations from adding
                // duplicate entries; a failure here is ignored.
                try
                {
                    FramingMissingTypesErrorLoger.LogItems.RemoveAll(x => x.FramingUid == GUID);
                }
                catch
                {
                }

                // header
                bool checkAlreatRemovedFromLogger = false;
                // try to check single header types
                var.CheckType(beamCache, mt, ref this.HeaderTypeUID, ref this.HeaderTypeFamilyName, ref this.HeaderTypeName, ref checkAlreatRemovedFromLogger);
                // try to check single King types
                var.CheckType(beamCache, mt, ref KingStudTypeUID, ref KingTypeFamilyName, ref KingTypeName, ref checkAlreatRemovedFromLogger);
                // try to check single Trimmer types
                var.CheckType(beamCache, mt, ref TrimmerStudTypeUID, ref TrimmerTypeFamilyName, ref TrimmerTypeName, ref checkAlreatRemovedFromLogger);
                // try to check single sill types
                var.CheckType(beamCache, mt, ref SillTypeUID, ref SillTypeFamilyName, ref SillTypeName, ref checkAlreatRemovedFromLogger);

                // try to check multiple layered HEADER types
                try
                {
                    // Each group has its own try block, so a null part, such as a null
                    // CustommHeaderType or Definition, skips only that group. Only the
                    // Definition.Items result is combined into res; the result of the Types call
                    // is not used.
                    var.IsAllLayeredTypesValid(this.HeaderTypes?.Types, beamCache, mt);

                    // Fix for v1.33.2.2 and later FrameConfigurations with new header nested typed - default conection gots nested types defined
                    res &= var.IsAllLayeredTypesValid(this.CustommHeaderType.Definition.Items, beamCache, mt);
                }
                catch
                {

                }

                // try to check multiple layered TOP SUPPORT HEADER types
                try
                {
                    var.IsAllLayeredTypesValid(this.TopSupportHeaderTypes?.Types, beamCache, mt);

                    // Fix for v1.33.2.2 and later FrameConfigurations with new header nested typed - default conection gots nested types defined
                    res &= var.IsAllLayeredTypesValid(this.CustommTopSupportHeaderType.Definition.Items, beamCache, mt);
                }
                catch
                {

                }

                // try to check multiple layered SILL types
                try
                {
                    var.IsAllLayeredTypesValid(this.SillLayeredTypes?.Types, beamCache, mt);

                    // Fix for v1.33.2.2 and later FrameConfigurations with new header nested typed - default conection gots nested types defined
                    res &= var.IsAllLayeredTypesValid(this.CustomSillType.Definition.Items, beamCache, mt);
                }
                catch
                {

                }

                // Fix for v1.33.2.2 and later FrameConfigurations with new header nested typed - king default conection gots nested types defined
                try
                {
                    // The left and right sides are checked in separate try blocks, so a failure on
                    // one side does not skip the other.
                    res &= var.IsAllLayeredTypesValid(this.CustomKingType.CustomKingTypeLeft.Definition.Items, beamCache, mt);
                }
                catch
                {

                }
                try
                {
                    res &= var.IsAllLayeredTypesValid(this.CustomKingType.CustomKingTypeRight.Definition.Items, beamCache, mt);
                }
                catch
                {

                }

                // Fix for v1.33.2.2 and later FrameConfigurations with new header nested typed - TrimmerLayeredTypes default conection gots nested types defined
                try
                {
                    var.IsAllLayeredTypesValid(this.TrimmerLayeredTypes?.Types, beamCache, mt);
                }
                catch
                {

                }
                try
                {
                    res &= var.IsAllLayeredTypesValid(this.CustomTrimmerType.CustomTypeLeft.Definition.Items, beamCache, mt);
                }
                catch
                {

                }
                try
                {
                    res &= var.IsAllLayeredTypesValid(this.CustomTrimmerType.CustomTypeRight.Definition.Items, beamCache, mt);
                }
                catch
                {

                }
                try
                {
                    res &= var.IsAllLayeredTypesValid(this.CustomTopTrimmerType.Left.Definition.Items, beamCache, mt);
                }
                catch
                {

                }
                try
                {
                    res &= var.IsAllLayeredTypesValid(this.CustomTopTrimmerType.Right.Definition.Items, beamCache, mt);
                }
                catch
                {

                }
                try
                {
                    res &= var.IsAllLayeredTypesValid(this.CustomBottomTrimmerType.Left.Definition.Items, beamCache, mt);
                }
                catch
                {

                }
                try
                {
                    res &= var.IsAllLayeredTypesValid(this.CustomBottomTrimmerType.Right.Definition.Items, beamCache, mt);
                }
                catch
                {

                }

                try
                {
                    res &= var.IsAllLayeredTypesValid(this.TopCrippleBlock.CustomConnection.Definition.Items, beamCache, mt);
                }
                catch
                {

                }

                try
                {
                    res &= var.IsAllLayeredTypesValid(this.BottomCrippleBlock.CustomConnection.Definition.Items, beamCache, mt);
                }
                catch
                {

                }


                // Lists the connections whose items are scanned for types missing from the
                // project. Building the list dereferences CustomKingType, CustomTopTrimmerType,
                // CustomBottomTrimmerType, CustomTrimmerType and both cripple blocks, so a null
                // one throws into the outer catch and the method returns false.
                List<CustomConnectionBase> customTypes = new List<CustomConnectionBase>()
                {
                    this.CustommHeaderType,
                    this.CustommTopSupportHeaderType,
                    this.CustomSillType,

                    this.CustomKingType.CustomKingTypeLeft,

                    this.CustomTopTrimmerType.Left,
                    this.CustomBottomTrimmerType.Left,

                    this.CustomKingType.CustomKingTypeLeft,

                    this.CustomTrimmerType.CustomTypeLeft,


                    this.TopCrippleBlock.CustomConnection,
                    this.BottomCrippleBlock.CustomConnection,
                };

                // A right side is scanned only when its pair is not marked symmetrical.
                if (!this.CustomKingType.IsSymetrical)
                    customTypes.Add(this.CustomKingType.CustomKingTypeRight);

                if (!this.CustomTrimmerType.IsSymetrical)
                    customTypes.Add(this.CustomTrimmerType.CustomTypeRight);

                if (!this.CustomTopTrimmerType.IsSymetrical)
                    customTypes.Add(this.CustomTopTrimmerType.Right);

                if (!this.CustomBottomTrimmerType.IsSymetrical)
                    customTypes.Add(this.CustomBottomTrimmerType.Right);


                // Null connections, definitions or item lists are skipped, and so are items with a
                // null TypeDefinition. Each item whose type is not found is added to missingTypes
                // and, when log is true, written to the logger; these findings do not change res.
                foreach (var customType in customTypes)
                {
                    if (customType?.Definition?.Items != null)
                    {
                        foreach (var item in customType.Definition.Items)
                        {
                            if (item.TypeDefinition != null)
                                if (!item.TypeDefinition.FoundInCurrentProject)
                                {
                                    missingTypes.Add(item.TypeDefinition);
                                    if (log)
                                        Log(item.TypeDefinition, configurationPath);
                                }
                        }
                    }
                }
            }
            catch
            {
                // missingTypes keeps whatever was collected before the exception.
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Builds a message of the form 'FamilyName: TypeName' followed by the localized not-found
        /// warning. For example, family "Stud" and type "38x89" give 'Stud: 38x89' and that text.
        /// The message is logged under this GUID with the configuration path. A null type or any
        /// logger failure is ignored.
        /// </summary>
        public void Log(SerializedTypeByDepth commonTypeInfo, string configurationPath)
        {
            try
            {
                if (commonTypeInfo != null)
                {
                    string add = "'" + commonTypeInfo.TypeFamilyName + ": " + commonTypeInfo.TypeName + "' " + Ac.Mui.Localization.GetString("warningNotFoundInCurrentProject", "not found in current project.");
                    FramingMissingTypesErrorLoger.Log(commonTypeInfo, this.GUID, add, configurationPath);
                }
            }
            catch
            {

            }
        }

    }
}
