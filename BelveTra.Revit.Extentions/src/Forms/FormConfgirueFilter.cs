using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;

namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// The plain grouping dialog: the element filter panel over any fields, with no groups required.
    /// Its OK button saves the choice and closes the dialog with DialogResult.OK.
    /// </summary>
    public class FormConfgirueFilter : Form
    {
        private readonly ElementFilterControl elementFilter = new ElementFilterControl { Dock = DockStyle.Fill, Name = "elementFilter" };

        public FormConfgirueFilter(ElementFilter filter, ElementFilterSelected filterSelected, string caption)
        {
            ClientSize = new System.Drawing.Size(217, 474);
            ShowIcon = false;
            Text = caption;
            Controls.Add(elementFilter);
            elementFilter.Init(filter, filterSelected);
        }
    }
}
