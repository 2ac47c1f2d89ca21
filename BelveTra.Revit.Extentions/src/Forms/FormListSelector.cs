/*
 * This parameterless constructor builds only the designer layout, with no items and no extra event
 * handlers.
 */
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Forms
{
    public partial class FormListSelector : Form
    {
        public FormListSelector()
        {
            InitializeComponent();
        }
    }
}
