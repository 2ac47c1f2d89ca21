/*
 * Code-behind for a list of area rows that re-sorts the list when a column header is clicked. The
 * clicked column's binding path becomes the single ascending sort key on the collection's default
 * view, replacing any earlier sort.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public partial class AreasRowView : UserControl
    {
        private string GroupingHeader = "AssemblyName";
        public AreasRowView()
        {
            InitializeComponent();
        }

        private void OnGridViewColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
                // A column without a DisplayMemberBinding, or the filler header with no Column,
                // throws here, and the empty catch leaves the list as it was.
                string sortBy = ((Binding)header.Column.DisplayMemberBinding).Path.Path;
                if (!string.IsNullOrWhiteSpace(sortBy))
                {
                    GroupingHeader = sortBy;
                    var items = ListView.ItemsSource;
                    ListView.ItemsSource = null;
                    ListView.ItemsSource = items;
                    CollectionView cv = (CollectionView)CollectionViewSource.GetDefaultView(ListView.ItemsSource);
                    cv.SortDescriptions.Clear();
                    cv.SortDescriptions.Add(new SortDescription(GroupingHeader, ListSortDirection.Ascending));
                }
            }
            catch { }
        }
    }
}
