/*
 * Supplies Revit's dockable pane content: the async main view model is built from the stored
 * UIControlledApplication and shown in an AsyncView docked on the left.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views;
using Autodesk.Revit.UI;
using System.Windows;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers {
    public class DockViewProvider : IDockablePaneProvider {
        private UIControlledApplication _uiContrApp;

        public DockViewProvider(UIControlledApplication uiContrApp) {
            _uiContrApp = uiContrApp;
        }

        public void SetupDockablePane(DockablePaneProviderData data) {

            // While an earlier menu view model is still undisposed, this provider holds none, and
            // the view receives a null view model.
            AsyncMainViewModelProvider asyncMainViewModelProvider = new AsyncMainViewModelProvider();

            data.InitialState.DockPosition = DockPosition.Left;
            data.FrameworkElement = new AsyncView(asyncMainViewModelProvider.Provide(_uiContrApp));
        }
    }

}
