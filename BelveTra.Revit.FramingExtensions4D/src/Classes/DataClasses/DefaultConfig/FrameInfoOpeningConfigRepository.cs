/*
 * Loads XML opening framing configurations through the base repository. After each load,
 * AfterReload narrows them to one wall opening type, then migrates and validates them against the
 * current structural material. The static GeRepository overloads get a repository for a directory
 * path from the global cache. When the cache has none, they build one with an Undefined opening
 * type, the material type from GLOBAL_STATE and the global beam cache. The constructor stores the
 * stud block, material, beam cache and opening type before it calls AfterReload, because that
 * method reads all four.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;


using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;

using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB.Structure;


using System.Linq;

using System.Windows.Controls;



namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig

{
    public class FrameInfoOpeningConfigRepository<T> : XmlConfigurationRepositoryBase<T> where T : FrameInfoOpeningConfig

    {

        /// <summary>
        /// Stud block handed to the cripple migration for each configuration. It is null when
        /// GeRepository is given a frame whose chain down to the block has a null link.
        /// </summary>
        private CustomConnectionBase _studBlock;

        public StructuralMaterialType CurrentMaterialType = StructuralMaterialType.Undefined;

        public WallOpeningType CurrentOpeningType = WallOpeningType.Undefined;

        public BeamTypesCahce beamCache = new BeamTypesCahce();



        public FrameInfoOpeningConfigRepository(string path, CustomConnectionBase studBlock, StructuralMaterialType materialType, BeamTypesCahce beamCache, WallOpeningType openingType, bool createDirecotryIfNotExists = true)

            : base(path, createDirecotryIfNotExists)

        {

            _studBlock = studBlock;

            CurrentMaterialType = materialType;

            this.beamCache = beamCache;

            CurrentOpeningType = openingType;

            // Runs only after the fields are assigned, since both the opening-type filter and the
            // material-dependent migrations read them.
            AfterReload();

        }



        public static FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig> GeRepository(string path, TotalFrame frame)

        {

            // The factory lambda is only evaluated by CacheManager.Get when it needs a new
            // instance. The null-conditional chain yields a null block if the frame or any
            // intermediate info object is null. The Undefined opening type makes AfterReload keep
            // configurations of every opening type.
            var r =

                Classes.Cache.GlobalCache.CacheManager.Get(path,
                    () =>

                        new FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>(path,

                            frame?.DefaultFrameInfo?.DefaultVerticalStudsInfo?.Block, GLOBAL_STATE.GetCurrentStructuralMaterialType(),

                            GLOBAL_SETTINGS.GlobalBeamsCache,

                            WallOpeningType.Undefined, false));

            return r;

        }



        public static FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig> GeRepository(string path, CustomConnectionBase studBlock)

        {

            var r =

                Classes.Cache.GlobalCache.CacheManager.Get(path,
                    () =>

                        new FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>(path,

                            studBlock, GLOBAL_STATE.GetCurrentStructuralMaterialType(),

                            GLOBAL_SETTINGS.GlobalBeamsCache,

                            WallOpeningType.Undefined, false));

            return r;

        }



        public void LoadDefaultConfigIfNoConfiguraionsFound()

        {

        }



        public override void AfterReload()

        {

            try

            {

                // Undefined keeps every configuration; otherwise only items whose OpeningType
                // equals CurrentOpeningType remain. ToList snapshots the loaded sequence before it
                // is filtered.
                if (CurrentOpeningType != WallOpeningType.Undefined)

                {

                    Configurations = Configurations.ToList().Where(x => x.Item.OpeningType == CurrentOpeningType);

                }

            }

            catch

            {

            }

            // An exception thrown for one configuration ends the loop and is swallowed, so later
            // configurations are left as loaded.
            try

            {

                foreach (var i in Configurations)

                {

                    // With an Undefined material nothing is migrated or validated, and IsValid
                    // keeps whatever value the item already holds.
                    if (CurrentMaterialType != StructuralMaterialType.Undefined)

                    {
                        // The cripple migration and the custom connection links are applied before
                        // validation. The header and sill migration runs after IsValid is
                        // computed, so validity reflects the configuration before that last
                        // migration.
                        MigrateTopBottomCripplesToCustomJoins.Migrate(i.Item, _studBlock);
                        CustomConnectionLinkToConfiguration.OnOpeningConfigurationDeserialized(i.Item);

                        i.Item.IsValid = i.Item.IsAllOpeningTypesValid(CurrentMaterialType, beamCache, i.Item.GetFullPath(PathToDirectory));
                        MigrateOldOpeningHeadersSillsToCustomJoins.Migrate(i.Item);
                    }

                }

            }

            catch

            {

            }

        }

    }
}
