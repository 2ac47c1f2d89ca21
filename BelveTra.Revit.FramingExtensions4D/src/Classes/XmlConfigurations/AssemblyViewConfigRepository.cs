using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Repository.Common;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

namespace BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations
{
    /// <summary>
    /// The Smart Assemblies workshop configurations: one Xml file each in the workshop drawing
    /// configurations folder, where WorkShopmanagerBase.Persist writes them; or only the
    /// configuration stored on one assembly.
    /// </summary>
    public class AssemblyViewConfigRepository
    {
        private readonly string _path;
        private readonly Document _doc;

        public DefaultConfigurationNameProvider DefaultConfigInfo { get; }
        public IEnumerable<DeserializedObjectFromFile<DefaultWorkShopmanager>> Configurations { get; private set; }

        /// <summary>
        /// Reads the folder; refreshConfigValues binds each configuration to the document.
        /// </summary>
        public AssemblyViewConfigRepository(string path, Document doc, bool refreshConfigValues)
        {
            _path = path;
            _doc = doc;
            Directory.CreateDirectory(path);
            DefaultConfigInfo = DefaultConfigurationNameProvider.GetDefaultConfigInfo(path);
            ReLoad(refreshConfigValues);
        }

        public AssemblyViewConfigRepository(string path, Document doc, AssemblyViewInstanceConfig configurationInstance)
        {
            _path = path;
            _doc = doc;
            DefaultConfigInfo = new DefaultConfigurationNameProvider(path) { ConfigurationName = configurationInstance.Configuration.ConfigurationName };
            RefreshConfigValuesAfterReadFromFile(doc, false, configurationInstance.Configuration);
            Configurations = new List<DeserializedObjectFromFile<DefaultWorkShopmanager>>
            {
                new DeserializedObjectFromFile<DefaultWorkShopmanager>(configurationInstance.Configuration, null)
            };
        }

        public static AssemblyViewConfigRepository GetRepository(Document doc)
        {
            return new AssemblyViewConfigRepository(GLOBAL_PARAMETERS.GetWorkshopDrawingConfigurationPath(), doc, true);
        }

        public static DefaultWorkShopmanager GetDefaultConfig(Document doc)
        {
            return GetRepository(doc).GetDefaultConfig()?.Item;
        }

        public static DefaultWorkShopmanager GetConfigByName(Document doc, string name)
        {
            return GetRepository(doc).GetConfiguration(name);
        }

        /// <summary>
        /// Binds a configuration read from a file to the document: its Doc, the view templates of
        /// its items and the uniqueness check on their changes; addBlankItems adds an item, not
        /// created, for each view type the configuration lacks.
        /// </summary>
        public static void RefreshConfigValuesAfterReadFromFile(Document doc, bool addBlankItems, DefaultWorkShopmanager generalConfig)
        {
            if (generalConfig == null)
                return;
            generalConfig.Doc = doc;
            var viewsConfig = generalConfig.AssemblyViewsConfig ?? (generalConfig.AssemblyViewsConfig = new AssemblyViewConfig());
            if (addBlankItems)
            {
                foreach (RevitAssemblyViewType type in Enum.GetValues(typeof(RevitAssemblyViewType)))
                {
                    if (type != RevitAssemblyViewType.Invalid && viewsConfig.AssemblyViewConfigItems.All(x => x?.AssemblieViewType != type))
                        viewsConfig.AssemblyViewConfigItems.Add(new AssemblyViewConfigItem { AssemblieViewType = type });
                }
            }
            var templates = doc == null ? null : AssemblyViewConfig.InitAllViewTemplates(doc);
            foreach (var item in viewsConfig.AssemblyViewConfigItems.Where(x => x != null))
            {
                item.SetDoc(doc);
                if (templates != null)
                    item.ViewTemplate?.SetAllViewTemplates(doc, templates, item.AssemblieViewType);
                item.PropertyChanged -= generalConfig.OnItemPropertyChanged;
                item.PropertyChanged += generalConfig.OnItemPropertyChanged;
            }
        }

        /// <summary>
        /// Reads the folder again; files of other types are skipped.
        /// </summary>
        public void ReLoad(bool refreshConfigValues)
        {
            Configurations = new SerializedTypeProvider(_path).GetObjectsAndFileInfoFromPath<DefaultWorkShopmanager>(true)
                .Where(x => x?.Item != null).ToList();
            if (refreshConfigValues)
            {
                foreach (var config in Configurations)
                    RefreshConfigValuesAfterReadFromFile(_doc, false, config.Item);
            }
        }

        public List<IWorkShopmanager> GetConfigBaseInfo(Document doc, bool refreshConfigValues)
        {
            var result = new List<IWorkShopmanager>();
            foreach (var config in Configurations)
            {
                if (refreshConfigValues)
                    RefreshConfigValuesAfterReadFromFile(doc, false, config.Item);
                result.Add(config.Item);
            }
            return result;
        }

        /// <summary>
        /// The configuration named as the default, else the first one not named "-1"; null when
        /// there is none.
        /// </summary>
        public DeserializedObjectFromFile<DefaultWorkShopmanager> GetDefaultConfig()
        {
            return Configurations.FirstOrDefault(x => x.Item.ConfigurationName == DefaultConfigInfo.ConfigurationName)
                ?? Configurations.FirstOrDefault(x => x.Item.ConfigurationName != "-1");
        }

        public DefaultWorkShopmanager GetConfiguration(string name)
        {
            return Configurations.FirstOrDefault(x => x.Item.ConfigurationName == name)?.Item;
        }
    }
}
