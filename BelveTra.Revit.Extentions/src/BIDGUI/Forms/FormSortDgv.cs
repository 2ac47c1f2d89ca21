using System.Windows.Forms;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;

namespace BelveTra.Revit.Extentions.BIDGUI.Forms
{
    /// <summary>
    /// The field order dialog of the bid data grid (sorting and grouping): the grouping panel,
    /// which saves the ticked fields of the filter and closes the form itself.
    /// </summary>
    public class FormSortDgv : Form
    {
        public UcConfigureGrouping ucConfigureGrouping = new UcConfigureGrouping { Dock = DockStyle.Fill };

        public FormSortDgv(ElementFilter filter, ElementFilterSelected filterSelected, string caption)
        {
            Text = caption;
            Width = 600;
            Height = 500;
            Controls.Add(ucConfigureGrouping);
            ucConfigureGrouping.Init(filter, filterSelected);
        }
    }
}
