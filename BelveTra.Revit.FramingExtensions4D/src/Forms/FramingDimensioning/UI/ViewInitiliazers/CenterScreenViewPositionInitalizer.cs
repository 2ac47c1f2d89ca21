/*
 * Makes a WPF window open centred on the screen; it takes effect only if set before the window is
 * shown.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers
{
    public class CenterScreenViewPositionInitalizer : IViewInitializer
    {
        public void InitializeView(Window view) => view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }
}
