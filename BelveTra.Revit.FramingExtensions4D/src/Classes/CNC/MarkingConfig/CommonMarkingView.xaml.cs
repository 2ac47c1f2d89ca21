/*
 * WPF user control code-behind whose constructor only loads the layout from its paired XAML.
 */
using Prism.Commands;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

//===========================================
namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
//===========================================
{
    public partial class CommonMarkingView : UserControl
    {
        //------------
        public CommonMarkingView()
        //------------
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
