/*
 * WPF user control with no behavior here beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.SmartTags.Views;

public partial class TaggingRuleDetailsView : UserControl {
    public TaggingRuleDetailsView() {
        InitializeComponent();
    }
}
