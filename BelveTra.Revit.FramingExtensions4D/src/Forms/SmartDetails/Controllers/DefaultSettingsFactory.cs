using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model;
using BelveTra.Repository.Data.Factory.Interfaces;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers
{
    using ConfigurationPathConfig = BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.Model.ConfigurationPathConfig;

    /// <summary>
    /// Settings used when the template project path file does not exist yet: no location chosen.
    /// </summary>
    public class DefaultSettingsFactory : IFactory<ConfigurationPathConfig>
    {
        public ConfigurationPathConfig Construct()
        {
            return new ConfigurationPathConfig();
        }
    }
}
