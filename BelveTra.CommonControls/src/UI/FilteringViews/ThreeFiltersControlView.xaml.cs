using System.Windows.Controls;
using BelveTra.CommonControls.Resources;

namespace BelveTra.CommonControls.UI.FilteringViews
{
    /// <summary>
    /// Three filter rows (filter by, criteria, value, and/or to the next row) of a FilteringBy3ViewModel.
    /// </summary>
    public partial class ThreeFiltersControlView : UserControl
    {
        public ThreeFiltersControlView()
        {
            InitializeComponent();
            groupBox.Header = TranslationUtils.GetString("groupBoxFilterBy");
        }
    }
}
