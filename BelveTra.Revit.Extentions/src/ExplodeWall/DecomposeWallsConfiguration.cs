using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.ExplodeWall
{
    /// <summary>Which layer wall of a decomposed wall takes its openings (the closest one otherwise).</summary>
    public enum DecomposeWallConfigurationType
    {
        PutOpeningsToClosestLayer,
        PutOpeningsToExternalLayer,
        PutOpeningsToStructuralLayer
    }

    /// <summary>The user's wall decomposition setting, kept in the application data folder.</summary>
    public class DecomposeWallsConfiguration
    {
        public const string FileName = "DecomposeWallsConfiguration.xml";

        public DecomposeWallConfigurationType ConfigurationType = DecomposeWallConfigurationType.PutOpeningsToClosestLayer;

        /// <summary>The stored setting, or the default when none is stored or it cannot be read.</summary>
        public static DecomposeWallsConfiguration GetConfiguration()
        {
            try
            {
                if (ApplicationData.DeserializeXml(typeof(DecomposeWallsConfiguration), FileName) is DecomposeWallsConfiguration stored)
                {
                    return stored;
                }
            }
            catch
            {
            }
            return new DecomposeWallsConfiguration();
        }
    }
}
