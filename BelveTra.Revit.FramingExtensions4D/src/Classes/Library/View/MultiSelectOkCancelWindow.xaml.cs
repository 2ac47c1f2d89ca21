using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Library.View
{
    /// <summary>
    /// A checklist dialog with OK and Cancel (its model: MultiSelectModelBase).
    /// </summary>
    public partial class MultiSelectOkCancelWindow : Window
    {
        public MultiSelectOkCancelWindow()
        {
            InitializeComponent();
        }
    }
}
