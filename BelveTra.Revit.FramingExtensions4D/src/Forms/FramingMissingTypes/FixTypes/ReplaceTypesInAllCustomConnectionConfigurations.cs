/*
 * Scans every custom connection configuration for type definitions that are not found in the
 * current project. For each affected configuration it keeps those types. Replacement calls and
 * persistence are forwarded to every collected entry, so one change reaches all configurations
 * that reference the type.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    public class ReplaceTypesInAllCustomConnectionConfigurations
    {
        private TypesChecker _typeChecker;
        public readonly List<SerializedTypeByDepth> _typesFromAllConfigs = new List<SerializedTypeByDepth>();

        public readonly List<CustomConnectionConfigAndMissingTypes>
            AllConfigsWithMissingTypes = new List<CustomConnectionConfigAndMissingTypes>();

        public ReplaceTypesInAllCustomConnectionConfigurations()
        {
            Init();
        }

        private void Init()
        {
            // The checker has to exist before CollectMissingTypes runs, because each configuration
            // is checked against it.
            _typeChecker = new TypesChecker(GLOBAL_SETTINGS.GlobalBeamsCache.LastSeenTypesFilter);

            TemporalyFindTypesByIdCustomConnectionHelper.GetAllCustomConnectionConfigs().ForEachExt(CollectMissingTypes);
        }

        private void CollectMissingTypes(CustomJoinVm config)
        {
            // The check runs before the loop below reads FoundInCurrentProject.
            TemporalyFindTypesByIdCustomConnectionHelper.CheckTypes(config, _typeChecker);
            List<SerializedTypeByDepth> collectedIssues = new List<SerializedTypeByDepth>();

            foreach (var item in config.Items)
            {
                // Null items and items without a type definition are skipped.
                if(item?.TypeDefinition!=null)
                {
                    if (!item.TypeDefinition.FoundInCurrentProject)
                    {
                        collectedIssues.Add(item.TypeDefinition);
                    }
                }
            }

            // Configurations with no missing types are not added, so the list holds only affected
            // ones.
            if (collectedIssues.Any())
            {
                AllConfigsWithMissingTypes.Add(new CustomConnectionConfigAndMissingTypes(config, collectedIssues));
            }
        }

        /// <summary>
        /// Any exception is swallowed, so the caller never sees a failed replacement.
        /// </summary>
        public void TypeIsChangingFromTo(string fromUid, string toUid)
        {
            try
            {
                AllConfigsWithMissingTypes.ForEachExt(c =>
                    c.TypeIsChangingFromTo(fromUid, toUid));
            }
            catch
            {
            }
        }

        public void TypeIsChangingFromTo(SerializedType @from, ITypeUIDAndUpdate to)
        {
            try
            {
                AllConfigsWithMissingTypes.ForEachExt(c => c.TypeIsChangingFromTo(@from, to));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves every collected configuration, including ones that had no type changed.
        /// </summary>
        public void PersistChanges()
        {
            AllConfigsWithMissingTypes?.ForEachExt(c => c.Persist());
        }
    }
}
