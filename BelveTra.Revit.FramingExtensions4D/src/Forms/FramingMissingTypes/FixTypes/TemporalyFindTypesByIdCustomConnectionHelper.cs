using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    /// <summary>
    /// Reads every stored custom connection configuration and looks up its member types in the
    /// current project, for the missing-types report of the custom connections.
    /// </summary>
    public static class TemporalyFindTypesByIdCustomConnectionHelper
    {
        /// <summary>
        /// The configurations of all joint kinds: one repository per folder under the custom join
        /// configurations folder.
        /// </summary>
        public static List<CustomJoinVm> GetAllCustomConnectionConfigs()
        {
            var root = Path.GetDirectoryName(CustomJoinVmRepository.GetPathToConfigs(null));
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                return new List<CustomJoinVm>();
            return Directory.GetDirectories(root)
                .SelectMany(folder => CachedCustomJoinVmRepository.GetCachedRepository(Path.GetFileName(folder)).Configurations ?? Enumerable.Empty<BelveTra.Repository.Common.DeserializedObjectFromFile<CustomJoinVm>>())
                .Select(x => x.Item).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Looks up the type of each item in the model's beam types; a found type is marked
        /// FoundInCurrentProject.
        /// </summary>
        public static void CheckTypes(CustomJoinVm config, TypesChecker typesChecker)
        {
            if (config?.Items == null)
                return;
            typesChecker.IsAllLayeredTypesValid(config.Items, GLOBAL_SETTINGS.GlobalBeamsCache, GLOBAL_STATE.GetCurrentStructuralMaterialType());
        }
    }
}
