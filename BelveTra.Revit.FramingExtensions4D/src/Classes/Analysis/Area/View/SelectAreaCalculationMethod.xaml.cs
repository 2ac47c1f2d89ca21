/*
 * Code-behind for the area-method dialog. OK sets DialogResult true and closes the window.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area.View;

public partial class SelectAreaCalculationMethod
{
    public SelectAreaCalculationMethod()
    {
        InitializeComponent();
    }
    private void OkClick(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
