/*
 * Loads the markup and makes OrderedMeasureDetails both a drag source and a drop target, so its
 * items can be dragged within it.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    public partial class MeasureRuleDetailsView : UserControl
    {
        public MeasureRuleDetailsView()
        {
            InitializeComponent();

            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(OrderedMeasureDetails, true);
            GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(OrderedMeasureDetails, true);
        }
    }
}
