using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// A form hosting an element browser whose tree holds command nodes (TreeViewNodeCommands):
    /// the browser hands a picked command node to the form instead of filling its grid.
    /// </summary>
    public interface ITreeViewNodeCommandsProceeder
    {
        void AfterSelect(ref DataGridView dataGridView, TreeNode node);
    }
}
