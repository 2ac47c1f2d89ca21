using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controls
{
    /// <summary>
    /// The control of the sort-mark dialog that collects the sort parameters; only the tolerance box
    /// the configuration fills is written here.
    /// </summary>
    public class SMParameterCollector : UserControl
    {
        public TextBox tbTolerance = new TextBox();

        public SMParameterCollector()
        {
            Controls.Add(tbTolerance);
        }
    }
}
