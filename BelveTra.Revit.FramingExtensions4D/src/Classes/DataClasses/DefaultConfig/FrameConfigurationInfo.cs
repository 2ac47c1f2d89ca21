/*
 * Holds a wall framing configuration on top of DefaultFrameInfo, adding an identity (GUID, name
 * and file name) and XML persistence. It saves itself to, deletes itself from, and reloads itself
 * from either the application's configs folder or the configuration repository; the static
 * USE_LIBRARY switch picks which. Loading copies the common material class onto the bracing,
 * nogging and stud settings. IsAllTypesValid matches the configured framing types against a
 * document's beam caches, first with shared stud and plate types and then material by material.
 * IsAllTypesFixed logs every type still missing, under this configuration's GUID, and reports
 * whether any remain.
 */
using BelveTra.Repository.Configuration;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Utilities.AppDomainUtils;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using System;
using System.IO;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Registers DefaultFrameInfo as a known type for XmlSerializer, so the base type can be
    /// written and read alongside this class.
    /// </summary>
    [XmlInclude(typeof(DefaultFrameInfo))]
    public class FrameConfigurationInfo : DefaultFrameInfo, IXmlConfigurationBase, IXmlConfigurationWithPersistance<FrameConfigurationInfo>
    {
        private bool _isPedefinedConfig = false;
        /// <summary>
        /// Placeholder file name, used until the constructor with a name or Persist with a name
        /// replaces it.
        /// </summary>
        private string _configurationFileName = "XXX.xml";
        private string _configurationName = "";
        /// <summary>
        /// Every new instance starts with a fresh GUID; when a file is loaded, XmlSerializer
        /// overwrites it through the public GUID setter with the stored value.
        /// </summary>
        private string _GUID = Guid.NewGuid().ToString();
        private bool _isValid = false;
        /// <summary>
        /// Static, so it is shared by all instances; when true, Persist and DeleteFile work in the
        /// repository folder instead of the app data configs folder.
        /// </summary>
        public static bool USE_LIBRARY = true;
        /// <summary>
        /// Key under which missing-type entries are written to, and cleared from, the
        /// FramingMissingTypes log.
        /// </summary>
        public string GUID
        {
            get
            {
                return _GUID;
            }
            set
            {
                SetProperty(ref _GUID, value);
            }
        }

        /// <summary>
        /// Not written to XML, so a configuration loaded by Deserialize always starts with IsValid
        /// false.
        /// </summary>
        [XmlIgnore]
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                SetProperty(ref _isValid, value);
            }
        }
        public bool IsPedefinedConfig
        {
            get { return _isPedefinedConfig; }
            set
            {
                SetProperty(ref _isPedefinedConfig , value) ;
            }
        }

        public string ConfigurationName
        {
            get { return _configurationName; }
            set
            {
                SetProperty(ref _configurationName , value);
            }
        }
        public string ConfigurationFileName
        {
            get { return _configurationFileName; }
            set
            {
                SetProperty(ref _configurationFileName , value) ;
            }
        }

        public FrameConfigurationInfo()
        { }
        /// <summary>
        /// Sets the backing fields directly rather than through the setters; the file name is
        /// derived from the name, e.g. "Walls" gives "Walls.xml", while the GUID is still newly
        /// generated.
        /// </summary>
        public FrameConfigurationInfo(string configurationName)
        {
            _configurationName = configurationName;
            _configurationFileName = configurationName + ".xml";
        }

        /// <summary>
        /// With no name, saves under the current file name. With a name, renames this configuration
        /// first and then saves. The "Select Configuration" placeholder is never written. Returns
        /// false when saving throws, and true otherwise.
        /// </summary>
        public bool Persist(string configurationName = "")
        {
            try
            {
                // An empty or whitespace-only name means save under the existing
                // ConfigurationFileName without renaming.
                if (string.IsNullOrWhiteSpace(configurationName))
                {
                    // Default target is a "configs" folder inside the application data tool
                    // folder; the repository path below replaces it when USE_LIBRARY is set.
                    string path = ApplicationData.GetFolderNameInFolder("configs", ApplicationData.GetApplicationDataAndToolFolder(), ApplicationData.FileExistsAction.ConcatenateFileName);
                    string filePath = Path.Combine(path, ConfigurationFileName);
                    if (USE_LIBRARY)
                    {
                        path = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);
                        filePath = Path.Combine(path, ConfigurationFileName);
                    }

                    // This branch keeps the current file name, so the placeholder is detected by
                    // its file name rather than by the argument.
                    if (ConfigurationFileName != "Select Configuration.xml")
                    {
                        ApplicationData.SerializeXmlWithPath(this, filePath);
                    }
                }
                else if (configurationName != "Select Configuration")
                {
                    // Renaming happens before serialization so the written XML carries the new
                    // name; no file under the previous name is removed here, and if saving then
                    // throws the object keeps the new name although false is returned.
                    ConfigurationName = configurationName;
                    ConfigurationFileName = configurationName + ".xml";
                    string path = ApplicationData.GetFolderNameInFolder("configs", ApplicationData.GetApplicationDataAndToolFolder(), ApplicationData.FileExistsAction.ConcatenateFileName);
                    string filePath = Path.Combine(path, ConfigurationFileName);
                    // Same folder choice as in the unnamed branch, recomputed for the new file
                    // name.
                    if (USE_LIBRARY)
                    {
                        path = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);
                        filePath = Path.Combine(path, ConfigurationFileName);
                    }
                    ApplicationData.SerializeXmlWithPath(this, filePath);
                }
            }
            catch
            {
                // Any exception from folder lookup or serialization ends up here, including
                // repository path failures.
                return false;
            }

            return true;
        }
        /// <summary>
        /// Removes this configuration's XML file, choosing the folder the same way Persist does
        /// (configs under the tool folder, or the repository when USE_LIBRARY is set); every
        /// exception is swallowed, so a failed delete is silent.
        /// </summary>
        public void DeleteFile()
        {
            try
            {
                string appDataToolFolder = ApplicationData.GetApplicationDataAndToolFolder();
                string filePath = Path.Combine(appDataToolFolder, "configs", ConfigurationFileName);
                if (USE_LIBRARY)
                {
                    appDataToolFolder = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);
                    filePath = Path.Combine(appDataToolFolder, ConfigurationFileName);
                }
                ApplicationData.DeleteFileByFullPath(filePath);
            }
            catch { }
        }

        /// <summary>
        /// Loads a configuration from a full path, which makes it independent of USE_LIBRARY;
        /// returns null when reading fails or the content is not a FrameConfigurationInfo.
        /// </summary>
        public static FrameConfigurationInfo Deserialize(string fullFileName)
        {
            try
            {
                var res = ApplicationData.DeserializeXmlFromPath(typeof(FrameConfigurationInfo), fullFileName, false) as FrameConfigurationInfo;
                if (res != null)
                {
                    // Loaded sub-settings may hold their own material class; this aligns them all
                    // with the common framing setting right after loading.
                    ReInitMaterialClass(res);
                }
                return res;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Each of these four getters returns the Settings objects of one nogging configuration,
        /// skipping rows without settings.
        /// </summary>
        public List<NoggingInfo> GetStandardNoggingsInfos() => GetNoggingInfos(NoggingsConfiguration);

        public List<NoggingInfo> GetVerticalNoggingsInfos() => GetNoggingInfos(VerticalNoggingsConfiguration);

        public List<NoggingInfo> GetVerticalFreeNoggingsInfos() => GetNoggingInfos(VerticalFreeNoggingsConfiguration);

        public List<NoggingInfo> GetCutOpeningNoggingsInfos() => GetNoggingInfos(CutOpeningsConfiguration);

        /// <summary>
        /// The settings of each row of the configuration; empty when it has no rows.
        /// </summary>
        private static List<NoggingInfo> GetNoggingInfos(NoggingsConfiguration configuration)
        {
            // Null-tolerant at each level: a null configuration or null row list gives a new empty
            // list, and rows that are null or have null Settings are skipped, e.g. rows [A(s1),
            // null, B(null)] give [s1].
            return configuration?.Noggings?.Where(x => x?.Settings != null).Select(x => x.Settings).ToList() ?? new List<NoggingInfo>();
        }

        /// <summary>
        /// Copies DefaultCommonFramingSettings.MaterialClass onto bracing, corner bracing, bracing
        /// group, every nogging setting and the vertical studs, in that order.
        /// </summary>
        public static void ReInitMaterialClass(FrameConfigurationInfo c)
        {
            // If any settings object in the chain is null, the exception is swallowed and every
            // assignment after it is skipped, so the vertical studs, being last, are the first to
            // be left unchanged.
            try
            {
                int matType = c.DefaultCommonFramingSettings.MaterialClass;
                c.DefaultBracingInfo.MaterialClass = matType;
                c.DefaultCornerBracingInfo.MaterialClass = matType;
                c.DefaultBracingGroupSettings.MaterialClass = matType;
                c.GetStandardNoggingsInfos().ForEach(x => x.MaterialClass = matType);
                c.GetVerticalNoggingsInfos().ForEach(x => x.MaterialClass = matType);
                c.GetVerticalFreeNoggingsInfos().ForEach(x => x.MaterialClass = matType);
                c.GetCutOpeningNoggingsInfos().ForEach(x => x.MaterialClass = matType);
                c.DefaultVerticalStudsInfo.MaterialClass = matType;
            }
            catch { }
        }

        /// <summary>
        /// Returns true when every required type is found in the project, assigning types along the
        /// way; any exception returns false.
        /// </summary>
        public bool IsAllTypesValid(Autodesk.Revit.DB.Document doc, BeamTypesCahce beamCache, BeamTypesCahce beamCacheFacebased)
        {
            try
            {
                // When studs or plates are set to use one type for all framing elements, that
                // shared type is found once and propagated; otherwise the groups are searched per
                // material further down.
                bool vertical = DefaultCommonFramingSettings.UseForAllFramingElementsStud;
                bool horizontal = DefaultCommonFramingSettings.UseForAllFramingElementsPlate;

                var typeChecker = new TypesChecker(DefaultWallFrame.Filter);
                // Holds the enum's default value, which is the first material tried when looking
                // up the shared stud and plate types.
                StructuralMaterialType materialType = new StructuralMaterialType();
                // Bracing and cut-opening types are assigned once per structural material value,
                // in enum order, before studs and plates are handled.
                foreach (StructuralMaterialType materialTypeTmp in System.Enum.GetValues(typeof(StructuralMaterialType)))
                {
                    PleaseRefactorMe(beamCache, beamCacheFacebased, materialTypeTmp);
                }



                if (vertical)
                {
                    // Tries the default material first, then each material value until a matching
                    // stud type is found.
                    var foundStudFs = FindAndSetFamilySymbol(beamCache, typeChecker, materialType, DefaultCommonFramingSettings);
                    if (foundStudFs != null)
                    {
                        // The found stud symbol is pushed into the common settings, the vertical
                        // studs and their block, every end join connection, each present ridge
                        // block, and the vertical and free vertical nogging blocks;
                        // null-conditional access lets absent ridges or noggings pass as null.
                        CheckTypeUtils.SetType(DefaultCommonFramingSettings, foundStudFs, true);
                        CheckTypeUtils.SetType(DefaultVerticalStudsInfo, foundStudFs,true);
                        CheckTypeUtils.SetType(DefaultVerticalStudsInfo.Block, foundStudFs,true);


                        foreach (var joinConfig in DefaultWallFrame.GetAllFrameEndJoinsConnectionConfigs())
                        {
                            CheckTypeUtils.SetTypeConnection(joinConfig, foundStudFs,true);
                        }

                        CheckTypeUtils.SetType(RidgeSettings?.SteppedTopPlateRidge?.Block, foundStudFs, true);
                        CheckTypeUtils.SetType(RidgeSettings?.SimpleTopPlateRidge?.Block, foundStudFs, true);
                        CheckTypeUtils.SetType(RidgeSettings?.CrippleTopPlateRidge?.Block, foundStudFs, true);

                        CheckTypeUtils.SetType(RidgeSettings?.SteppedBottomPlateRidge?.Block, foundStudFs, true);
                        CheckTypeUtils.SetType(RidgeSettings?.SimpleBottomPlateRidge?.Block, foundStudFs, true);
                        CheckTypeUtils.SetType(RidgeSettings?.CrippledBottomPlateRidge?.Block, foundStudFs, true);

                        CheckTypeUtils.SetType(RidgeSettings?.MiddleStudRidge?.Block, foundStudFs, true);

                        // After the explicit assignments, the ridge settings also go through the
                        // type checker with the default material.
                        typeChecker.FindAndSetType(RidgeSettings, beamCache, materialType);
                        VerticalNoggingsConfiguration?.Noggings?.ForEach(ns => CheckTypeUtils.SetType(ns?.Block?.Block, foundStudFs,true));
                        VerticalFreeNoggingsConfiguration?.Noggings?.ForEach(ns => CheckTypeUtils.SetType(ns?.Block?.Block, foundStudFs,true));

                    }
                }

                if (horizontal)
                {
                    // Same lookup for the shared horizontal plate type, falling back through the
                    // material values as for studs.
                    var foundPlateFs = FindAndSetFamilySymbol(beamCache, typeChecker, materialType, DefaultCommonFramingSettings.HorizontalPlatesTypeInfo);
                    if (foundPlateFs != null)
                    {
                        // The plate symbol goes to the horizontal plates type info, all plain and
                        // sloped bottom plate, bottom pad, top cover and top plate blocks, and the
                        // standard nogging blocks.
                        CheckTypeUtils.SetType(DefaultCommonFramingSettings.HorizontalPlatesTypeInfo, foundPlateFs,true);
                        CheckTypeUtils.SetType(BottomPlateSettings.Block, foundPlateFs,true);
                        CheckTypeUtils.SetType(SlopedBottomPlateSettings.Block, foundPlateFs,true);
                        CheckTypeUtils.SetType(BottomPadSettings.Block, foundPlateFs,true);
                        CheckTypeUtils.SetType(SlopedBottomPadSettings.Block, foundPlateFs,true);
                        CheckTypeUtils.SetType(TopCoverSettings.Block, foundPlateFs,true);
                        CheckTypeUtils.SetType(SlopedTopCoverSettings.Block, foundPlateFs,true);
                        CheckTypeUtils.SetType(TopPlateSettings.Block, foundPlateFs,true);
                        CheckTypeUtils.SetType(SlopedTopPlateSettings.Block, foundPlateFs,true);

                        NoggingsConfiguration?.Noggings?.ForEach(ns => CheckTypeUtils.SetType(ns?.Block?.Block, foundPlateFs,true));
                    }
                }

                // With both shared types in place there is nothing left to search, so only the
                // missing-type check is run.
                if (vertical && horizontal)
                {
                    return IsAllTypesFixed();
                }

                else
                {
                    // Filter is for wood
                    bool timber = FindAllAssignAllTypes(beamCache, StructuralMaterialType.Wood, !vertical, !horizontal);
                    if (!timber)
                    {
                        // continue for steel
                        if (FindAllAssignAllTypes(beamCache, StructuralMaterialType.Steel, !vertical, !horizontal))
                        {
                            return true;
                        }

                        // continue for precast concrete
                        if (FindAllAssignAllTypes(beamCache, StructuralMaterialType.PrecastConcrete, !vertical, !horizontal))
                        {
                            return true;
                        }

                        // continue for everything else
                        if (FindAllAssignAllTypes(beamCache, StructuralMaterialType.Undefined, !vertical, !horizontal))
                        {
                            return true;
                        }
                    }

                    // Here timber is true when the wood pass fixed all types, or false when all
                    // four material passes failed.
                    return timber;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns the first symbol found for commonTypeInfo, trying the given material and then
        /// each StructuralMaterialType value in enum order; returns null when no material yields
        /// one.
        /// </summary>
        private Autodesk.Revit.DB.FamilySymbol FindAndSetFamilySymbol(BeamTypesCahce beamCache, TypesChecker typeChecker, StructuralMaterialType materialType, CommonTypeInfoBase commonTypeInfo)
        {
            var foundStudFs = typeChecker.FindAndSetType(beamCache, materialType, commonTypeInfo,true);
            if (foundStudFs == null)
            {
                foreach (StructuralMaterialType mt in System.Enum.GetValues(typeof(StructuralMaterialType)))
                {
                    foundStudFs = typeChecker.FindAndSetType(beamCache, mt, commonTypeInfo,true);
                    if (foundStudFs != null)
                    {
                        break;
                    }
                }
            }
            return foundStudFs;
        }

        /// <summary>
        /// Assigns cut-opening, bracing, corner bracing and bracing group types for one material
        /// using a new TypesChecker with the wall frame filter; the beamCacheFacebased argument is
        /// passed in but not read here.
        /// </summary>
        private void PleaseRefactorMe(BeamTypesCahce beamCache, BeamTypesCahce beamCacheFacebased, StructuralMaterialType materialType)
        {
            var typeChecker = new TypesChecker(DefaultWallFrame.Filter);
            typeChecker.FindAndSetType(beamCache,materialType, DefaultCutOpeningsInfo,true);
            CutOpeningsConfiguration?.Noggings?.ForEach(ns => typeChecker.FindAndSetType(ns?.Block?.Block, beamCache, materialType));
            typeChecker.FindAndSetType(beamCache, materialType, DefaultBracingInfo,true);
            typeChecker.FindAndSetType(beamCache, materialType, DefaultCornerBracingInfo,true);
            typeChecker.FindAndSetType(beamCache, materialType, DefaultBracingGroupSettings,true);
            // Only this call is shielded, so an exception here does not propagate to
            // IsAllTypesValid, where it would end the whole check with false.
            try { typeChecker.FindAndSetType(beamCache, materialType, DefaultBracingGroupSettings.HorizontalType,true); }
            catch { }
        }

        /// <summary>
        /// Searches types for one material in the requested groups and then reports whether the
        /// whole configuration is fixed; any exception outside the inner guards returns false.
        /// </summary>
        private bool FindAllAssignAllTypes(BeamTypesCahce beamCache, StructuralMaterialType materialType, bool vertical = true, bool horizontal = true)
        {
            try
            {
                var typeChecker = new TypesChecker(DefaultWallFrame.Filter);
                if (horizontal)
                {
                    try
                    {
                        // A failure on the horizontal plate type is ignored so the plate and
                        // nogging blocks below are still searched.
                        typeChecker.FindAndSetType(beamCache, materialType, DefaultCommonFramingSettings.HorizontalPlatesTypeInfo,true);
                    }
                    catch { }

                    typeChecker.FindAndSetType(BottomPlateSettings.Block, beamCache, materialType);
                    typeChecker.FindAndSetType(SlopedBottomPlateSettings.Block, beamCache, materialType);
                    typeChecker.FindAndSetType(BottomPadSettings.Block, beamCache, materialType);
                    typeChecker.FindAndSetType(SlopedBottomPadSettings.Block, beamCache, materialType);
                    typeChecker.FindAndSetType(TopPlateSettings.Block, beamCache, materialType);
                    typeChecker.FindAndSetType(SlopedTopPlateSettings.Block, beamCache, materialType);
                    typeChecker.FindAndSetType(TopCoverSettings.Block, beamCache, materialType);
                    typeChecker.FindAndSetType(SlopedTopCoverSettings.Block, beamCache, materialType);

                    // Standard noggings belong to the horizontal group; vertical, free vertical
                    // and cut-opening noggings are handled in the vertical group.
                    NoggingsConfiguration?.Noggings?.ForEach(ns => typeChecker.FindAndSetType(ns?.Block?.Block, beamCache, materialType));
                }
                if (vertical)
                {
                    typeChecker.FindAndSetType(beamCache, materialType, DefaultCommonFramingSettings,true);

                    VerticalNoggingsConfiguration?.Noggings?.ForEach(ns => typeChecker.FindAndSetType(ns?.Block?.Block, beamCache, materialType));
                    VerticalFreeNoggingsConfiguration?.Noggings?.ForEach(ns => typeChecker.FindAndSetType(ns?.Block?.Block, beamCache, materialType));
                    CutOpeningsConfiguration?.Noggings?.ForEach(ns => typeChecker.FindAndSetType(ns?.Block?.Block, beamCache, materialType));

                    typeChecker.FindAndSetType(beamCache, materialType, DefaultVerticalStudsInfo, true);
                    typeChecker.FindAndSetType(DefaultVerticalStudsInfo.Block, beamCache, materialType);

                    // Each end join connection config is resolved in the context of this
                    // configuration.
                    foreach (var joinConfig in DefaultWallFrame.GetAllFrameEndJoinsConnectionConfigs())
                    {
                        typeChecker.FindAndSetType(this, joinConfig, beamCache, materialType);
                    }

                    typeChecker.FindAndSetType(RidgeSettings, beamCache, materialType);

                    // Bracings are searched only with the vertical group here, with false as the
                    // last argument, unlike the true used in PleaseRefactorMe.
                    typeChecker.FindAndSetType(beamCache, materialType, DefaultBracingInfo, false);
                    typeChecker.FindAndSetType(beamCache, materialType, DefaultCornerBracingInfo, false);
                    try { typeChecker.FindAndSetType(beamCache, materialType, DefaultBracingGroupSettings.HorizontalType, false); }
                    catch { }
                    typeChecker.FindAndSetType(beamCache, materialType, DefaultBracingGroupSettings, false);
                }

                // The check covers every group, not just the ones searched in this call, so types
                // set earlier by IsAllTypesValid also have to be found.
                return IsAllTypesFixed();
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Collects every type reference the frame uses, logs all that are not found in the current
        /// project, then returns false if any is missing.
        /// </summary>
        private bool IsAllTypesFixed()
        {
            List<CommonTypeInfoBase> commons = new List<CommonTypeInfoBase>()
            { DefaultCommonFramingSettings, DefaultCommonFramingSettings.HorizontalPlatesTypeInfo, DefaultBracingInfo, DefaultCornerBracingInfo, DefaultBracingGroupSettings };

            // End join types whose connections are checked; in floor or roof mode only F and FTS
            // are checked and the T join is skipped.
            List<WallJoinType> endJoinsKeys = new List<WallJoinType>()
            { WallJoinType.L, WallJoinType.LI, WallJoinType.V, WallJoinType.VFE, WallJoinType.VFI, WallJoinType.VI, WallJoinType.F, WallJoinType.FTS, WallJoinType.FLI, WallJoinType.FLE, WallJoinType.FE, WallJoinType.FS, WallJoinType.FTI };

            if (GLOBAL_STATE.IsFloorRoof())
            {
                endJoinsKeys = new List<WallJoinType>()
                { WallJoinType.F, WallJoinType.FTS };
            }

            List<RotatableConnectionBase> connectionConfigs = new List<RotatableConnectionBase>();

            foreach (var key in endJoinsKeys)
            {
                var connectionConfig = EndFrameSegment.PickConnectionConfigFromDefaultConfiguration(DefaultWallFrame, key);
                if (connectionConfig != null)
                {
                    // Only joins configured as custom contribute their connection items to the
                    // check.
                    if (DefaultWallFrame.GetFrameEndType(key).IsCustomJoin())
                        connectionConfigs.Add(connectionConfig);
                }
            }
            if (!GLOBAL_STATE.IsFloorRoof())
            {
                if (DefaultWallFrame.TJoinType.IsCustomJoin())
                    connectionConfigs.Add(DefaultWallFrame.TConnectionConfig);
            }

            // Custom connection blocks whose definition items each reference a type; ridge,
            // vertical stud and nogging blocks are added only when present.
            var customJoins = new List<CustomConnectionBase>();
            if (RidgeSettings?.SteppedTopPlateRidge?.Block != null) customJoins.Add(RidgeSettings.SteppedTopPlateRidge.Block);
            if (RidgeSettings?.SimpleTopPlateRidge?.Block != null) customJoins.Add(RidgeSettings.SimpleTopPlateRidge.Block);
            if (RidgeSettings?.CrippleTopPlateRidge?.Block != null) customJoins.Add(RidgeSettings.CrippleTopPlateRidge.Block);

            if (RidgeSettings?.SteppedBottomPlateRidge?.Block != null) customJoins.Add(RidgeSettings.SteppedBottomPlateRidge.Block);
            if (RidgeSettings?.SimpleBottomPlateRidge?.Block != null) customJoins.Add(RidgeSettings.SimpleBottomPlateRidge.Block);
            if (RidgeSettings?.CrippledBottomPlateRidge?.Block != null) customJoins.Add(RidgeSettings.CrippledBottomPlateRidge.Block);

            if (RidgeSettings?.MiddleStudRidge?.Block != null) customJoins.Add(RidgeSettings.MiddleStudRidge.Block);


            if (DefaultVerticalStudsInfo.Block != null) customJoins.Add(DefaultVerticalStudsInfo.Block);
            customJoins.AddRange(NoggingsConfiguration?.Noggings?.Where(x => x.Block?.Block != null).Select(x => x.Block.Block) ?? Enumerable.Empty<CustomConnectionBase>());
            customJoins.AddRange(VerticalNoggingsConfiguration?.Noggings?.Where(x => x.Block?.Block != null).Select(x => x.Block.Block) ?? Enumerable.Empty<CustomConnectionBase>());
            customJoins.AddRange(VerticalFreeNoggingsConfiguration?.Noggings?.Where(x => x.Block?.Block != null).Select(x => x.Block.Block) ?? Enumerable.Empty<CustomConnectionBase>());
            // The eight plate, pad and cover blocks are added without a null check; the loops
            // below skip null entries through the null-conditional access.
            customJoins.Add(BottomPlateSettings.Block);
            customJoins.Add(SlopedBottomPlateSettings.Block);
            customJoins.Add(BottomPadSettings.Block);
            customJoins.Add(SlopedBottomPadSettings.Block);
            customJoins.Add(TopPlateSettings.Block);
            customJoins.Add(SlopedTopPlateSettings.Block);
            customJoins.Add(TopCoverSettings.Block);
            customJoins.Add(SlopedTopCoverSettings.Block);

            try
            {
                // Clears earlier entries for this GUID first, so repeated checks replace this
                // configuration's log rather than adding duplicates.
                Forms.FramingMissingTypes.FramingMissingTypesErrorLoger.LogItems.RemoveAll(x => x.FramingUid == GUID);
            }
            catch { }

            // Logging runs as a complete pass before any early return, so the log lists every
            // missing type even though the checks below stop at the first one.
            foreach (var commaonType in commons)
            {
                if (!commaonType.IsTypeFoundInCurrentProject)
                    Log(commaonType);
            }

            foreach (var rotatableConnectionBase in connectionConfigs)
            {
                if (rotatableConnectionBase?.CustomConnection?.Definition?.Items != null)
                {
                    // Items without a TypeDefinition are skipped here and in every later loop, so
                    // they never count as missing.
                    foreach (CustomJoinItemWithType item in rotatableConnectionBase.CustomConnection.Definition.Items)
                        if (item.TypeDefinition != null && !item.TypeDefinition.FoundInCurrentProject)
                            Log(item.TypeDefinition);
                }
            }
            foreach (var customJoin in customJoins)
            {
                if (customJoin?.Definition?.Items != null)
                {
                    foreach (CustomJoinItemWithType item in customJoin.Definition.Items)
                        if (item.TypeDefinition != null && !item.TypeDefinition.FoundInCurrentProject)
                            Log(item.TypeDefinition);
                }
            }

            // Null common settings are skipped in this pass.
            foreach (var ct in commons)
            {
                if (ct != null)
                {
                    if (!ct.IsTypeFoundInCurrentProject)
                    {
                        return false;
                    }
                }
            }
            foreach (var rotatableConnectionBase in connectionConfigs)
            {
                if (rotatableConnectionBase?.CustomConnection?.Definition?.Items != null)
                {
                    foreach (CustomJoinItemWithType item in rotatableConnectionBase.CustomConnection.Definition.Items)
                        if (item.TypeDefinition != null && !item.TypeDefinition.FoundInCurrentProject)
                            return false;
                }
            }
            foreach (var customJoin in customJoins)
            {
                if (customJoin?.Definition?.Items != null)
                {
                    foreach (CustomJoinItemWithType item in customJoin.Definition.Items)
                        if (item.TypeDefinition != null && !item.TypeDefinition.FoundInCurrentProject)
                            return false;
                }
            }

            // Reached only when no common type, custom join item or block item is missing.
            return true;
        }

        /// <summary>
        /// Writes a warning of the form "'Family: Type' " followed by the localized text, e.g.
        /// "'Lumber: 45x95' not found in current project." with the fallback string; null input and
        /// logging errors are ignored.
        /// </summary>
        public void Log(CommonTypeInfoBase commonTypeInfo)
        {
            try
            {
                if (commonTypeInfo != null)
                {
                    string warn = "'" + commonTypeInfo.TypeFamilyName + ": " + commonTypeInfo.TypeName + "' " + Ac.Mui.Localization.GetString("warningNotFoundInCurrentProject", "not found in current project.");
                    Forms.FramingMissingTypes.FramingMissingTypesErrorLoger.Log(commonTypeInfo, GUID,warn);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same warning for a layered type definition, logged through the overload that takes an
        /// extra empty string argument.
        /// </summary>
        public void Log(OpeningModel.Configurations.LayeredTypes.SerializedTypeByDepth commonTypeInfo)
        {
            try
            {
                if (commonTypeInfo != null)
                {
                    string warn = "'" + commonTypeInfo.TypeFamilyName + ": " + commonTypeInfo.TypeName + "' " + Ac.Mui.Localization.GetString("warningNotFoundInCurrentProject", "not found in current project.");
                    Forms.FramingMissingTypes.FramingMissingTypesErrorLoger.Log(commonTypeInfo, GUID, warn, "");
                }
            }
            catch { }
        }
    }
}
