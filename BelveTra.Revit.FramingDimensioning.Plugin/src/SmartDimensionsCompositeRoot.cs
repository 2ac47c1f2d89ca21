/*
 * Wires the smart dimensioning feature into a host by setting static hooks: a diagonal-element
 * filter and the factory FramingAssemblyDimensionConfigurationsShower uses to get its dimensioning
 * view model. Each init path makes sure configurations exist in the given folder, builds one
 * ItemsProvider for the active document, switches its path configuration to that folder as the
 * personal path and persists it. The InitSmartDimensions overloads fall through to the
 * four-argument one; the Smart Assemblies variant repeats the same steps with its own rule factory
 * and returns the ItemsProvider.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.FramingDimensioning.Plugin
{
    public class SmartDimensionsCompositeRoot
    {
        /// <summary>
        /// Uses the main new-configurations folder for both configurations and app settings.
        /// </summary>
        public static void InitSmartDimensions(UIApplication uiApp)
        {
            InitSmartDimensions(uiApp,
                SmartDimensionConfigurationRepository.GetPathToFrameDimensioningNewConfigurationsMainFolder(false));
        }

        /// <summary>
        /// The one folder serves as both the configurations path and the app settings path.
        /// </summary>
        public static void InitSmartDimensions(UIApplication uiApp, string smartDimensionsConfigurationsPath)
        {
            InitSmartDimensions(uiApp,
                smartDimensionsConfigurationsPath,
                smartDimensionsConfigurationsPath);
        }

        public static void InitSmartDimensions(UIApplication uiApp, string smartDimensionsConfigurationsPath, string smartDimensionsAppSettingsPath, bool setPathsToSpecialSmartDimAppFolder = false)
        {
            // Replaces the static filter for the whole process: a diagonal element is allowed only
            // when StudInfo reports no opening data for it.
            DiagonalElementMeasurementStrategy.AllowDiagonalElementsFilter =
                    e => !StudInfo.StudInfoHasOpeningData(e);

            // When the folder holds no configurations, GetRepository is called with the
            // unit-system library subfolder for its effect; the repository it returns is
            // discarded.
            if (!SmartDimensionConfigurationRepository.HasConfigurations(smartDimensionsConfigurationsPath))
            {
                SmartDimensionConfigurationRepository
                    .GetRepository(uiApp.ActiveUIDocument.Document,
                    Path.Combine(smartDimensionsConfigurationsPath, LibraryUtilities.GetLibraryName(uiApp.ActiveUIDocument.Document.DisplayUnitSystem)));
            }

            ItemsProvider itemsProvider = new ItemsProvider(uiApp, smartDimensionsAppSettingsPath,
                            smartDimensionsConfigurationsPath);

            // May be null, in which case the stored path settings are left untouched.
            var pathConfig = itemsProvider.ConfigurationPathsProvider.Provide();

            if (pathConfig != null)
            {
                // Clears the other path flags before enabling Personal; Persist gets null here,
                // where the Smart Assemblies variant passes its app settings path.
                pathConfig.SetAllPathToFalse();
                pathConfig.Personal = true;
                pathConfig.PersonalPath = smartDimensionsConfigurationsPath;
                pathConfig.Persist(null);
            }

            // Every call of the hook builds a new view model over the same captured ItemsProvider,
            // with all configurations provided and the default configuration forced.
            FramingAssemblyDimensionConfigurationsShower.GetDimensioningViewModel =
                () => new MainTreeViewModelProvider(itemsProvider, viewInitializer: null, provideAll: true, forceDefaultConfig :true);
        }

        /// <summary>
        /// Returns the ItemsProvider so the caller can reuse its repositories and providers.
        /// </summary>
        public static ItemsProvider InitSmartDimensionsForSmartAssemblies(UIApplication uiApp, string smartDimensionsConfigurationsPath, 
            string smartDimensionsAppSettingsPath, bool displayTextNoteSettings = false)
        {
            DiagonalElementMeasurementStrategy.AllowDiagonalElementsFilter =
                    e => !StudInfo.StudInfoHasOpeningData(e);

            if (!SmartDimensionConfigurationRepository.HasConfigurations(smartDimensionsConfigurationsPath))
            {
                SmartDimensionConfigurationRepository
                    .GetRepository(uiApp.ActiveUIDocument.Document,
                    Path.Combine(smartDimensionsConfigurationsPath, LibraryUtilities.GetLibraryName(uiApp.ActiveUIDocument.Document.DisplayUnitSystem)));
            }

            displayTextNoteSettings = true;

            ItemsProvider itemsProvider = new ItemsProvider(uiApp, smartDimensionsAppSettingsPath,
                            smartDimensionsConfigurationsPath, displayTextNoteSettings);

            var pathConfig = itemsProvider.ConfigurationPathsProvider.Provide();

            if (pathConfig != null)
            {
                pathConfig.SetAllPathToFalse();
                pathConfig.Personal = true;
                pathConfig.PersonalPath = smartDimensionsConfigurationsPath;
                // Persists with the app settings path rather than null.
                pathConfig.Persist(smartDimensionsAppSettingsPath);
            }

            // Unlike the plain init, the view model uses
            // OnlyPointBasedRulesMeasureConfigurationFactory and passes false as its last
            // argument.
            FramingAssemblyDimensionConfigurationsShower.GetDimensioningViewModel =
                () => new MainTreeViewModelProvider(itemsProvider, viewInitializer: null, ruleMeasureFactory: new OnlyPointBasedRulesMeasureConfigurationFactory(), displayTextNoteSettings, false);

            return itemsProvider;
        }
    }
}
