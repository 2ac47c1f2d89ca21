/*
 * WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.SmartTags.Views;
public partial class CommonSettings : UserControl {
    public CommonSettings() {
        InitializeComponent();
    }
}
