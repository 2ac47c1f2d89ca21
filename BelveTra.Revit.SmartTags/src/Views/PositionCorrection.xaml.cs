/*
 * WPF user control; construction just calls InitializeComponent to load its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.SmartTags.Views;

public partial class PositionCorrection : UserControl {
    public PositionCorrection() {
        InitializeComponent();
    }
}
