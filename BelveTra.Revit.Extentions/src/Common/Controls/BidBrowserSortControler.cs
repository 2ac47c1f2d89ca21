using System.Collections.Generic;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// The sort choice of an element browser's grid as a filter: every visible column is a field,
    /// and the columns holding selected cells are the chosen sort fields.
    /// </summary>
    public class BidBrowserSortControler : BidBrowserControler
    {
        private readonly DataGridView _dataGridView;

        public BidBrowserSortControler(DataGridView dataGridView)
        {
            _dataGridView = dataGridView;
        }

        public override void GetFilter(out DataSerializations.ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            filter = new DataSerializations.ElementFilter { Fields = new List<Field>(), SerializationName = "_BidBrowserSortControler.xml" };
            foreach (DataGridViewColumn column in _dataGridView.Columns)
                if (column.Visible)
                    filter.Fields.Add(new Field { Name = column.Name, Caption = column.HeaderText });

            filterSelected = new ElementFilterSelected { Fields = new List<string>(), Groups = new List<string>() };
            foreach (DataGridViewCell cell in _dataGridView.SelectedCells)
                if (!filterSelected.Fields.Contains(cell.OwningColumn.Name))
                    filterSelected.Fields.Add(cell.OwningColumn.Name);
        }
    }
}
