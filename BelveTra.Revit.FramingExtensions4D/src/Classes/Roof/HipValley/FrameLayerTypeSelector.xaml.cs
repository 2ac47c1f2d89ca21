using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    /// <summary>
    /// FrameLayerTypeSelector.xaml 的交互逻辑
    /// Logic Interaction for FrameLayerTypeSelector.xaml
    /// </summary>
    public partial class FrameLayerTypeSelector : UserControl
    {
        public FrameLayerTypeSelector()
        {
            // Loads the XAML; the public label and list fields stay null until this runs.
            InitializeComponent();
        }
    }
}
