/*
 * Handles a grid's selection change by collecting the Revit elements held in the logger's
 * element-object column of the selected rows and passing them to ViewUtils.ShowAndSelectElements.
 * Grids without that column are ignored, and cells that do not hold an Element are skipped. Every
 * exception is swallowed, so the handler never throws back into the UI event.
 */
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.EventHandlers
{
  public class DataGridViewSelectionChangedEvents
  {
    public static void LoggerDataGrid_SelectionChanged(object sender, EventArgs e)
    {
      try
      {
        DataGridView dgv = sender as DataGridView;
        if (dgv != null)
        {
          // Checking for the column first avoids an exception from indexing a column that does not
          // exist.
          if (dgv.Columns.Contains(Logger.ColumnName_ElementObject))
          {
            List<DataGridViewRow> selectedRows = DgvUtils.GetSelectedRows(dgv);

            if (selectedRows != null && selectedRows.Count > 0)
            {
              List<Element> elements = new List<Element>();
              foreach (DataGridViewRow selectedRow in selectedRows)
              {
                try
                {
                  Element targetElement = selectedRow.Cells[Logger.ColumnName_ElementObject].Value as Element;
                  if (targetElement != null)
                  {
                    // If reading Id throws, the catch below skips only this row and keeps the
                    // rest.
                    var id = targetElement.Id;
                    elements.Add(targetElement);
                  }
                }
                catch { }
              }

              // The view is only changed when at least one element was found.
              if(elements != null && elements.Count>0)
              {
                ViewUtils.ShowAndSelectElements(elements);
              }
            }
          }
        }
      }
      catch
      {
      }
    }
  }
}
