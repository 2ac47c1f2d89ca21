/*
 * Builds, on demand, a file-backed repository of element measure rules stored under the
 * application data tool folder.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.UI;
using System.IO;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers
{
    public class ElementMeasureRuleRepositoryProvider : IProvider<IGetRepositoryWithMaybe<ElementMeasureRule>>
    {
        private UIApplication _uiApp;

        public ElementMeasureRuleRepositoryProvider(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        /// <summary>
        /// Each call builds a new repository from scratch, using the same default folders as
        /// ItemsProvider's one-argument constructor: the tool folder for settings and its
        /// Configurations subfolder. The display unit system is read from the document active at
        /// call time, so an open document is needed whenever Provide runs. Nothing is kept between
        /// calls.
        /// </summary>
        public IGetRepositoryWithMaybe<ElementMeasureRule> Provide()
        {
            string appdataLocation = AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder();
            string configurationLocation = Path.Combine(AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder(), "Configurations");

            var configurationPathsProvider =
                new CachedProvider<ConfigurationPathConfig>(new ConfigurationPathConfigProvider(configurationLocation, appdataLocation));

            var configurationsLocationProvider = new ConfigurationPathProvider(configurationPathsProvider, _uiApp.ActiveUIDocument.Document.DisplayUnitSystem);

            return new ConfigurationFileRepository<ElementMeasureRule>(configurationsLocationProvider);
        }
    }
}
