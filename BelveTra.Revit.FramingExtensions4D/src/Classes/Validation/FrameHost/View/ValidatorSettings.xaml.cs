/*
 * Code-behind for a settings dialog that reports acceptance through DialogResult and becomes
 * resizable by the user once it has loaded.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public partial class ValidatorSettings : Window
    {
        public ValidatorSettings()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // A caller that opened the window with ShowDialog receives true as its return value.
            DialogResult = true;
            Close();
        }

        private void ValidatorSettings_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Switching to manual sizing after load keeps the size fitted to the content and then
            // lets the user resize by the grip.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
        }
    }
}
