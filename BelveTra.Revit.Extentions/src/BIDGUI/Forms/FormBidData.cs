/*
 * Window that hosts the bid data grid across its whole area; the grid's Cancel closes it, and the
 * public OK and refresh handlers close it with DialogResult.OK or reload the model data.
 */
using System;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;

namespace BelveTra.Revit.Extentions.BIDGUI.Forms
{
    /// <summary>The bid data window: the bid data grid alone.</summary>
    public class FormBidData : Form
    {
        public UcBidData bidData = new UcBidData { Dock = DockStyle.Fill };

        public FormBidData()
        {
            Name = "FormBimData";
            Width = 1000;
            Height = 650;
            Controls.Add(bidData);
            bidData.CancelClick += (s, e) => Close();
        }

        public void bidData_OKClick(object sender, EventArgs e)
        {
            // Setting OK before closing lets a ShowDialog caller tell confirmation from cancel.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Reads the model again for the elements shown.</summary>
        public void bidData_RefreshClick(object sender, EventArgs e)
        {
            bidData.RefreshAllDataByUpdatingInfoAndSavedParameters();
        }
    }
}
