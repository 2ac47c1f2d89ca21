/*
 * Builds a filter pair from a DataGridView for sorting. The catalogue is every visible column, and
 * the selection is the set of columns that hold selected cells. Callers such as
 * GetFilterSelectedFields reach it through the virtual GetFilter, so the sort follows the grid's
 * current selection rather than a saved file.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance
{
    public class BidDataSortControler:ElementInfoController
    {
        DataGridView _dataGridView;
        public BidDataSortControler()
        {
        }
        /// <summary>
        /// GetFilter reads this grid, so it needs an instance built with this constructor.
        /// </summary>
        public BidDataSortControler(DataGridView dataGridView)
        {
            _dataGridView = dataGridView;
        }
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            filter = new ElementFilter();
            filter.Fields = new List<Field>();
            filter.SerializationName = "_BidDataSortControler.xml";

            foreach(DataGridViewColumn col  in _dataGridView.Columns)
            {
                if(col.Visible)
                {
                    Field field = new Field();
                    field.Name = col.Name;
                    field.Caption = col.HeaderText;
                    filter.Fields.Add(field);
                }
            }


            filterSelected = new ElementFilterSelected();
            filterSelected.Fields = new List<string>();
            filterSelected.Groups = new List<string>();
            // Several selected cells can share one column, so the Contains check keeps one entry
            // per column, in the order the cells are enumerated.
            foreach (DataGridViewCell cell in _dataGridView.SelectedCells)
            {
                if (!filterSelected.Fields.Contains(cell.OwningColumn.Name))
                {
                    filterSelected.Fields.Add(cell.OwningColumn.Name);
                }
            }
        }
    }
}
