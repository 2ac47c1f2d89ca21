using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// A form hosting an element browser that sets the grid's row filter from a picked tree node.
    /// </summary>
    public interface IBidBrowserForm
    {
        void SetRowFilter(TreeNode node);
    }
}
