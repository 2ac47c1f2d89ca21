/*
 * Base for the filter controllers. GetFilter supplies a field catalogue and a selection, and
 * GetFilterSelectedFields turns that selection into column names plus a bracketed sort string. The
 * base GetFilter leaves both lists null, so GetFilterSelectedFields on the base class ends in the
 * catch and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    public class ContentController
    {
        public virtual void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            filter = new ElementFilter();
            filterSelected = new ElementFilterSelected();
        }
        public string[] GetFilterSelectedFields(out string sortString, DataTable dataTable = null)
        {
            sortString = "";
            try
            {
                ElementFilter filter;
                ElementFilterSelected filterSelected;
                GetFilter(out filter, out filterSelected);
                bool changed = false;
                bool removed = true;
                // The scan restarts after each removal, because removing from a list inside its
                // own foreach would break the enumerator; the loop ends after a pass that removes
                // nothing.
                while (removed)
                {
                    removed = false;
                    foreach (string field in filterSelected.Fields)
                    {
                        if(dataTable != null && !dataTable.Columns.Contains(field))
                        {
                            filterSelected.Fields.Remove(field);
                            changed = true;
                            removed = true;
                            break;
                        }
                    }
                }
                // Only a pruned selection is written back, so fields missing from the table also
                // drop out of the stored file.
                if (changed)
                {
                    filter.SerializeSelected(filterSelected);
                }
                foreach (string sel in filterSelected.Fields)
                {
                    sortString += ", [" + sel + "]";
                }
                // Example: Level and Mark give ", [Level], [Mark]", and this cut leaves "[Level],
                // [Mark]". With no fields the string is empty, so Substring throws and the method
                // returns null with sortString still empty.
                sortString = sortString.Substring(2);
                return filterSelected.Fields.ToArray();
            }
            catch { }
            return null;
        }
    }
}
