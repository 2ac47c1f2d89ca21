/*
 * Builds the column list and a bracketed sort expression from the saved field selection. Any field
 * the given DataTable lacks is dropped, and the trimmed selection is saved back when that
 * happened. GetFilter is the overridable source of both objects.
 */
using System;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public class BidBrowserControler
    {
        /// <summary>
        /// Virtual so a derived controller can supply the filter and selection; this version
        /// returns fresh, empty objects.
        /// </summary>
        public virtual void GetFilter(
            out DataSerializations.ElementFilter filter,
            out DataSerializations.ElementFilterSelected filterSelected)
        {
            filter = new DataSerializations.ElementFilter();
            filterSelected = new DataSerializations.ElementFilterSelected();
        }

        public string[] GetFilterSelectedFields(
            out string sortString, 
            System.Data.DataTable dataTable = null)
        {
            sortString = "";
            try
            {
                this.GetFilter(out var filter, out var filterSelected);
                bool changed = false;

                bool restart = true;
                // Removing from the list inside foreach would break its enumerator, so each
                // removal breaks out and the scan restarts until a full pass removes nothing.
                while (restart)
                {
                    restart = false;
                    foreach (string sortField in filterSelected.Fields)
                    {
                        // With no DataTable passed, every saved field is kept.
                        if (dataTable != null && !dataTable.Columns.Contains(sortField))
                        {
                            filterSelected.Fields.Remove(sortField);
                            changed = true;
                            restart = true;
                            break;
                        }
                    }
                }

                if (changed)
                {
                    filter.SerializeSelected(filterSelected);
                }


                foreach (string str in filterSelected.Fields)
                {
                    sortString += ", [" + str + "]";
                }

                // Drops the leading separator: fields Name and Level give ", [Name], [Level]" and
                // then "[Name], [Level]".
                sortString = sortString.Substring(2);

                return filterSelected.Fields.ToArray();
            }
            catch { }

            return null;
        }
    }
}
