/*
 * WPF user control with no code-behind logic; its constructor just builds the elements declared in
 * XAML.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    /// <summary>
    /// Interaction logic for LinkedElemensSettings.xaml
    /// </summary>
    public partial class LinkedElemensSettings : UserControl
    {
        public LinkedElemensSettings()
        {
            InitializeComponent();
        }
    }
}
