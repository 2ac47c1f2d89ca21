/*
 * Holds the settings for a window-to-window or door-to-window joined opening (trimmers, bottom
 * trimmer, cripples) and stores them as XML files in a folder derived from a
 * FrameConfigurationData. GetPath resolves that folder from the parent configuration name, the
 * join type and the bearing type, and Persist writes the instance there, optionally reading it
 * back. InitAndPersistWhenEmpty builds a predefined default filled with the default stud type and
 * writes it. IsAllOpeningTypesValid checks the referenced framing types against the project,
 * collects the missing ones and reports each through Log, keyed by GUID. ConvertFrom builds a
 * one-sided configuration from a single custom trimmer, and OpeningOpeningJoinTypeUtils supplies
 * the captions used in default names.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel
{
    using Ac.Mui;
    using BelveTra.CollectionExtensions;
    using BelveTra.Repository.Common;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
    using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
    using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
    using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
    using BelveTra.Utilities.AppDomainUtils;
    using BelveTra.WorkshopDrawings;
    using Autodesk.Revit.DB.Structure;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Written and read with ApplicationData's XML helpers, and IsValid is marked XmlIgnore, so
    /// public read/write properties and public fields make up the stored format; renaming one
    /// changes what is written to and expected from the file.
    /// </summary>
    public class JoinedOpeningConfig : IXmlConfigurationBaseWithConfigurationData<JoinedOpeningConfig>
    {
        public JoinedTrimmer Trimmer { get; set; } = new JoinedTrimmer();

        public JoinedBottomTrimmer BottomTrimmer { get; set; } = new JoinedBottomTrimmer();

        public JoinedCrippleSettings CrippleSettings { get; set; } = new JoinedCrippleSettings();

        /// <summary>
        /// These are public fields rather than properties; XmlSerializer still writes them, so they
        /// are stored with the rest of the configuration.
        /// </summary>
        public bool IsPreassembled;
        public bool IsOpeningElementsPreassembled;

        /// <summary>
        /// Each new instance starts with a fresh GUID, and a loaded instance takes the stored value
        /// through the GUID setter; the value identifies this configuration in repository lookups
        /// and in FramingMissingTypesErrorLoger entries.
        /// </summary>
        private string _guid = System.Guid.NewGuid().ToString();

        public string GUID
        {
            get { return _guid; }
            set { _guid = value; }
        }

        private OpeningOpeningJoinType _joinType = OpeningOpeningJoinType.WindowToWindow;
        private StructuralMaterialType _meterialType = StructuralMaterialType.Wood;
        public string ConfigurationName { get; set; }
        public bool IsPedefinedConfig { get; set; }

        /// <summary>
        /// Persists xml config.
        /// </summary>
        /// <param name="name"></param>
        public void Persist(string name = "")
        {
        }

        /// <summary>
        /// Persists the specified configuration data.
        /// </summary>
        /// <param name="confData">The configuration data.</param>
        /// <param name="name">The name.</param>
        /// <param name="getPerisitedItemBack">if set to <c>true</c> [get perisited item back].</param>
        /// <returns></returns>
        public JoinedOpeningConfig Persist(FrameConfigurationData confData, string name = "", bool getPerisitedItemBack = false)
        {
            // Any exception returns null. A successful write returns this instance when
            // getPerisitedItemBack is false.
            try
            {
                // GetPath with true already creates the folder; the check below only creates it if
                // it is still absent.
                var path = GetPath(confData, true);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                string pathToFile;

                // A blank name falls back to ConfigurationName, so a configuration saved without a
                // name is written as "<ConfigurationName>.xml" in the resolved folder.
                if (string.IsNullOrWhiteSpace(name))
                {
                    pathToFile = System.IO.Path.Combine(path, ConfigurationName + ".xml");

                    ApplicationData.SerializeXmlWithPath(this, pathToFile);
                }
                else
                {
                    pathToFile = System.IO.Path.Combine(path, name + ".xml");

                    ApplicationData.SerializeXmlWithPath(this, pathToFile);
                }

                // Returns a separate instance read back from the file just written, not this one;
                // a failed read yields null through the as-cast or the catch.
                if (getPerisitedItemBack)
                {
                    return
                        ApplicationData.DeserializeXmlFromPath(typeof(JoinedOpeningConfig), pathToFile, false) as
                            JoinedOpeningConfig;
                }

                return this;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Not written to XML, so after loading it holds false until code sets it.
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get; set; }

        public StructuralMaterialType MeterialType
        {
            get
            {
                return _meterialType;
            }
            set
            {
                _meterialType = value;
            }
        }

        public OpeningOpeningJoinType JoinType
        {
            get { return _joinType; }
            set { _joinType = value; }
        }

        /// <summary>
        /// Same check for callers that do not need the missing list; log stays at its default of
        /// true, so missing types are still reported.
        /// </summary>
        public bool IsAllOpeningTypesValid(StructuralMaterialType materialType,
            BeamTypesCahce beamCache,
            CommonControls.Filtering.Implementations.Persistance.TypesFilter typeFilter)
        {
            List<SerializedTypeByDepth> missingTypes;
            return IsAllOpeningTypesValid(materialType, beamCache, typeFilter, out missingTypes);
        }

        /// <summary>
        /// Returns false only when one of the bottom-trimmer or custom-trimmer checks combined into
        /// isValid reports false; the four layered Trimmer checks and the main trimmer check do not
        /// change the result. Missing types are added to missingTypes either way, and each part
        /// sits in its own try, so a failure skips only that part.
        /// </summary>
        public bool IsAllOpeningTypesValid(StructuralMaterialType materialType,
            BeamTypesCahce beamCache,
            CommonControls.Filtering.Implementations.Persistance.TypesFilter typeFilter,
            out List<SerializedTypeByDepth> missingTypes, bool log = true)
        {
            bool isValid = true;
            
            missingTypes = new List<SerializedTypeByDepth>();

            try
            {
                try
                {
                    // Earlier log entries for this configuration are cleared first, so repeated
                    // validation does not stack duplicate warnings under the same GUID.
                    FramingMissingTypesErrorLoger.LogItems.RemoveAll(x => x.FramingUid == this.GUID);
                }
                catch { }

                var typesChecker = new TypesChecker(typeFilter);

                typesChecker.IsAllLayeredTypesValid(Trimmer.Left.Types, beamCache, materialType);
                typesChecker.IsAllLayeredTypesValid(Trimmer.Center.Types, beamCache, materialType);
                typesChecker.IsAllLayeredTypesValid(Trimmer.Right.Types, beamCache, materialType);
                typesChecker.IsAllLayeredTypesValid(Trimmer.CenterRotated.Types, beamCache, materialType);

                try
                {
                    isValid &=
                        typesChecker.IsAllLayeredTypesValid(
                            BottomTrimmer.DoublePositionJoin.Block.Definition.Items, beamCache, materialType);
                }
                catch { }

                try
                {
                    // Custom trimmers are checked with the link-with-configuration option turned
                    // off.
                    bool enableLinkWithConfiguration = false;
                    isValid &= typesChecker.IsAllLayeredTypesValid(Trimmer.LeftCustom, beamCache, materialType, enableLinkWithConfiguration);
                    isValid &= typesChecker.IsAllLayeredTypesValid(Trimmer.RightCustom, beamCache, materialType, enableLinkWithConfiguration);
                    isValid &= typesChecker.IsAllLayeredTypesValid(Trimmer.CenterCustom, beamCache, materialType, enableLinkWithConfiguration);
                    isValid &= typesChecker.IsAllLayeredTypesValid(Trimmer.CenterCustomRotated, beamCache, materialType, enableLinkWithConfiguration);
                }
                catch { }
                
                try
                {
                    // The main trimmer type is wrapped in a one-item list to pass it through the
                    // layered checker; its FoundInCurrentProject flag is read right after.
                    typesChecker.IsAllLayeredTypesValid(
                        new List<SerializedTypeByDepth>()
                            {
                                this.Trimmer.MainTrimmerType,
                            }, beamCache, materialType);

                    if (!this.Trimmer.MainTrimmerType.FoundInCurrentProject)
                    {
                        missingTypes.Add(this.Trimmer.MainTrimmerType);

                        if (log)
                        {
                            this.Log(this.Trimmer.MainTrimmerType);
                        }
                    }
                }
                catch { }

                // Only CustomTypeLeft of each custom trimmer is scanned for missing types; each
                // trimmer has its own try, so one broken definition does not stop the others.
                var customTrimmerTypes = new List<CustomTrimmerType>() { Trimmer.LeftCustom, Trimmer.RightCustom, Trimmer.CenterCustom, Trimmer.CenterCustomRotated };
                
                foreach (var framingTrimmerType in customTrimmerTypes)
                {
                    try
                    {
                        if (null != framingTrimmerType?.CustomTypeLeft?.Definition?.Items)
                        {
                            foreach (var item in framingTrimmerType.CustomTypeLeft.Definition.Items)
                            {
                                if (null != item.TypeDefinition && !item.TypeDefinition.FoundInCurrentProject)
                                {
                                    missingTypes.Add(item.TypeDefinition);

                                    if (log)
                                    {
                                        Log(item.TypeDefinition);
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

                try
                {
                    // If any link in this null-conditional chain is null, foreach throws on the
                    // null sequence and the catch ends the scan; entries already added stay in
                    // missingTypes.
                    foreach (var item in BottomTrimmer?.DoublePositionJoin?.Block?.Definition?.Items)
                    {
                        if (null != item.TypeDefinition && !item.TypeDefinition.FoundInCurrentProject)
                        {
                            missingTypes.Add(item.TypeDefinition);

                            if (log)
                            {
                                Log(item.TypeDefinition);
                            }
                        }
                    }
                }
                catch { }
            }
            catch { }
            return isValid;
        }

        /// <summary>
        /// Builds a caption such as "'Family: Type' not found in current project." (the English
        /// fallback of the localized text) and files it under this configuration's GUID; null input
        /// is ignored.
        /// </summary>
        public void Log(SerializedType commonTypeInfo)
        {
            try
            {
                if (null != commonTypeInfo)
                {
                    string caption = "'" + commonTypeInfo.TypeFamilyName + ": " + commonTypeInfo.TypeName + "' " + Localization.GetString("warningNotFoundInCurrentProject", "not found in current project.");
                    FramingMissingTypesErrorLoger.Log(commonTypeInfo, this.GUID, caption);
                }
            }
            catch { }
        }

        /// <summary>
        /// When ConfigurationGUID is set, the name of the matching configuration in
        /// WallPlusConfigRepository wins over confData.ConfigurationName; if nothing matches, First
        /// throws and the catch keeps confData.ConfigurationName.
        /// </summary>
        public static string GetPath(FrameConfigurationData confData, bool createDirectoryIfNotExists = true)
        {
            string configurationName = confData.ConfigurationName;
            try
            {
                if (!string.IsNullOrWhiteSpace(confData.ConfigurationGUID))
                    configurationName = WallPlusConfigRepository.GetConfigurationsRepository().Configurations.First(x => x.Item.GUID == confData.ConfigurationGUID).Item.ConfigurationName;
            }
            catch { }
            var path = GetPath(configurationName, confData, createDirectoryIfNotExists);
            return path;
        }

        /// <summary>
        /// Example: name "A", NonBearing and DoorToWindow give &lt;framing configurations
        /// root&gt;/A/DoorWindowJoins/Non-bearing Walls; any other join type, WindowToWindow
        /// included, goes to WindowWindowJoins, and any bearing type other than NonBearing goes to
        /// "Bearing Walls".
        /// </summary>
        private static string GetPath(string configurationName, FrameConfigurationData confData, bool createDirectoryIfNotExists = true)
        {
            var path = System.IO.Path.Combine(ConfigurationRepositoryPathUtils.GetPathToFramingConfigurations(), configurationName);

            string subdir = "Bearing Walls";

            if (confData.BearingTypeOf == BearingType.NonBearing)
            {
                subdir = "Non-bearing Walls";
            }
            if (confData.OpeningToOpeningJoinType == OpeningOpeningJoinType.DoorToWindow)
            {
                path = System.IO.Path.Combine(path, "DoorWindowJoins");
            }
            else
            {
                path = System.IO.Path.Combine(path, "WindowWindowJoins");
            }

            string pathWPConfig = System.IO.Path.Combine(path, subdir);

            if (!Directory.Exists(pathWPConfig))
            {
                if (createDirectoryIfNotExists)
                {
                    Directory.CreateDirectory(pathWPConfig);
                }
            }
            return pathWPConfig;
        }

        /// <summary>
        /// Builds a new configuration whose left and right custom trimmers both come from
        /// customTrimmerType, with cripple settings assigned from orgConfig; the side named by left
        /// then gets its own copy with beam counts cleared by NulifyBeamCount.
        /// </summary>
        internal static JoinedOpeningConfig ConvertFrom(CustomTrimmerType customTrimmerType, JoinedOpeningConfig orgConfig, bool left)
        {
            JoinedOpeningConfig res = new JoinedOpeningConfig();

            try
            {
                res.Trimmer = new JoinedTrimmer();
                res.Trimmer.LeftCustom = customTrimmerType;
                res.Trimmer.RightCustom = customTrimmerType;
                res.CrippleSettings = orgConfig.CrippleSettings;

                // For the right side, the copy's left custom type is replaced by its right custom
                // type, so both slots describe the right-hand definition; if copying throws, both
                // slots keep customTrimmerType itself.
                if (!left)
                {
                    try
                    {
                        var cloned = ObjectCopier.CloneXML<CustomTrimmerType>(customTrimmerType);
                        cloned.CustomTypeLeft = cloned.CustomTypeRight;
                        res.Trimmer.LeftCustom = cloned;
                        res.Trimmer.RightCustom = cloned;
                    }
                    catch { }
                }

                // Trace for left = true: LeftCustom becomes a fresh copy with cleared beam counts
                // while RightCustom stays customTrimmerType itself. For left = false: LeftCustom
                // keeps the swapped copy and RightCustom is replaced by a fresh, unswapped copy
                // with cleared beam counts.
                try
                {
                    if (left)
                    {
                        res.Trimmer.LeftCustom = ObjectCopier.CloneXML<CustomTrimmerType>(customTrimmerType);
                        res.Trimmer.LeftCustom.NulifyBeamCount();
                    }
                    else
                    {
                        res.Trimmer.RightCustom = ObjectCopier.CloneXML<CustomTrimmerType>(customTrimmerType);
                        res.Trimmer.RightCustom.NulifyBeamCount();
                    }
                }
                catch { }
            }
            catch { }
            // Failures inside the try leave res partly filled rather than returning null.
            return res;
        }

        /// <summary>
        /// Initializes the and persist when empty.
        /// </summary>
        /// <param name="framingConfig">The framing configuration.</param>
        /// <param name="confData">The configuration data.</param>
        /// <param name="mt">The mt.</param>
        /// <returns></returns>
        internal static JoinedOpeningConfig InitAndPersistWhenEmpty(FrameConfigurationInfo framingConfig, FrameConfigurationData confData, StructuralMaterialType mt)
        {
            try
            {
                // Creates a predefined default with the join type from confData, material mt, and
                // a name such as "<prefix>_Window - Window Join <bearing caption> Framing" for
                // WindowToWindow. Every layered trimmer and bottom trimmer entry gets zero stud
                // counts plus the default vertical stud family, type, UID and core-data flag from
                // framingConfig.
                JoinedOpeningConfig res = new JoinedOpeningConfig();
                res.JoinType = confData.OpeningToOpeningJoinType;
                res.MeterialType = mt;
                res.IsPedefinedConfig = true;

                res.ConfigurationName = GLOBAL_PARAMETERS.CONF_PREFIX_SHORT + "_" + OpeningOpeningJoinTypeUtils.GetCaption(confData.OpeningToOpeningJoinType)
                    + " " + BearingTypeUtilities.GetCaption(confData.BearingTypeOf) + " Framing";

                System.Action<SerializedTypeByDepthAndCount> pick = x =>
                {
                    x.StudCount = 0;
                    x.StudCountRight = 0;
                    x.TypeFamilyName = framingConfig.DefaultVerticalStudsInfo.TypeFamilyName;
                    x.TypeName = framingConfig.DefaultVerticalStudsInfo.TypeName;
                    x.TypeUID = framingConfig.DefaultVerticalStudsInfo.TypeUID;
                    x.IsDepthDefinedByExternalSources = framingConfig.DefaultVerticalStudsInfo.UseCoreData;
                };

                res.Trimmer.Left.Types.ForEach(pick);
                res.Trimmer.Center.Types.ForEach(pick);
                res.Trimmer.Right.Types.ForEach(pick);
                res.Trimmer.CenterRotated.Types.ForEach(pick);

                // The left custom trimmer is reset to an empty CustomTrimmerType; the other custom
                // trimmers keep whatever JoinedTrimmer sets.
                res.Trimmer.LeftCustom = new CustomTrimmerType();

                res.BottomTrimmer.LeftLayeredTypes.Types.ForEach(pick);
                res.BottomTrimmer.RightLayeredTypes.Types.ForEach(pick);

                // Persist catches its own errors and its result is not checked, so res is returned
                // even if nothing was written; the file is named after ConfigurationName.
                res.Persist(confData);
                return res;
            }

            catch { }
            // Null here means an exception was thrown while building the default, for example a
            // null framingConfig.DefaultVerticalStudsInfo.
            return null;
        }

    }

   

}
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel
{
    /// <summary>
    /// Maps join types to the display captions used in default configuration names; DoorToWindow is
    /// labelled "Window - Door Join", and any other value apart from WindowToWindow gives an empty
    /// string.
    /// </summary>
    public static class OpeningOpeningJoinTypeUtils
    {
        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <param name="enu">The enu.</param>
        /// <returns></returns>
        public static string GetCaption(OpeningOpeningJoinType enu)
        {
            if (enu == OpeningOpeningJoinType.WindowToWindow) { return "Window - Window Join"; }
            if (enu == OpeningOpeningJoinType.DoorToWindow) { return "Window - Door Join"; }
            return "";
        }
        /// <summary>
        /// Determines whether [is valid opening join type] [the specified enu].
        /// </summary>
        /// <param name="enu">The enu.</param>
        /// <returns></returns>
        public static bool IsValidOpeningJoinType(OpeningOpeningJoinType enu)
        {
            // Only Invalid is rejected; every other value counts as valid.
            return enu != OpeningOpeningJoinType.Invalid;
        }
    }


}
