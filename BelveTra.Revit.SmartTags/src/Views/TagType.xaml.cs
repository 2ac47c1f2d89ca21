/*
 * WPF user control whose constructor only builds its XAML-declared visual content.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.SmartTags.Views;

public partial class TagType : UserControl {
    public TagType() {
        InitializeComponent();
    }
}
