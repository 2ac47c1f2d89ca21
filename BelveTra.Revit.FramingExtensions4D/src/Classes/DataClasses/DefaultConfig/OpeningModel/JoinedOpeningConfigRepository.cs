/*
 * XML-backed repository of joined-opening configurations, filtered by join type and validated
 * against a material. GetRepository is the usual entry point: it builds the repository on
 * JoinedOpeningConfig.GetPath and sets the material, beam cache and join type. Only then does it
 * call ReLoad, because AfterReload reads these fields to filter the list, recompute IsValid and
 * notify CustomConnectionLinkToConfiguration for every remaining configuration.
 */
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Linq;


namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel
{
    public class JoinedOpeningConfigRepository<T> : LayeredConfigs.XmlConfigurationRepositoryBase<T> where T : JoinedOpeningConfig
    {
        public StructuralMaterialType CurrentMaterialType = StructuralMaterialType.Undefined;
        public OpeningOpeningJoinType CurrentJoinType = OpeningOpeningJoinType.WindowToWindow;

        /// <summary>
        /// GetRepository replaces this default with the caller's shared cache.
        /// </summary>
        public BeamTypesCahce GlobalBeams = new BeamTypesCahce();

        public JoinedOpeningConfigRepository(string path, bool createDirecotryIfNotExists = true) : base(path, createDirecotryIfNotExists)
        {

        }

        public void LoadDefaultConfigIfNoConfiguraionsFound()
        {
        }


        public override void AfterReload()
        {
            try
            {
                // Where is deferred and reads CurrentJoinType from this instance, so the filter
                // applies whatever join type is current each time Configurations is enumerated.
                Configurations = Configurations.ToList().Where(x => x.Item.JoinType == CurrentJoinType);
            }
            catch { }

            try
            {
                foreach (DeserializedObjectFromFile<T> conf in Configurations)
                {
                    // For other material types, for example Undefined, IsValid is left as
                    // deserialized. The link notification below still runs for each configuration.
                    if (CurrentMaterialType == StructuralMaterialType.Wood || CurrentMaterialType == StructuralMaterialType.Steel || CurrentMaterialType == StructuralMaterialType.PrecastConcrete)
                    {
                        // Validation uses the cache's LastSeenTypesFilter, so its result depends
                        // on what the shared beam cache last saw.
                        conf.Item.IsValid = conf.Item.IsAllOpeningTypesValid(CurrentMaterialType, GlobalBeams, GlobalBeams.LastSeenTypesFilter);
                    }
                    CustomConnectionLinkToConfiguration.OnJoinedOpeningConfigurationDeserialized(conf.Item);
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a fresh, reloaded repository on each call rather than reusing one.
        /// </summary>
        public static List<JoinedOpeningConfig> GetAllJoinConfigsFull(FrameConfigurationData confData, StructuralMaterialType mt, BeamTypesCahce beamCache)
        {
            JoinedOpeningConfigRepository<JoinedOpeningConfig> repo = JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(confData, mt, beamCache);


            return repo.GetConfigBaseInfo(false);
        }



        public static JoinedOpeningConfigRepository<JoinedOpeningConfig> GetRepository(FrameConfigurationData confData, StructuralMaterialType mt, BeamTypesCahce beamCache)
        {
            JoinedOpeningConfigRepository<JoinedOpeningConfig> repo = new JoinedOpeningConfigRepository<JoinedOpeningConfig>(JoinedOpeningConfig.GetPath(confData, true));
            repo.CurrentMaterialType = mt;
            repo.GlobalBeams = beamCache;

            // The join type comes from confData, so repositories for different join types see
            // different subsets of the same folder.
            repo.CurrentJoinType = confData.OpeningToOpeningJoinType;

            repo.ReLoad();
            return repo;
        }
    }


}
