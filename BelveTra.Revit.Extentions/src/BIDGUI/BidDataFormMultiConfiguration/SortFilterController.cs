using System.IO;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Revit.Extentions.Common.EventHandlers;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration
{
    /// <summary>
    /// Keeps the sort and row filters of the bid data grid per configuration, in
    /// "&lt;appSubFolder&gt;\&lt;category&gt;\&lt;configuration&gt;.xml".
    /// </summary>
    public class SortFilterController
    {
        string _appSubFolder = "SFS";
        public bool FromSelection = false;
        // The files are those of the Modify elements grid's controller: reading, renaming and deleting go through it.
        readonly SortFilterController2 _files;

        public SortFilterController(string appSubFolder)
        {
            _appSubFolder = appSubFolder;
            _files = new SortFilterController2(appSubFolder);
        }

        /// <summary>The picked tree node and its parents (not the root) become the row filter.</summary>
        public void SetRowFilter(object sender, ListOfObjectsEventArgs e)
        {
            var control = (InternalFilterAndSortControl)sender;
            var fields = new System.Collections.Generic.List<Common.Controls.BidBrowserTreeViewTag>();
            control.SetRowFilter(e.Objects[0] as TreeNode, ref fields);
            control.RowFilter = Utilities.DataSetUtilities.GetKeyValueList4RowFilter(fields);
            control.Sort.Clear();
        }

        public void Serialize(string categoryName, string serializationName, UcBidData bidData)
        {
            var f = bidData.FilterAndSortControl;
            ApplicationData.SerializeXml(new SortFilterSerialization2 { Sort = f.Sort, RowFilter = f.RowFilter, RowFilterGrid = f.RowFilterGrid }, Path.Combine(_appSubFolder, categoryName, serializationName));
        }

        /// <summary>Puts the saved sort and filters into the grid's filter control.</summary>
        public void GetSortAndFilter(ref UcBidData bidData, string categoryName, string serializationName)
        {
            SortFilterSerialization2 saved = _files.Deserialize(categoryName, serializationName);
            if (saved == null || FromSelection)
                return;
            bidData.FilterAndSortControl.Sort = saved.Sort;
            bidData.FilterAndSortControl.RowFilter = saved.RowFilter;
            bidData.FilterAndSortControl.RowFilterGrid = saved.RowFilterGrid;
        }

        /// <summary>As GetSortAndFilter, and with applyToGrid shows the grid by them.</summary>
        public void SetSortAndFilter(ref UcBidData bidData, string categoryName, string serializationName, bool applyToGrid)
        {
            GetSortAndFilter(ref bidData, categoryName, serializationName);
            if (applyToGrid && !FromSelection)
            {
                bidData.FilterAndSortControl.CollectUiData();
                bidData.FilterAndSortControl.SetUiData();
            }
        }

        public void Rename(string categoryName, string oldConfigName, string configurationName) => _files.Rename(categoryName, oldConfigName, configurationName);

        public void Delete(string categoryName, string configurationName) => _files.Delete(categoryName, configurationName);
    }
}
