/*
 * Gathers every opening configuration reachable from one frame configuration, together with the
 * types that its validation reports as missing. Type replacements and persistence are then
 * forwarded to those configurations. The constructor stores the result of ObjectCopier.CloneXML,
 * and Init loads six repositories from it by changing its bearing type and its opening-to-opening
 * join type before each load. These are frame-info configs for non-bearing and bearing walls, then
 * joined-opening configs for window-to-window and door-to-window joins, each both bearing and
 * non-bearing. Each loaded config is validated and wrapped along with its missing types. The
 * TypeIsChangingFromTo overloads update all the wrappers, and PersistChanges tells each wrapper to
 * persist.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Controls;
using BelveTra.Wpf.UI.Controls;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class ReplaceTypesInConfigurations : IReplaceTypesInConfigurations
    {
        public FrameConfigurationData OpeningConfData;
        private readonly CustomConnectionBase _studBlock = null;
        /// <summary>
        /// A flat list of the missing types from every config. Duplicates are kept, because each
        /// config's list is appended as it is.
        /// </summary>
        public readonly List<SerializedTypeByDepth> _typesFromAllConfigs = new List<SerializedTypeByDepth>();
        /// <summary>
        /// Holds one entry per loaded config, added even when its missing-type list is empty. The
        /// replace and persist methods act on these entries.
        /// </summary>
        public readonly List<OpeningConfigAndMissingTypes> AllConfigsWithMissingTypes = new List<OpeningConfigAndMissingTypes>();

        public ReplaceTypesInConfigurations(FrameConfigurationData openingConfData,
            CustomConnectionBase studBlock)
        {
            OpeningConfData = ObjectCopier.CloneXML(openingConfData);
            _studBlock = studBlock;
            // Init must run after OpeningConfData is assigned, because every repository lookup
            // reads that object.
            Init();
        }

        private void Init()
        {
            // A null configuration leaves both lists empty, and the replace and persist methods
            // then do nothing.
            if (OpeningConfData != null)
            {
                // The frame-info repository path is built from the current bearing type, so the
                // bearing type must be set before each GetPath call.
                OpeningConfData.BearingTypeOf = BearingType.NonBearing;
                var repo =
                    FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>.GeRepository(
                        FrameInfoOpeningConfig.GetPath(OpeningConfData, false), _studBlock);
                CollectMissingTypesFromRepository(repo);
                OpeningConfData.BearingTypeOf = BearingType.Bearing;
                var cRepo =
                    FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>.GeRepository(
                        FrameInfoOpeningConfig.GetPath(OpeningConfData, false), _studBlock);
                CollectMissingTypesFromRepository(cRepo);

                // From here on, the joined-opening repository is chosen from the whole
                // OpeningConfData, so both the bearing type and the join type are set before each
                // of the four fetches. After the last fetch the object is left as non-bearing,
                // door-to-window.
                OpeningConfData.BearingTypeOf = BearingType.Bearing;
                OpeningConfData.OpeningToOpeningJoinType = OpeningOpeningJoinType.WindowToWindow;
                var dRepo =
                    JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(
                        OpeningConfData,
                        GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                        GLOBAL_SETTINGS.GlobalBeamsCache);
                CollectMissingTypesFromRepository(dRepo);

                OpeningConfData.BearingTypeOf = BearingType.NonBearing;
                OpeningConfData.OpeningToOpeningJoinType = OpeningOpeningJoinType.WindowToWindow;
                var eRepo =
                    JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(
                        OpeningConfData,
                        GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                        GLOBAL_SETTINGS.GlobalBeamsCache);
                CollectMissingTypesFromRepository(eRepo);

                OpeningConfData.BearingTypeOf = BearingType.Bearing;
                OpeningConfData.OpeningToOpeningJoinType = OpeningOpeningJoinType.DoorToWindow;
                var fRepo =
                    JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(
                        OpeningConfData,
                        GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                        GLOBAL_SETTINGS.GlobalBeamsCache);
                CollectMissingTypesFromRepository(fRepo);

                OpeningConfData.BearingTypeOf = BearingType.NonBearing;
                OpeningConfData.OpeningToOpeningJoinType = OpeningOpeningJoinType.DoorToWindow;
                var gRepo =
                    JoinedOpeningConfigRepository<JoinedOpeningConfig>.GetRepository(
                        OpeningConfData,
                        GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                        GLOBAL_SETTINGS.GlobalBeamsCache);
                CollectMissingTypesFromRepository(gRepo);
            }
        }

        /// <summary>
        /// Puts frame-info configs in the first slot of the wrapper and leaves the joined-config
        /// slot null.
        /// </summary>
        private void CollectMissingTypesFromRepository(FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig> repo)
        {
            var cfgs = repo.GetConfigBaseInfo(false);
            foreach (var configBase in cfgs)
            {
                // The value this call returns is not used. Only the missingTypes out list is kept.
                configBase.IsAllOpeningTypesValid(GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                    GLOBAL_SETTINGS.GlobalBeamsCache, out var missingTypes, false, "");
                _typesFromAllConfigs.AddRange(missingTypes);
                AllConfigsWithMissingTypes.Add(new OpeningConfigAndMissingTypes(configBase,
                    OpeningConfData, null, missingTypes));
            }
        }

        /// <summary>
        /// Puts joined configs in the third slot and leaves the first slot null. Their validation
        /// also takes the cache's LastSeenTypesFilter.
        /// </summary>
        private void CollectMissingTypesFromRepository(JoinedOpeningConfigRepository<JoinedOpeningConfig> repo)
        {
            var cfgs = repo.GetConfigBaseInfo(false);
            foreach (var configBase in cfgs)
            {
                configBase.IsAllOpeningTypesValid(GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                    GLOBAL_SETTINGS.GlobalBeamsCache, GLOBAL_SETTINGS.GlobalBeamsCache.LastSeenTypesFilter,
                    out var missingTypes, false);
                _typesFromAllConfigs.AddRange(missingTypes);
                AllConfigsWithMissingTypes.Add(new OpeningConfigAndMissingTypes(null, OpeningConfData,
                    configBase,
                    missingTypes));
            }
        }

        public void ReplaceInAllConfigs()
        {
        }

        /// <summary>
        /// An exception thrown by any wrapper is caught here and never reaches the caller.
        /// </summary>
        public void TypeIsChangingFromTo(string fromUid, string toUid)
        {
            try
            {
                if (OpeningConfData != null)
                {
                    AllConfigsWithMissingTypes.ForEachExt(c => c.TypeIsChangingFromTo(fromUid, toUid));
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Forwards in the same way as the string overload, but passes the serialized source type
        /// and the replacement object.
        /// </summary>
        public void TypeIsChangingFromTo(SerializedType from, ITypeUIDAndUpdate to)
        {
            try
            {
                if (OpeningConfData != null)
                {
                    AllConfigsWithMissingTypes.ForEachExt(c => c.TypeIsChangingFromTo(from, to));
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Persist calls sit outside any try block, so an exception from a wrapper propagates to
        /// the caller.
        /// </summary>
        public void PersistChanges()
        {
            if (OpeningConfData != null) AllConfigsWithMissingTypes?.ForEachExt(c => c.Persist());
        }
    }
}
