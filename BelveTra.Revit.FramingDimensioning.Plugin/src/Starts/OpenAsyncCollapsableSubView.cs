/*
 * Opens a modeless window for a menu view model, using either a collapsable window or a plain
 * async window. The view model's task actions are wrapped in an AsyncMainViewModel that runs them
 * through an AsyncExecutor created once per instance. For the collapsable window, position and
 * expanded state are restored from an XML file named after the title. The restore happens when the
 * window's handle exists and is skipped when the saved place lies off the available screens.
 * Closing the window writes those settings back and disposes the view model.
 */
using BelveTra.Common.UI;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels.TreeViewModels;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views;
using Autodesk.Revit.UI;
using System.Windows;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
    public class OpenAsyncCollapsableSubView : ICommandStart
    {
        /// <summary>
        /// The window from the last Start call. Close and the closing handler act on it.
        /// </summary>
        private Window _view;
        private AsyncMainViewModel _viewModel;
        private System.Windows.Media.Imaging.BitmapImage _icon;
        /// <summary>
        /// Set by the constructor, then overwritten on every Start call with the vm passed there.
        /// </summary>
        private IMovableMenuViewMainVM _vm;
        private AsyncExecutor _executor;

        public OpenAsyncCollapsableSubView(UIApplication uiApp, bool showConfigurationsFileLocationSettingsMenu = false, System.Windows.Media.Imaging.BitmapImage icon = null, IMovableMenuViewMainVM vm = null)
        {
            _icon = icon;
            if (vm != null)
            {
                _vm = vm;
            }
            // Built once from the constructor's UIApplication and reused by each view model this
            // instance creates.
            _executor = new AsyncExecutor(uiApp);
        }

        /// <summary>
        /// As a command starts it: the collapsable window of the vm given to the constructor.
        /// </summary>
        Result ICommandStart.Start(UIApplication uiApp) => Start(uiApp, _vm);

        public Result Start(UIApplication uiApp, IMovableMenuViewMainVM vm = null, bool collapsableView = true)
        {
            _vm = vm;
            // The task actions come from the vm, so each Start call gets a fresh task list and
            // view model.
            var taskProvider = new TaskActionsProvider(_vm.CreateTaskActions());
            _viewModel = new AsyncMainViewModel(_executor, taskProvider);
            if (collapsableView)
            {
                _view = new CollapsableAsyncMainView(_viewModel, _vm.Title);
                // Window settings for this tool live in a "Tool Settings" folder under the
                // application data folder. The folder is created if it is missing.
                string applicationExternalSettingsFolder = BelveTra.Utilities.AppDomainUtils.ApplicationData.GetApplicationDataAndToolFolder();
                applicationExternalSettingsFolder = System.IO.Path.Combine(applicationExternalSettingsFolder, "Tool Settings");
                if (!System.IO.Directory.Exists(applicationExternalSettingsFolder))
                {
                    System.IO.Directory.CreateDirectory(applicationExternalSettingsFolder);
                }
                // Removes every character that is not allowed in a file name, for example "A/B:C"
                // becomes "ABC". A null title gives an empty name, so the file is just ".xml".
                string settingsFileName = vm.Title == null ? "" : string.Concat(vm.Title.Split(System.IO.Path.GetInvalidFileNameChars()));
                string windowSettingsPath = settingsFileName + ".xml";
                // SourceInitialized is raised once the window has a native handle and before it is
                // shown. That is why WindowInteropHelper can return a usable handle here.
                _view.SourceInitialized += (o, e) =>
                {
                    var settings = ConfigurableWindowSettings.Get(windowSettingsPath);
                    if (settings != null)
                    {
                        double virtualScreenWidth = SystemParameters.VirtualScreenWidth;
                        double virtualScreenHeight = SystemParameters.VirtualScreenHeight;
                        // A saved point past the right or bottom edge of the virtual screen is
                        // ignored, and the window keeps its default place.
                        if (settings.WindowLocation.X > virtualScreenWidth || settings.WindowLocation.Y > virtualScreenHeight)
                        {
                            return;
                        }

                        // When the virtual screen equals the primary screen, there is effectively
                        // one monitor. Negative coordinates then point at a monitor that is gone,
                        // so they are ignored.
                        if (virtualScreenWidth == SystemParameters.PrimaryScreenWidth && virtualScreenHeight == SystemParameters.PrimaryScreenHeight && (settings.WindowLocation.X < 0 || settings.WindowLocation.Y < 0))
                        {
                            return;
                        }
                        _view.Left = settings.WindowLocation.X;
                        _view.Top = settings.WindowLocation.Y;
                        if (!settings.IsExpanded)
                        {
                            (_view as CollapsableAsyncMainView).SetStartAsCollapsed();
                        }
                        // Reads the window's current placement back from its handle. The window is
                        // then relocated with that point and the saved size, each floored to whole
                        // pixels, e.g. a width of 400.7 becomes 400.
                        settings.WindowLocation = new Point(BelveTra.Common.UI.WindowRestore.WindowRelocate.GetPlace(new System.Windows.Interop.WindowInteropHelper(_view).Handle).X, BelveTra.Common.UI.WindowRestore.WindowRelocate.GetPlace(new System.Windows.Interop.WindowInteropHelper(_view).Handle).Y);
                        BelveTra.Common.UI.WindowRestore.WindowRelocate.Relocate(new System.Windows.Interop.WindowInteropHelper(_view).Handle, new System.Drawing.Rectangle((int)System.Math.Floor(settings.WindowLocation.X), (int)System.Math.Floor(settings.WindowLocation.Y), (int)System.Math.Floor(settings.WindowSize.Width), (int)System.Math.Floor(settings.WindowSize.Height)));
                    }
                    else
                    {
                        // With no saved settings, a window left of the origin is moved by the
                        // extra virtual width. For example, 3840 virtual minus 1920 primary puts
                        // it at -1920 plus the default left distance.
                        if (_view.Left < 0)
                        {
                            var screenLenghtDifference = SystemParameters.VirtualScreenWidth - SystemParameters.PrimaryScreenWidth;
                            _view.Left = -screenLenghtDifference + ConfigurabelWindowSettingsAutomatic.DefaultWindowDistanceFromLeft;
                        }


                        _view.Top = ConfigurabelWindowSettingsAutomatic.DefaultWindowDistanceFromTop;
                    }
                };
            }
            else
            {
                // The plain window binds its settings to a file only when the title has visible
                // text. Without a title nothing is persisted.
                _view = new AsyncMainView(_viewModel);
                if (!string.IsNullOrWhiteSpace(_vm.Title))
                {
                    string settingsFileName = string.Concat(vm.Title.Split(System.IO.Path.GetInvalidFileNameChars()));
                    ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(_view, settingsFileName + ".xml");
                }
            }
            if (!string.IsNullOrWhiteSpace(_vm.Title))
            {
                _view.Title = _vm.Title;
            }
            // The handler captures the vm passed to this call, not the field, so it still disposes
            // the right object if Start is called again.
            _view.Closed += (sender, e) => ViewClosed(sender, e, vm);
            BelveTra.Common.UI.RevitOwnerWindowHandler.SetOwner(_view);
            if (_icon != null)
            {
                _view.Icon = _icon;
            }
            _view.Show();
            return Result.Succeeded;
        }

        public void Close()
        {
            _view.Close();
        }

        /// <summary>
        /// Only the collapsable window saves its settings here, using the same file name rule as
        /// above. The plain window relies on its automatic binding.
        /// </summary>
        private void ViewClosed(object sender, System.EventArgs e, IMovableMenuViewMainVM vm)
        {
            if (vm != null)
            {
                if (_view as CollapsableAsyncMainView is var collapsableView && collapsableView != null)
                {
                    var settings = new ConfigurableWindowSettings
                    {
                        WindowLocation = new Point(_view.Left, _view.Top),
                        IsExpanded = !collapsableView.IsCollapsed()
                    };
                    string settingsFileName = vm.Title == null ? "" : string.Concat(vm.Title.Split(System.IO.Path.GetInvalidFileNameChars()));
                    settings.Pesisit(settingsFileName + ".xml");
                }
                vm.Dispose();
            }
        }
    }
}
