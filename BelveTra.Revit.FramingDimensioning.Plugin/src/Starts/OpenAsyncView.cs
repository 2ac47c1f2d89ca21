/*
 * Opens one modeless async window per instance for a menu view model, and refuses a second window
 * while the first is open. With no view model given, it builds a SmartDimensionsAsyncMainViewVM,
 * but only when that type reports itself disposed. Closing the window clears the view reference so
 * Start can run again, and disposes the view model.
 */
using BelveTra.Common.UI;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using System;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
   /// <summary>
   /// create async view singelton that is dependant on an instance of IMovableMenuViewMainVM class, ie, an object that provides the functionality of the view
   /// </summary>
   public class OpenAsyncView : ICommandStart
   {
      private AsyncMainView _view;
      private AsyncMainViewModel _viewModel;
      private System.Windows.Media.Imaging.BitmapImage _icon;
      private IMovableMenuViewMainVM _vm;

      /// <summary>
      /// If no vm is passed and SmartDimensionsAsyncMainViewVM is not disposed, _vm stays null and
      /// Start returns Failed.
      /// </summary>
      public OpenAsyncView(bool showConfigurationsFileLocationSettingsMenu = false, System.Windows.Media.Imaging.BitmapImage icon = null, IMovableMenuViewMainVM vm = null)
      {
         _icon = icon;
         if (vm != null)
         {
            _vm = vm;
         }
         else if (_vm == null && SmartDimensionsAsyncMainViewVM.Disposed)
         {
            _vm = new SmartDimensionsAsyncMainViewVM(_icon, showConfigurationsFileLocationSettingsMenu);
         }
      }

      public Result Start(UIApplication uiApp)
      {
         IValueProvider<UIApplication, AsyncMainViewModel> asyncMainViewModelProvider = new AsyncMainViewModelProvider(_vm);
         // A non-null _view means a window from this instance is still open.
         if (_view != null || _vm == null)
         {
            return Result.Failed;
         }
         _viewModel = asyncMainViewModelProvider.Provide(uiApp);
         _view = new AsyncMainView(_viewModel);
         if (!string.IsNullOrWhiteSpace(_vm.Title))
         {
            _view.Title = _vm.Title;
         }
         _view.Closed += ViewClosed;
         new ModlessWindowDocumentChangingHelper(_view, uiApp);
         RevitOwnerWindowHandler.SetOwner(_view);
         if (_icon != null)
         {
            _view.Icon = _icon;
         }
         _view.Show();
         return Result.Succeeded;
      }

      private void ViewClosed(object sender, System.EventArgs e)
      {
            // Unhooking and clearing _view lets a later Start pass the guard above.
            _view.Closed -= ViewClosed;
            _view = null;
         if (_vm != null)
         {
            _vm.Dispose();
         }
      }
   }
}
