/*
 * Code-behind for a WPF user control whose constructor loads the layout defined in its
 * accompanying XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Parameters.AssemblyDimensions
{
    /// <summary>
    /// Логика взаимодействия для CalculateAssemblyDimensionsSettings.xaml
    /// </summary>
    public partial class CalculateAssemblyDimensionsSettings : UserControl
    {
        public CalculateAssemblyDimensionsSettings()
        {
            // Builds the control tree from the XAML; named child elements are null until this call
            // has run.
            InitializeComponent();
        }
    }
}
