/*
 * Saves and restores the sort and row filter state of a BidBrowserModify2 grid as XML, one file
 * per category and configuration name, under an application subfolder. Picking a tree node turns
 * the node's path into a row filter and clears the sort. Loaded state is applied to the browser
 * and pushed to its UI. Renaming and deleting a configuration touch the matching file, and
 * failures in reading, renaming and deleting are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.EventHandlers;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    /// <summary>
    /// Keeps the sort and row filters of the Modify elements grid per configuration, in
    /// "&lt;appSubFolder&gt;\&lt;category&gt;\&lt;configuration&gt;.xml".
    /// </summary>
    public class SortFilterController2
    {
        /// <summary>
        /// The constructor always overwrites this value with its argument.
        /// </summary>
        string _appSubFolder = "SFS";
        /// <summary>
        /// Set by the caller; when true, SetSortAndFilter leaves the grid unchanged.
        /// </summary>
        public bool FromSelection = false;

        public SortFilterController2(string appSubFolder)
        {
            _appSubFolder = appSubFolder;
        }

        /// <summary>
        /// The picked tree node and its parents (not the root) become the row filter.
        /// </summary>
        public void SetRowFilter(BidBrowserModify2 bidBrowser, TreeNode node)
        {
            var fields = new List<BidBrowserTreeViewTag>();
            // Walks from the picked node up to, but not including, the root. For example, picking
            // B in root > A > B gives the tags [B, A]. Picking the root itself gives an empty list
            // and so an empty filter.
            for (TreeNode n = node; n != null && n.Parent != null; n = n.Parent)
                fields.Add(n.Tag as BidBrowserTreeViewTag);
            bidBrowser.RowFilter = fields.Count > 0 ? DataSetUtilities.GetKeyValueList4RowFilter(fields) : new List<ElementExtentions.StorageClasses.KeyValue>();
            bidBrowser.Sort.Clear();
        }

        public void SetRowFilter(object sender, ListOfObjectsEventArgs e)
        {
            // Only the first object of the event arguments is used, as the picked TreeNode.
            SetRowFilter(sender as BidBrowserModify2, e.Objects[0] as TreeNode);
        }

        public void Serialize(string categoryName, string serializationName, BidBrowserModify2 bidBrowser)
        {
            // These are the same three properties that SetSortAndFilter writes back.
            var sortFilterSerialization = new SortFilterSerialization2 { Sort = bidBrowser.Sort, RowFilter = bidBrowser.RowFilter, RowFilterGrid = bidBrowser.RowFilterGrid };
            ApplicationData.SerializeXml(sortFilterSerialization, Path.Combine(_appSubFolder, categoryName, serializationName));
        }

        /// <summary>
        /// Null when the configuration has no saved sort and filters.
        /// </summary>
        public SortFilterSerialization2 Deserialize(string categoryName, string serializationName)
        {
            try
            {
                // Any exception while reading gives null, as does a file whose content is not a
                // SortFilterSerialization2.
                return ApplicationData.DeserializeXml(typeof(SortFilterSerialization2), Path.Combine(_appSubFolder, categoryName, serializationName)) as SortFilterSerialization2;
            }
            catch { return null; }
        }

        /// <summary>
        /// Applies the saved sort and filters to the grid, unless the grid was opened from a
        /// selection.
        /// </summary>
        public void SetSortAndFilter(ref BidBrowserModify2 bidBrowser, string categoryName, string serializationName)
        {
            SortFilterSerialization2 saved = Deserialize(categoryName, serializationName);
            if (saved == null || FromSelection)
                return;
            bidBrowser.Sort = saved.Sort;
            bidBrowser.RowFilter = saved.RowFilter;
            bidBrowser.RowFilterGrid = saved.RowFilterGrid;
            // The three properties are set before these two UI calls, so both calls see the
            // restored state.
            bidBrowser.CollectUiData();
            bidBrowser.SetUiData();
        }

        public void Rename(string categoryName, string oldConfigName, string configurationName)
        {
            try
            {
                // Both names get the .xml extension added here, and any exception is ignored, so a
                // failed rename leaves the old file as it was.
                ApplicationData.RenameFile(Path.Combine(_appSubFolder, categoryName, oldConfigName + ".xml"), Path.Combine(_appSubFolder, categoryName, configurationName + ".xml"));
            }
            catch (Exception) { }
        }

        public void Delete(string categoryName, string configurationName)
        {
            try
            {
                ApplicationData.GetFileName(Path.Combine(_appSubFolder, categoryName, configurationName + ".xml"), true);
            }
            catch (Exception) { }
        }
    }
}
