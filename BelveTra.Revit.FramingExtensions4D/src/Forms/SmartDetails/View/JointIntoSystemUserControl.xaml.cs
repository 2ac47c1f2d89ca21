/*
 * Code-behind for a WPF user control with no logic beyond loading its XAML layout in the
 * constructor.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View
{
    /// <summary>
    /// Interaction logic for JointIntoSystemUserControl.xaml
    /// </summary>
    public partial class JointIntoSystemUserControl : UserControl
    {
        public JointIntoSystemUserControl() => InitializeComponent();
    }
}
