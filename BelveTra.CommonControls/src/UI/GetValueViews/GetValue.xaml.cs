using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.CommonControls.UI.MessageBoxEx;
using BelveTra.CommonControls.Resources;

namespace BelveTra.CommonControls.UI.GetValueViews
{
    /// <summary>
    /// Asks for one text value, e.g. a configuration name. OK closes the dialog with true unless the
    /// value is empty (when that is not allowed) or one of the reserved names.
    /// </summary>
    public partial class GetValue : Window
    {
        private readonly bool _allowEmptyValue;

        public List<string> ReservedNames { get; set; } = new List<string>();

        public GetValue(bool allowEmptyValue)
        {
            InitializeComponent();
            _allowEmptyValue = allowEmptyValue;
            buttonOk.Content = TranslationUtils.GetString("buttonOK");
            buttonCancel.Content = TranslationUtils.GetString("buttonCancel");
            Loaded += (s, e) => { tbValue.Focus(); tbValue.SelectAll(); };
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (!_allowEmptyValue && string.IsNullOrWhiteSpace(tbValue.Text)) return;
            if (ReservedNames != null && ReservedNames.Any(x => DynamicPropUtils.StringCompare(x, tbValue.Text)))
            {
                MessageBox.Show(TranslationUtils.GetString("messageEnterUniqueName"), Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            DialogResult = true;
        }
    }
}
