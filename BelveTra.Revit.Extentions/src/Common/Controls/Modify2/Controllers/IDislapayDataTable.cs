using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2.Controllers
{
    /// <summary>
    /// Builds and shows the grid table of an element browser in place of its own way.
    /// </summary>
    public interface IDislapayDataTable
    {
        DataTable GetTmpTable(DataTable dataTable, List<string> groupFields, List<string> visibleColumns);

        void ShowTmpTable(DataTable table, bool refreshDataNeeded, DataGridView dataGridView, List<string> groupFields, DataTable dataTable,
            ParameterDataManager parameterData, EventHandler dataSourceChanged, Dictionary<string, int> columnsWidths);
    }
}
