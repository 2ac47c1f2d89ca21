using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.SmartTags.Views;

/// <summary>
/// Interaction logic for Leader.xaml
/// </summary>
public partial class Leader : UserControl {
    /// <summary>
    /// Without InitializeComponent no markup elements are created or connected to fields.
    /// </summary>
    public Leader() {
        InitializeComponent();
    }
}
