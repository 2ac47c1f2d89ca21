/*
 * Supports Windows Forms dialogs in several ways. It places a form centred on the mouse cursor and
 * pushes it back inside the working area of the screen under the cursor. It checks text boxes for
 * blank text, for fraction strings and for numbers within a range, and it widens grid columns to
 * fit their text. A failing check colours the box red, or LightCoral when the box is read-only,
 * and the TriState argument picks the reaction: UseDefault only colours, True also shows a modal
 * message and focuses the box, and False leaves the normal colour. CheckString and CheckNumber
 * share the static lastBgColors map, so a box that passes gets back the background it had before
 * it was marked, including the Control colour set by ReadOnlyField.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using BelveTra.Revit.UnitUtilities;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Has only static members and keeps no per-instance state.
    /// </summary>
    public class MyGUI
    {
        /// <summary>
        /// Maps "parent name : box name" to the last background seen on that box while it was not
        /// red, LightCoral or yellow. The check methods create it on first use, and every form that
        /// calls them shares it.
        /// </summary>
        private static Dictionary<string, Color> lastBgColors;
        
        /// <summary>
        /// Устанавливает положение формы с учетом текущего положения КУРСОРА.
        /// (центр - верхний и нижний угол зависят от высоты и ширины формы)
        /// </summary>
        /// <param name="form"></param>
        public static void SetFormLocationByMouse(Form form)
        {
            // получаем верхний УГОЛ формы для заданной СВОЕЙ ТОЧКИ ЦЕНТРА
            var form_new_center = CalcUpperCornerFromCenterPoint(Control.MousePosition, form.Size);

            // получаем Screen, на котором находится наш курсор
            Screen curr_screen = Screen.FromPoint(Control.MousePosition);

            // проверяем, чтобы X верхнего угла находился в пределах Screen (!!!)
            if (form_new_center.X < curr_screen.WorkingArea.Left)
                form_new_center = new Point(curr_screen.WorkingArea.Left, form_new_center.Y);
            else if ((form_new_center.X + form.Width) > curr_screen.WorkingArea.Right)
                form_new_center = new Point(curr_screen.WorkingArea.Right - form.Width, form_new_center.Y);

            // проверяем, чтобы Y верхнего угла находился в пределах Screen (!!!)
            if (form_new_center.Y < curr_screen.WorkingArea.Top)
                form_new_center = new Point(form_new_center.X, curr_screen.WorkingArea.Top);
            else if ((form_new_center.Y + form.Height) > curr_screen.WorkingArea.Bottom)
                form_new_center = new Point(form_new_center.X, curr_screen.WorkingArea.Bottom - form.Height);

            // устанавливаем новое положение формы
            form.Location = form_new_center;
        }

        /// <summary>
        /// Возвращает точку верхнего левого угла формы для её последующего позиционирования.
        /// Данная точка является точкой Location формы
        /// </summary>
        /// <param name="center"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Point CalcUpperCornerFromCenterPoint(Point center, Size size)
        {
            // Integer division drops the half pixel for odd sizes: centre (500, 400) with size 301
            // x 200 gives (350, 300), so an odd-sized form sits half a pixel right of exact
            // centring.
            return new Point(center.X - (size.Width/2), center.Y - (size.Height/2));
        }


        /// <summary>
        /// Проверяет TextBox на пустоту и расцвечивает его
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="raiseError"></param>
        /// <param name="falseIfEmpty"></param>
        /// <returns></returns>
        public static bool CheckText(ref TextBox tb, TriState raiseError, bool falseIfEmpty = true)
        {
            Color OrigColor = SystemColors.Window;
        
            // Resetting first clears a red mark left by an earlier failed check, even when the box
            // then passes.
            tb.BackColor = OrigColor;
        
            // возвращаем True, если пустое поле нам не важно
            if (falseIfEmpty == false) return true;
        
            var text = tb.Text;
            // Trimming makes text of only spaces or tabs count as empty, while the box text itself
            // is left unchanged.
            var newText = text.Trim();

            // Any non-blank text passes, because no other content test is made here.
            if (string.IsNullOrEmpty(newText) == false) return true;
        
            if (lastBgColors == null) lastBgColors = new Dictionary<string, Color>();
        
            Color errorColor = default;
            // A read-only box is marked LightCoral instead of Red, and each check method makes the
            // same choice.
            if (tb.ReadOnly)
            {
                errorColor = Color.LightCoral;
            }
            else
            {
                errorColor = Color.Red;
            }
        
            // UseDefault and True both colour the box, while False only returns false and keeps
            // the window colour set above.
            if (raiseError == TriState.UseDefault | raiseError == TriState.True)
                tb.BackColor = errorColor;
            else
                tb.BackColor = OrigColor;
        
            if (raiseError == TriState.True)
            {
                Interaction.MsgBox("Value cannot be empty",
                    MsgBoxStyle.Exclamation, "Wrong value");
                // MsgBox is modal, so focus returns to the box once the user closes the message.
                tb.Focus();
            }
        
            return false;
        }
        /// <summary>
        /// Проверяет текст в строке, как в раскрывающемся списке (с учетом дроби)
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="raiseError"></param>
        /// <returns></returns>
        public static bool CheckString(ref TextBox tb, TriState raiseError)
        {
            if (lastBgColors == null) lastBgColors = new Dictionary<string, Color>();

            Color okColor = SystemColors.Window;
            Color errorColor = default;
            if (tb.ReadOnly)
            {
                errorColor = Color.LightCoral;
            }
            else
            {
                errorColor = Color.Red;
            }

            var str = tb.Text;

            // The current background is stored only when it is not a marker colour. A box still
            // marked from an earlier failure therefore keeps its older stored colour as the one to
            // restore.
            if (tb.BackColor != Color.Red & tb.BackColor != Color.LightCoral & tb.BackColor != Color.Yellow)
            {
                // The box must have a parent, because the parent's name is part of the key.
                lastBgColors[tb.Parent.Name + " : " + tb.Name] = tb.BackColor;
            }

            // Uses the colour stored under this key; if the box is already red, light coral or
            // yellow on its first check, no key exists yet and the window colour is kept.
            Color storedColor;
            if (lastBgColors.TryGetValue(tb.Parent.Name + " : " + tb.Name, out storedColor))
                okColor = storedColor;

            // The text goes to MyUnit.CheckStringForFractions as typed, with no separator
            // replacement as in CheckNumber.
            if (MyUnit.CheckStringForFractions(str) == false)
            {
                if (raiseError == TriState.UseDefault | raiseError == TriState.True)
                    tb.BackColor = errorColor;
                else
                    tb.BackColor = okColor;

                if (raiseError == TriState.True)
                {
                    Interaction.MsgBox(Ac.Mui.Localization.GetString("messageWrongFraction"),
                        MsgBoxStyle.Exclamation, "Wrong value");
                    tb.Focus();
                }

                return false;
            }
            else
            {
                // A passing box gets back its stored colour, which clears any earlier red mark.
                tb.BackColor = okColor;

                return true;
            }
        }
        /// <summary>
        /// Проверяет TextBox на корректность числа
        /// </summary>
        /// <param name="tb"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="raiseError"></param>
        /// <param name="digitsAfterDecimal"></param>
        /// <returns></returns>
        public static bool CheckNumber(ref TextBox tb, double min, double max, TriState raiseError, int digitsAfterDecimal = 2)
        {
            if (lastBgColors == null) lastBgColors = new Dictionary<string, Color>();

            Color okColor = SystemColors.Window;
            Color errorColor = default;
            if (tb.ReadOnly)
            {
                errorColor = Color.LightCoral;
            }
            else
            {
                errorColor = Color.Red;
            }

            var str = tb.Text;
            // Both comma and point become the current culture's decimal separator. Under a comma
            // culture, "2.5" and "2,5" both end as "2,5".
            str = str.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            str = str.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            if (tb.BackColor != Color.Red & tb.BackColor != Color.LightCoral & tb.BackColor != Color.Yellow)
            {
                lastBgColors[tb.Parent.Name + " : " + tb.Name] = tb.BackColor;
            }

            // The stored colour is read with the indexer, so an entry for this key must already
            // exist. The step above creates it unless the box already shows a marker colour.
            okColor = lastBgColors[tb.Parent.Name + " : " + tb.Name];

            // The range test only runs when IsNumeric accepts the normalised text.
            if (!Information.IsNumeric(str))
            {
                if (raiseError == TriState.UseDefault | raiseError == TriState.True)
                    tb.BackColor = errorColor;
                else
                    tb.BackColor = okColor;

                if (raiseError == TriState.True)
                {
                    Interaction.MsgBox("Enter correct number",
                        MsgBoxStyle.Exclamation, "Wrong value");
                    tb.Focus();
                }

                return false;
            }
            else
            {
                // The typed value is rounded before the range test. With 2 digits, "10.004"
                // becomes 10.00 and passes a maximum of 10. Only the local string changes, so the
                // box keeps the text as typed.
                str = Math.Round(Convert.ToDouble(str), digitsAfterDecimal).ToString();
                str = Format(str, digitsAfterDecimal);

                var num = Convert.ToDouble(str);
                // Both bounds are inclusive, so a value equal to min or max passes.
                if (num < min | num > max)
                {
                    if (raiseError == TriState.UseDefault | raiseError == TriState.True)
                        tb.BackColor = errorColor;
                    else
                        tb.BackColor = okColor;

                    if (raiseError == TriState.True)
                    {
                        Interaction.MsgBox("Value must be between " + min.ToString() +
                                           " and " + max.ToString(),
                            MsgBoxStyle.Exclamation, "Wrong value");
                        tb.Focus();
                    }

                    return false;
                }
                else
                {
                    tb.BackColor = okColor;

                    return true;
                }
            }
        }
        /// <summary>
        /// Формат вывода
        /// </summary>
        /// <param name="num"></param>
        /// <param name="digitsAfterDecimal"></param>
        /// <returns></returns>
        public static string Format(object num, int digitsAfterDecimal)
        {
            // FormatNumber is called with a leading zero, the default negative style and no digit
            // grouping. With 2 digits, 0.5 gives "0.50" and 1234.5 gives "1234.50", each with the
            // culture's separator, and CheckNumber parses the result back.
            return Strings.FormatNumber(num, digitsAfterDecimal, TriState.True, TriState.UseDefault, TriState.False);
        }

        /// <summary>
        /// На основании значения переменной устанавливает также цвет TextBox
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="IsReadOnly"></param>
        public static void ReadOnlyField(ref TextBox ctrl, bool IsReadOnly)
        {
            // Read-only boxes get the Control grey. It is not a marker colour, so CheckString and
            // CheckNumber store it and restore it after a passing check.
            if (IsReadOnly)
                ctrl.BackColor = SystemColors.Control;
            else
                ctrl.BackColor = SystemColors.Window;
            ctrl.ReadOnly = IsReadOnly;
        }

        /// <summary>
        /// Makes each column wide enough for its header and for the formatted text of every row,
        /// measured with the grid's own font.
        /// </summary>
        public static void SetDataGridViewColumnsWidthByText(ref DataGridView dataGridView)
        {
            Graphics graphics = dataGridView.CreateGraphics();
            System.Drawing.Font font = dataGridView.Font;
            foreach (DataGridViewColumn dataGridViewColumn in dataGridView.Columns)
            {
                // Cells get 3 pixels of padding, or 21 pixels in combo box columns.
                int cellPadding = 3;
                // The header width plus 3 pixels is the starting width, which the widest cell can
                // only increase.
                float width = (float)graphics.MeasureString(dataGridViewColumn.HeaderText, font).Width + 3f;
                if (dataGridViewColumn is DataGridViewComboBoxColumn)
                    cellPadding = 21;

                foreach (DataGridViewRow dataGridViewRow in dataGridView.Rows)
                {
                    string text = dataGridViewRow.Cells[dataGridViewColumn.Name].FormattedValue.ToString();
                    float textWidth = (float)graphics.MeasureString(text, font).Width + cellPadding;
                    if (textWidth > width)
                        width = textWidth;
                }

                // Three more pixels are added. A header of 50 gives 53, a combo cell of 60 gives
                // 81, and the column becomes 84 wide.
                dataGridViewColumn.Width = Convert.ToInt32(width + 3f);
            }
        }
    }
}
