/*
 * WPF user control with no code-behind logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.SmartTags.Views;

public partial class PreferredPosition : UserControl {
    public PreferredPosition() {
        InitializeComponent();
    }
}
