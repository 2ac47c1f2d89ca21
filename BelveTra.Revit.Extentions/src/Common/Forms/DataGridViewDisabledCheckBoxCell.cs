/*
 * A check box cell that is drawn greyed while ReadOnly, with its check shown from the value;
 * otherwise the normal drawing is used.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>A check box cell that is drawn greyed while it is read-only.</summary>
    public class DataGridViewDisabledCheckBoxCell : DataGridViewCheckBoxCell
    {
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (!ReadOnly)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }
            using (var back = new SolidBrush(cellStyle.BackColor))
                graphics.FillRectangle(back, cellBounds);
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            // A 13 by 13 box is centred in the cell: a 60 by 22 cell at (0, 0) puts it at (23, 4).
            var box = new Rectangle(cellBounds.X + (cellBounds.Width - 13) / 2, cellBounds.Y + (cellBounds.Height - 13) / 2, 13, 13);
            // Only a true bool or CheckState.Checked draws a check; null and Indeterminate draw an
            // empty box.
            bool isChecked = value is bool b && b || value is CheckState s && s == CheckState.Checked;
            ControlPaint.DrawCheckBox(graphics, box, ButtonState.Inactive | (isChecked ? ButtonState.Checked : ButtonState.Normal));
        }
    }
}
