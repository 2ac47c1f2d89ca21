using System.Windows;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    /// Asks for one length. The value is shown and read in the document's length units and kept
    /// in ApiLengthValue in internal units; OK closes with true only for text that reads as a
    /// length.
    /// </summary>
    public partial class GetValueLength : Window
    {
        public double ApiLengthValue { get; set; }

        public Document Doc { get; set; }

        public GetValueLength()
        {
            InitializeComponent();
            buttonOk.Content = Ac.Mui.Localization.GetString("buttonOK");
            buttonCancel.Content = Ac.Mui.Localization.GetString("buttonCancel");
            Loaded += (s, e) =>
            {
                tbValue.Text = UnitFormatUtils.Format(Doc.GetUnits(), SpecTypeId.Length, ApiLengthValue, true, null);
                tbValue.Focus();
                tbValue.SelectAll();
            };
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (UnitFormatUtils.TryParse(Doc.GetUnits(), SpecTypeId.Length, tbValue.Text, out double value))
            {
                ApiLengthValue = value;
                DialogResult = true;
            }
        }
    }
}
