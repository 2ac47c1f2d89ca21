/*
 * Shows the configuration tree dialog and stores the chosen measure configuration as the last used
 * one. A null configurations location reports an error and returns Failed. Closing the dialog
 * without confirming returns Cancelled and saves nothing. A confirmed choice is written to the app
 * settings repository under the fixed name "AppSettings", with the configuration's ID and Name.
 */
using Ac.Mui;
using Mui = Ac.Mui;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Media.Imaging;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Application;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
   public class OpenConfigurations : ICommandStart
   {
      private BitmapImage _icon;

      public OpenConfigurations(BitmapImage icon = null)
      {
         _icon = icon;
      }

      public Result Start(UIApplication uiApp)
      {
         var providers = ItemsProviderFactory.Create(uiApp);
         IProvider<MainTreeViewModel> TreeConfigurationViewModelProvider = new MainTreeViewModelProvider(providers, null, null, true, true);
         string configurationPath = providers.ConfigurationsLocationProvider.Provide();
         // Checked before the view model is built, so an invalid location never opens the dialog.
         if (configurationPath == null)
         {
            providers.Messenger.ShowError(Mui.Localization.GetString("messageConfigPathIsInvalidOrDoesntExist"), Mui.Localization.GetString("captionPath"));
            return Result.Failed;
         }

         MainTreeViewModel viewModel = TreeConfigurationViewModelProvider.Provide();
         if (_icon != null)
         {
            // The icon is set on the view before ShowView so that it is visible when the dialog
            // opens.
            viewModel.View.Icon = _icon;
         }
         if (viewModel.ShowView() == false)
         {
            return Result.Cancelled;
         }
         var measureConfiguration = viewModel.ConfigurationSelectionViewModel.SelectedMeasureConfiguration.Model;

         var appSettingsReposityory = providers.AppSettingsRepository;
         // Writes both the ID and the name of the selected configuration, so either can identify
         // it later.
         appSettingsReposityory.Save(new AppSettings() { Name="AppSettings", LastUsedConfiguration = measureConfiguration.ID, LastUsedConfigurationName=measureConfiguration.Name});
         return Result.Succeeded;
      }
   }
}
