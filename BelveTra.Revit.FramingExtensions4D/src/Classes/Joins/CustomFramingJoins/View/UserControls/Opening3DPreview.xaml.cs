/*
 * Code-behind for a WPF user control whose only job is to load its XAML layout when constructed.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.UserControls
{
    /// <summary>
    /// Interaction logic for Opening3DPreview.xaml
    /// </summary>
    public partial class Opening3DPreview : UserControl
    {
        public Opening3DPreview()
        {
            InitializeComponent();
        }
    }
}
