/*
 * Code-behind for a settings user control; its constructor builds the layout declared in XAML, and
 * the save click handler has no body.
 */
using BelveTra.Common.UI;

using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View
{
    /// <summary>
    /// Interaction logic for SplitSettingsView.xaml
    /// </summary>
    public partial class SplitSettingsView : UserControl
    {




        public SplitSettingsView ()
        {
            // Creates the elements declared in XAML; named elements stay null until this call has
            // run.
            InitializeComponent ();
        }

        private void ButtonSave_Click ( object sender , RoutedEventArgs e )
        {

        }
    }
}
