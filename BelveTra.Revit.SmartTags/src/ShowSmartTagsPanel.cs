/*
 * Opens the smart tags panel from a command. It builds a new main view model and hands it to
 * OpenAsyncView, but only when the static Disposed flag on SmartTagsAsyncMainViewVM says no
 * earlier view model is live.
 */
using System;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Events;

using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using BelveTra.Revit.SmartTags.QuickMenu;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Utilities;

namespace BelveTra.Revit.SmartTags
{
    public class ShowSmartTagsPanel : ICommandStart
    {
        private BitmapImage _titleImg;
        public ShowSmartTagsPanel(BitmapImage titleImg)
        {
            // A null image falls back to a fixed icon that is loaded by pack URI from this
            // assembly's resources.
            if (titleImg == null)
                titleImg = new BitmapImage(new Uri(@"pack://application:,,,/BelveTra.Revit.SmartTags;component/Images/SmartTags16.png", UriKind.RelativeOrAbsolute));

            _titleImg = titleImg;
        }

        public Autodesk.Revit.UI.Result Start(UIApplication UiApp)
        {
            // When Disposed is false, nothing is built or opened, and the command reports
            // Cancelled.
            if (SmartTagsAsyncMainViewVM.Disposed)
            {
                var firstViewModel = new SmartTagsAsyncMainViewVM(_titleImg, false, UiApp);
                // The view model is passed on as IMovableMenuViewMainVM.
                OpenAsyncView openAsyncView = new OpenAsyncView(false, _titleImg, firstViewModel);

                // The Result from OpenAsyncView is passed back unchanged.
                return openAsyncView.Start(UiApp);
            }
            return Autodesk.Revit.UI.Result.Cancelled;
        }
    }
}
