using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Headers and sills saved as type rows become custom joins: each connection is built from
    /// its first row when read while still unset, so reading them here fixes them in the
    /// configuration, which is then saved with them.
    /// </summary>
    public static class MigrateOldOpeningHeadersSillsToCustomJoins
    {
        public static void Migrate(TotalFrame frame)
        {
            frame?.FrameOpenings?.ForEach(fo => Migrate(fo?.OpeningSettings));
        }

        public static void Migrate(DefaultOpeningFrameInfoBase config)
        {
            if (config == null) return;

            config.CustommHeaderType = config.CustommHeaderType;
            config.CustommTopSupportHeaderType = config.CustommTopSupportHeaderType;
            config.CustomSillType = config.CustomSillType;
        }
    }
}
