using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.CalculateValue
{
    /// <summary>
    /// Computes a typed formula over named values: values[i] holds the values of the i-th name,
    /// one per row, and each row gives one result in SelectedCalculatedValues.
    /// </summary>
    public class CalculateValue : Form
    {
        public TextBox TextBoxParametersCalculateFormula = new TextBox { Dock = DockStyle.Top };
        public List<object> SelectedCalculatedValues = new List<object>();

        private readonly List<string> _names;
        private readonly List<List<object>> _values;
        private readonly StorageType _storageType;

        public CalculateValue(IEnumerable<KeyValuePair<string, object>> parameters, List<List<object>> values, StorageType storageType)
        {
            _names = parameters.Select(p => p.Key).ToList();
            _values = values;
            _storageType = storageType;
            Controls.Add(TextBoxParametersCalculateFormula);
        }

        /// <summary>
        /// Each name standing as a whole word in the formula is replaced by the row's value, longer
        /// names first, so neither a name inside another nor the letters of a function name are.
        /// </summary>
        public void Calculate()
        {
            SelectedCalculatedValues = new List<object>();
            int rows = _values.Count == 0 ? 1 : _values.Min(v => v.Count);
            var calculator = new JITCalculator { ShowMessages = false };
            for (int row = 0; row < rows; row++)
            {
                string formula = TextBoxParametersCalculateFormula.Text;
                foreach (int i in Enumerable.Range(0, _names.Count).OrderByDescending(i => _names[i].Length))
                {
                    object value = _values[i][row];
                    string text = value is string s ? "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : "(" + System.Convert.ToString(value, CultureInfo.InvariantCulture) + ")";
                    formula = System.Text.RegularExpressions.Regex.Replace(formula, @"(?<![\w.])" + System.Text.RegularExpressions.Regex.Escape(_names[i]) + @"(?!\w)", text.Replace("$", "$$"));
                }
                object result = null;
                if (calculator.CompileFormula(formula, ref result))
                    SelectedCalculatedValues.Add(_storageType == StorageType.Integer ? (object)System.Convert.ToInt32(result) : result);
            }
        }
    }
}
