/*
 * A button cell that, when disabled, is drawn greyed in place of the normal button; Enabled is
 * copied on Clone.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>A button cell that can be disabled; a disabled one is drawn greyed.</summary>
    public class DataGridViewDisableButtonCell : DataGridViewButtonCell
    {
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// base.Clone knows nothing of Enabled, so it is copied here; otherwise a clone, such as a
        /// row made from the cell template, would come back enabled.
        /// </summary>
        public override object Clone()
        {
            var cell = (DataGridViewDisableButtonCell)base.Clone();
            cell.Enabled = Enabled;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (Enabled)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                return;
            }
            // The disabled drawing is done by hand: background, border, then an inactive button.
            using (var back = new SolidBrush(cellStyle.BackColor))
                graphics.FillRectangle(back, cellBounds);
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            // The button is inset 2 pixels on each side, so a 100 by 22 cell draws a 96 by 18
            // button.
            Rectangle button = Rectangle.Inflate(cellBounds, -2, -2);
            ControlPaint.DrawButton(graphics, button, ButtonState.Inactive);
            TextRenderer.DrawText(graphics, formattedValue as string, DataGridView.Font, button, SystemColors.GrayText);
        }
    }
}
