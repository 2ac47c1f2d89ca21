/*
 * Carries two data tables, a field list and a mapping from new rows to old rows to the handlers of
 * a sort event. The constructor stores these references as given.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace BelveTra.Revit.Extentions.Common.EventHandlers
{
  public class BidBrowserSortDataEventArgs : EventArgs
  {
    public DataTable Main;
    public DataTable Temporary;
    public List<string> Fields;
    /// <summary>
    /// Key - new row, value - old row
    /// </summary>
    public Dictionary<DataRow, DataRow> NewOldRows;

    public BidBrowserSortDataEventArgs(DataTable main, DataTable temporary, List<string> fields, Dictionary<DataRow, DataRow> newOldRows)
    {
      this.Main = main;
      this.Temporary = temporary;
      this.Fields = fields;
      this.NewOldRows = newOldRows;
    }
  }
}
