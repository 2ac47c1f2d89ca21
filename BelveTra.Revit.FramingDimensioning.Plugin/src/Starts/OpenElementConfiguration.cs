/*
 * Opens the dimension configuration editor as a modal dialog. Its view model is built by
 * DimensionConfigurationMainViewModelProvider from the providers, and its size and position are
 * tied to a fixed settings file.
 */
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views;
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Media.Imaging;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
   public class OpenElementConfiguration : ICommandStart
   {
      private BitmapImage _icon;
      private readonly string _configurationPath;

      public OpenElementConfiguration(BitmapImage icon = null, string configurationPath = null)
      {
         _icon = icon;
         _configurationPath = configurationPath;
      }

      public Result Start(UIApplication uiApp)
      {
         // A null or empty path uses the factory's default providers. Otherwise the given path is
         // passed to ItemsProvider for both path arguments.
         var providers = string.IsNullOrEmpty(_configurationPath) ? ItemsProviderFactory.Create(uiApp) : new ItemsProvider(uiApp, _configurationPath, _configurationPath, true);

         var viewModelProvider = new DimensionConfigurationMainViewModelProvider(providers);
         DimensionConfigurationMainViewModel configurationMainViewModel = viewModelProvider.Provide();
         var view = new DimensionConfigurationMainView(configurationMainViewModel, new ViewPositionInitializer());
         // The fixed file name means every use of this command shares one saved window size and
         // position.
         BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(view, "DimensionConfigurationMainView.xml");
         if (_icon != null)
         {
            view.Icon = _icon;
         }
         // Modal, so the command returns Succeeded only after the dialog is closed, whatever the
         // user did in it.
         view.ShowDialog();
         return Result.Succeeded;
      }
   }
}
