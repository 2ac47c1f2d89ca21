/*
 * Code-behind for a WPF user control that adds nothing beyond loading its XAML-defined layout.
 */
using System.Windows.Controls;

//===========================================
namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
//===========================================
{
    public partial class MarkingByParametersView : UserControl
    {
        //------------
        public MarkingByParametersView()
        //------------
        {
            // Must run before any code touches elements declared in the XAML.
            InitializeComponent();
        }
    }
}
