/*
 * Stores hip/valley/ridge/girder/sleeper framing configurations as XML files and prepares them for
 * one Revit document. GetRepository creates the repository, calls Init, and then writes a default
 * configuration when none are available. As configurations are read,
 * OnAllConfigurationsWasReadFromRepository gives each one the beam types valid in the document and
 * the document reference, refreshes its stored types, and filters by frame layer.
 * HipValleyConfigVm is the serialized item; its Persist writes to the same folder that
 * GetPathToConfigs returns, so saved files are found on the next load.
 */
using BelveTra.CollectionExtensions;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.ElementUtils;
using BelveTra.Repository.Common;
using BelveTra.Repository.Repositories.Implementations;
using Castle.Core.Internal;
using System.Collections.Generic;
using System.IO;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyConfigRepository: GenericRepository<HipValleyConfigVm>
    {
        private readonly Autodesk.Revit.DB.Document _doc;
        /// <summary>
        /// Frame acts as "no filter" when configurations are read; any other value keeps only
        /// configurations of that layer.
        /// </summary>
        public FrameLayerType FrameLayerFilter;

        private HipValleyConfigRepository(Autodesk.Revit.DB.Document doc, FrameLayerType frameLayerFilter) : base(false)
        {
            FrameLayerFilter = frameLayerFilter;
            _doc = doc;
        }

        /// <summary>
        /// Returns true only when the repository was empty. In that case it saves a default
        /// configuration for FrameLayerFilter and reloads, so Configurations is no longer empty.
        /// The new default has no Doc, so UpdateTypeInfo inside Persist returns at once and the
        /// type info is written as created.
        /// </summary>
        public bool CheckIfAnyAvailable()
        {
            if (!this.Configurations.Any())
            {
                var config = GetDefaultConfigThenEmpty(FrameLayerFilter);
                config.Persist();
                ReLoad();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Init is called before the emptiness check reads Configurations. Every repository
        /// returned here therefore has at least one configuration on disk.
        /// </summary>
        public static HipValleyConfigRepository GetRepository(Autodesk.Revit.DB.Document doc, FrameLayerType frameLayerFilter)
        {
            var rep = new HipValleyConfigRepository(doc, frameLayerFilter);
            rep.Init();
            rep.CheckIfAnyAvailable();
            return rep;
        }

        /// <summary>
        /// Enriches the configurations read from disk for _doc and then applies the frame-layer
        /// filter. The try/catch covers only the enrichment, so the filter still runs if reading
        /// beam types throws.
        /// </summary>
        protected override IEnumerable<DeserializedObjectFromFile<HipValleyConfigVm>> OnAllConfigurationsWasReadFromRepository(IEnumerable<DeserializedObjectFromFile<HipValleyConfigVm>> configs)
        {
            try
            {

                // Beam types are queried once and split by roof beam role, rather than once per
                // configuration.
                var beamTypes = BeamUtils.GetValidBeamTypes(_doc, false, true, true);
                var hipTypes = HipValleyInserter.GetAvailableFamilySymbolsByRoofBeamType(beamTypes, RoofBeamType.Hip);
                var valleyTypes = HipValleyInserter.GetAvailableFamilySymbolsByRoofBeamType(beamTypes, RoofBeamType.Valley);
                var ridgeTypes = HipValleyInserter.GetAvailableFamilySymbolsByRoofBeamType(beamTypes, RoofBeamType.Ridge);
                var girderTypes = HipValleyInserter.GetAvailableFamilySymbolsByRoofBeamType(beamTypes, RoofBeamType.Girder);
                var sleeperTypes = HipValleyInserter.GetAvailableFamilySymbolsByRoofBeamType(beamTypes, RoofBeamType.Sleeper);

                var hipSerType = hipTypes.Select(x => new SerializedType(x)).ToList();
                var valleySerType = valleyTypes.Select(x => new SerializedType(x)).ToList();
                var ridgeSerType = ridgeTypes.Select(x => new SerializedType(x)).ToList();
                var girderSerType = girderTypes.Select(x => new SerializedType(x)).ToList();
                var sleeperSerType = sleeperTypes.Select(x => new SerializedType(x)).ToList();

                // Every configuration receives the same list instances, so a change to one
                // configuration's available types is seen by all of them.
                foreach(var config in configs)
                {
                    config.Item.AvailableHipTypes = hipSerType;
                    config.Item.AvailableValleyTypes = valleySerType;
                    config.Item.AvailableRidgeTypes = ridgeSerType;
                    config.Item.AvailableGirderTypes = girderSerType;
                    config.Item.AvailableSleeperTypes = sleeperSerType;

                    config.Item.Doc = _doc;

                    HipValleyTypeValidation.FindAndSetType(config.Item.HipType, beamTypes);
                    HipValleyTypeValidation.FindAndSetType(config.Item.ValleyType, beamTypes);
                    HipValleyTypeValidation.FindAndSetType(config.Item.RidgeType, beamTypes);
                    HipValleyTypeValidation.FindAndSetType(config.Item.GirderType, beamTypes);
                    HipValleyTypeValidation.FindAndSetType(config.Item.SleeperType, beamTypes);
                }

                configs.ForEachExt(x => x.Item.UpdateTypeInfo(_doc));
            }
            catch { }
            
            // Example: with FrameLayerFilter Siding, only configurations whose FrameLayerType is
            // Siding are returned; with Frame, all of them are returned, including Siding ones.
            return FrameLayerFilter switch
            {
                FrameLayerType.Frame => configs,
                _ => configs.Where(x => x.Item.FrameLayerType == FrameLayerFilter)
            };

        }

        /// <summary>
        /// Builds an unsaved default configuration. Non-Siding layers share the fixed GUID, so
        /// saving again targets the same identity. Siding gets a fresh GUID on every call and the
        /// name "Roofing Default Configuration". Because Persist names the file after
        /// ConfigurationName, the Siding default is written to "Roofing Default Configuration.xml"
        /// rather than "Default Configuration.xml".
        /// </summary>
        public static HipValleyConfigVm GetDefaultConfigThenEmpty(FrameLayerType ct)
        {
            var config = new HipValleyConfigVm
            {
                ConfigurationName = "Default Configuration",
                GUID = "CD334AC6-6967-43B7-B28C-C316ED0851D4",
                IsPedefinedConfig = true,
                FrameLayerType = ct,
            };

            if(ct == FrameLayerType.Siding)
            {
                config.GUID = System.Guid.NewGuid().ToString();
                config.ConfigurationName = "Roofing Default Configuration";
            }

            return config;
        }

        public override string GetPath()
        {
            return GetPathToConfigs();
        }

        /// <summary>
        /// Builds the path as the tool folder, then "HipValley Configurations", then
        /// GLOBAL_PARAMETERS.CONF_PREFIX. It creates the directory if it is missing and ignores any
        /// failure to create it.
        /// </summary>
        public static string GetPathToConfigs()
        {
            var path = Path.Combine(Utils.ConfigurationRepositoryPathUtils.GetFramingToolsMainToolFolder(), "HipValley Configurations");
            path = Path.Combine(path, GLOBAL_PARAMETERS.CONF_PREFIX);

            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
            }
            catch { }

            return path;
        }

    }

    /// <summary>
    /// XML-serialized hip/valley configuration. Members marked XmlIgnore (Doc, the Available*Types
    /// lists, SleepersVisibility) are not saved. The repository refills them from the open document
    /// after loading.
    /// </summary>
    public class HipValleyConfigVm : IXmlConfiguration, IConfiguration, IXmlConfigurationWithPersistance<HipValleyConfigVm>
    {
        private SerializedType _hipType = new SerializedType();
        private SerializedType _valleyType = new SerializedType();
        private SerializedType _ridgeType = new SerializedType();
        private SerializedType _girderType = new SerializedType();
        private SerializedType _sleeperType = new SerializedType();

        private bool _doubleHip;
        private bool _doubleValley;

        [System.Xml.Serialization.XmlIgnore]
        public Autodesk.Revit.DB.Document Doc;

        private List<SerializedType> _availableHipTypes = new List<SerializedType>();
        private List<SerializedType> _availableValleyTypes = new List<SerializedType>();
        private List<SerializedType> _availableRidgeTypes = new List<SerializedType>();
        private List<SerializedType> _availableGirderTypes = new List<SerializedType>();
        private List<SerializedType> _availableSleeperTypes = new List<SerializedType>();

        public string ConfigurationName { get; set; }
        public string GUID { get; set; }
        public bool IsPedefinedConfig { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public List<SerializedType> AvailableHipTypes { get => _availableHipTypes; set => _availableHipTypes = value; }
        [System.Xml.Serialization.XmlIgnore]
        public List<SerializedType> AvailableValleyTypes { get => _availableValleyTypes; set => _availableValleyTypes = value; }
        [System.Xml.Serialization.XmlIgnore]
        public List<SerializedType> AvailableRidgeTypes { get => _availableRidgeTypes; set => _availableRidgeTypes = value; }
        [System.Xml.Serialization.XmlIgnore]
        public List<SerializedType> AvailableGirderTypes { get => _availableGirderTypes; set => _availableGirderTypes = value; }
        [System.Xml.Serialization.XmlIgnore]
        public List<SerializedType> AvailableSleeperTypes { get => _availableSleeperTypes; set => _availableSleeperTypes = value; }

        public SerializedType HipType { get => _hipType; set => _hipType = value; }
        public SerializedType ValleyType { get => _valleyType; set => _valleyType = value; }
        public SerializedType RidgeType { get => _ridgeType; set => _ridgeType = value; }
        public SerializedType GirderType { get => _girderType; set => _girderType = value; }
        public SerializedType SleeperType { get => _sleeperType; set => _sleeperType = value; }
        public bool DoubleHip { get => _doubleHip; set => _doubleHip = value; }
        public bool DoubleValley { get => _doubleValley; set => _doubleValley = value; }

        [System.Xml.Serialization.XmlIgnore]
        public Visibility SleepersVisibility
        {
            // Computed on each read, so the sleeper option is hidden whenever the steel tool is
            // active.
            get => GLOBAL_STATE.IsSteelTool() ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Files without a FrameLayerType element load as Frame, which passes any filter.
        /// </summary>
        public FrameLayerType FrameLayerType { get; set; } = FrameLayerType.Frame;

        /// <summary>
        /// Refreshes type info, then writes this object as XML into the configurations folder. The
        /// file name is name + ".xml" when name is given, otherwise ConfigurationName + ".xml".
        /// Example: an empty name and ConfigurationName "Default Configuration" give "Default
        /// Configuration.xml". Saving under a name that already exists targets the same file path.
        /// </summary>
        public bool Persist(string name = "")
        {
            try
            {
                UpdateTypeInfo(Doc);
                var directoryPath = HipValleyConfigRepository.GetPathToConfigs();
                if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);

                if (string.IsNullOrWhiteSpace(name))
                    ApplicationData.SerializeXmlWithPath(this, Path.Combine(directoryPath, ConfigurationName + ".xml"));
                else
                    ApplicationData.SerializeXmlWithPath(this, Path.Combine(directoryPath, name + ".xml"));
            }
            catch { }

            return true;
        }

        /// <summary>
        /// A null document leaves all five stored types untouched. A failure on one type skips the
        /// types after it, since one catch covers the whole sequence.
        /// </summary>
        public void UpdateTypeInfo(Autodesk.Revit.DB.Document doc)
        {
            try
            {
                if (doc == null)
                    return;

                HipType.UpdateTypeInfo(doc, false);
                ValleyType.UpdateTypeInfo(doc, false);
                RidgeType.UpdateTypeInfo(doc, false);
                GirderType.UpdateTypeInfo(doc, false);
                SleeperType.UpdateTypeInfo(doc, false);
                
            }
            catch
            {

            }

        }
    }
}
