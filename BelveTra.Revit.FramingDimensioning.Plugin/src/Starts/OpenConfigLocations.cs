/*
 * Shows a modal window for editing configuration paths. Its data context is the path settings
 * object returned by the providers' ConfigurationPathsProvider.
 */
using Ac.Mui;
using Mui = Ac.Mui;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using System;
using System.IO;
using System.Windows;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
   public class OpenConfigLocations : ICommandStart
   {
      public Result Start(UIApplication uiApp)
      {
         var providers = ItemsProviderFactory.Create(uiApp);
         var measureConfigurationsPathConfigView = new ConfigurePaths("http://www.vendor.example/tools/");
         measureConfigurationsPathConfigView.DataContext = providers.ConfigurationPathsProvider.Provide();
         // The window's height follows its content, while its width stays as set.
         measureConfigurationsPathConfigView.SizeToContent = SizeToContent.Height;
         measureConfigurationsPathConfigView.Title = Mui.Localization.GetString("FormTitleSmartDimensionConfigurationPaths", "Smart Dimension Configuration Paths");
         measureConfigurationsPathConfigView.ShowDialog();
         return Result.Succeeded;
      }
      [Obsolete]
      public ConfigurationPathConfig GetPathConfig(string initialPathsConfig, string pathsConfigLocation)
      {
         return ConfigurationPathConfig.GetSettings(true, initialPathsConfig, pathsConfigLocation);
      }
   }
}
