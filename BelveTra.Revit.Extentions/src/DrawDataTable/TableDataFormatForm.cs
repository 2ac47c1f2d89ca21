using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Form = System.Windows.Forms.Form;

namespace BelveTra.Revit.Extentions.DrawDataTable
{
    /// <summary>
    /// Draws the visible columns and rows of a grid as a table of text notes in the active view:
    /// a header row, then one row per grid row, each column as wide as its longest text.
    /// </summary>
    public class TableDataFormatForm : Form
    {
        public bool initTransaction4Modless = false;

        private readonly DataGridView _grid;
        private readonly UIApplication _uiApp;
        private readonly Action<Action> _taskExecutor;
        private readonly Button buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 10, Top = 10 };
        private readonly Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 95, Top = 10 };

        /// <summary>Row height and width of one character, in feet.</summary>
        public double RowHeight = 0.02;
        public double CharWidth = 0.008;

        public TableDataFormatForm(DataGridView grid, UIApplication uiApp, Action<Action> taskExecutor)
            : this(grid, uiApp, null, taskExecutor) { }

        public TableDataFormatForm(DataGridView grid, UIApplication uiApp, string caption, Action<Action> taskExecutor)
        {
            _grid = grid;
            _uiApp = uiApp;
            _taskExecutor = taskExecutor;
            Text = caption ?? string.Empty;
            ClientSize = new System.Drawing.Size(180, 45);
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            buttonOk.Click += (s, e) =>
            {
                // A modeless caller hands its executor in, so the view is changed in Revit's context.
                if (initTransaction4Modless && _taskExecutor != null)
                    _taskExecutor(() => DrawTable(_uiApp.ActiveUIDocument.Document.ActiveView));
                else
                    DrawTable(_uiApp.ActiveUIDocument.Document.ActiveView);
            };
        }

        /// <summary>
        /// Places the table with its top left corner at the origin of the view and returns the
        /// number of notes made.
        /// </summary>
        public int DrawTable(Autodesk.Revit.DB.View view)
        {
            Document doc = view.Document;
            var columns = _grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            var rows = _grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible && !r.IsNewRow).ToList();
            string[,] cells = new string[rows.Count + 1, columns.Count];
            for (int c = 0; c < columns.Count; c++)
            {
                cells[0, c] = columns[c].HeaderText ?? string.Empty;
                for (int r = 0; r < rows.Count; r++)
                    cells[r + 1, c] = Convert.ToString(rows[r].Cells[columns[c].Index].Value) ?? string.Empty;
            }
            var options = new TextNoteOptions { TypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType) };
            int made = 0;
            using (Transaction t = new Transaction(doc, Text.Length > 0 ? Text : "Draw table"))
            {
                t.Start();
                double x = 0;
                for (int c = 0; c < columns.Count; c++)
                {
                    int longest = 1;
                    for (int r = 0; r <= rows.Count; r++)
                        longest = Math.Max(longest, cells[r, c].Length);
                    for (int r = 0; r <= rows.Count; r++)
                    {
                        TextNote.Create(doc, view.Id, new XYZ(x, -r * RowHeight, 0), cells[r, c], options);
                        made++;
                    }
                    x += (longest + 2) * CharWidth;
                }
                t.Commit();
            }
            return made;
        }
    }
}
