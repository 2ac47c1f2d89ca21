using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Controller of the element browser: supplies the grouping filter of the grid and decides
    /// which grid commands are offered.
    /// </summary>
    public class ElementInfoControler : BidBrowserControler
    {
        /// <summary>
        /// Deleting is offered only when rows are selected and none of them is read-only (rows of
        /// linked documents are).
        /// </summary>
        public static void EnableElementDeleteMenu(ref ToolStripMenuItem menuItem, DataGridView dataGridView, UIApplication uiApp)
        {
            var rows = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).Distinct().ToList();
            menuItem.Enabled = uiApp != null && rows.Count > 0 && rows.All(r => !r.ReadOnly);
        }
    }
}
