/*
 * Code-behind for a list of compound-structure rows that groups the list by whichever column
 * header is clicked, taking that column's binding path as the group property on the collection's
 * default view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public partial class CompoundStructureRowView : UserControl
    {
        private string GroupingHeader = "AssemblyName";
        public CompoundStructureRowView()
        {
            InitializeComponent();
        }

        private void OnGridViewColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
                string sortBy = ((Binding)header.Column.DisplayMemberBinding).Path.Path;
                if (!string.IsNullOrWhiteSpace(sortBy))
                {
                    GroupingHeader = sortBy;
                    var items = ListView.ItemsSource;
                    // Setting the source to null and back makes the ListView regenerate its items
                    // from the same collection before the default view is regrouped.
                    ListView.ItemsSource = null;
                    ListView.ItemsSource = items;
                    CollectionView cv = (CollectionView)CollectionViewSource.GetDefaultView(ListView.ItemsSource);
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription(GroupingHeader);
                    // Clearing first keeps exactly one grouping level, so clicking one column and
                    // then another groups only by the second.
                    cv.GroupDescriptions.Clear();                    
                    cv.GroupDescriptions.Add(groupDescription);
                }
            }
            catch { }
        }
    }
}
