/*
 * Builds the async main panel view model for either kind of Revit application object. Each Provide
 * overload wraps the application in an AsyncExecutor and hands it to ProvideViewModel, which sets
 * the UI language and then pairs the executor with task actions from the held menu view model. The
 * parameterless constructor creates a SmartDimensionsAsyncMainViewVM only while that class's
 * static Disposed flag is set. Creating one clears the flag, so a second such provider made before
 * Dispose keeps a null view model and yields null.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Ac.Mui;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.Common.Selectors;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers {
    public class AsyncMainViewModelProvider : 
        IValueProvider<UIApplication,AsyncMainViewModel>, 
        IValueProvider<UIControlledApplication,AsyncMainViewModel>
    {

        private IMovableMenuViewMainVM _vm;

        public AsyncMainViewModelProvider(IMovableMenuViewMainVM vm) {
            _vm = vm;
        }

        public AsyncMainViewModelProvider() {
            if(SmartDimensionsAsyncMainViewVM.Disposed)
                _vm = new SmartDimensionsAsyncMainViewVM(null, true);
        }

    public AsyncMainViewModel Provide(UIControlledApplication uiContrApp) {
            AsyncExecutor executor = new AsyncExecutor(uiContrApp);
            return ProvideViewModel(executor);
        }

        public AsyncMainViewModel Provide(UIApplication uiApp) {
            AsyncExecutor executor = new AsyncExecutor(uiApp);
            return ProvideViewModel(executor);
        }

        private AsyncMainViewModel ProvideViewModel(IExecutor executor) {
            // The language is set before the null check, so it changes even when no view model is
            // returned.
            Localization.Language = ConfigAppDomain.GetDesiredLanguage(CurrentPackage.InstalledPackage.Language);
            if(_vm == null)
                return null;

            TaskActionsProvider actionsProvider = new TaskActionsProvider(_vm.CreateTaskActions());
            return new AsyncMainViewModel(executor, actionsProvider);
        }
    }
}
