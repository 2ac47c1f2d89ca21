/*
 * WPF user control; InitializeComponent in the constructor loads its XAML layout, nothing else.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.SmartTags.Views;

public partial class TaggingCommonSettingsView : UserControl {
    public TaggingCommonSettingsView() {
        InitializeComponent();
    }
}
