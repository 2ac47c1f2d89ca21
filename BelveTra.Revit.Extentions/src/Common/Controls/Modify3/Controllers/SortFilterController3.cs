/*
 * Turns a selected tree node into a row filter on a sort/filter target, and saves, renames or
 * deletes stored sort and filter settings under a per-application subfolder. Filter fields come
 * from the tags on the path from the chosen node up to, but not including, the root, and
 * DataSetUtilities builds the filter from them. Stored settings are addressed by subfolder,
 * category and configuration name.
 */
using BelveTra.Revit.Extentions.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls.Modify3.Classes;
using BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.Extentions.Common.EventHandlers;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify3.Controllers
{
    public class SortFilterController3
    {
        string _appSubFolder = "SFS";
        public bool FromSelection = false;

        public SortFilterController3(string appSubFolder)
        {
            _appSubFolder = appSubFolder;
        }

        public void SetRowFilter(IBidBrowserSort bidBrowserSort, TreeNode node)
        {
            SetRowFilter(bidBrowserSort, node, true);
        }

        /// <summary>
        /// When clearSelect is true the sort list is emptied whether the filter was set or cleared.
        /// </summary>
        public void SetRowFilter(IBidBrowserSort bidBrowserSort, TreeNode node, bool clearSelect)
        {
            try
            {
                List<BidBrowserTreeViewTag> fields = new List<BidBrowserTreeViewTag>();
                SetRowFilter(node, ref fields);
                // No fields means the root itself was chosen, so control drops through to clear
                // the filter, as it does after any exception.
                if (fields.Count == 0)
                {

                }
                else
                {
                    bidBrowserSort.RowFilter = DataSetUtilities.GetKeyValueList4RowFilter(fields);
                    if (clearSelect)
                        bidBrowserSort.Sort.Clear();
                    return;
                }
            }
            catch (Exception) { }

            bidBrowserSort.RowFilter.Clear();

            if (clearSelect)
                bidBrowserSort.Sort.Clear();
        }

        /// <summary>
        /// Collects tags leaf first: for root &gt; A &gt; B, choosing B adds B's tag, then A's, and
        /// stops at the root, whose tag is never added.
        /// </summary>
        void SetRowFilter(TreeNode node, ref List<BidBrowserTreeViewTag> fields)
        {
            if (node.Parent == null) return;
            fields.Add(node.Tag as BidBrowserTreeViewTag);
            SetRowFilter(node.Parent, ref fields);
        }

        /// <summary>
        /// Copies the target's sort, row filter and grid filter into one object and writes it as
        /// XML at subfolder/category/name.
        /// </summary>
        public void Serialize(string categoryName, string serializationName, IBidBrowserSort bidBrowserSort)
        {
            SortFilterSerialization2 sortFilterSerialization = new SortFilterSerialization2();
            sortFilterSerialization.Sort = bidBrowserSort.Sort;
            sortFilterSerialization.RowFilter = bidBrowserSort.RowFilter;
            sortFilterSerialization.RowFilterGrid = bidBrowserSort.RowFilterGrid;

            string cfgFile = Path.Combine(_appSubFolder, categoryName, serializationName);

            ApplicationData.SerializeXml(sortFilterSerialization, cfgFile);
        }

        public void SetRowFilter(object sender, ListOfObjectsEventArgs e )
        {
            IBidBrowserSort bidBrowserSort = sender as IBidBrowserSort;
            // Only the first object is used, and it is expected to be a TreeNode; the sort is
            // always cleared.
            TreeNode tn = e.Objects[0] as TreeNode;

            SetRowFilter(bidBrowserSort, tn);
        }

        public void Rename(string categoryName, string oldConfigName, string configurationName)
        {
            try
            {
                // Any failure in the rename is swallowed, so the caller gets no sign of it.
                string oldName = Path.Combine(_appSubFolder, categoryName, oldConfigName + ".xml");
                string newName = Path.Combine(_appSubFolder, categoryName, configurationName + ".xml");
                ApplicationData.RenameFile(oldName, newName);
            }
            catch (Exception) { }
        }

        public void Delete(string categoryName, string configurationName)
        {
            try
            {
                string file = Path.Combine(_appSubFolder, categoryName, configurationName + ".xml");
                ApplicationData.GetFileName(file, true);
            }
            catch (Exception) { }
        }

    }
}
