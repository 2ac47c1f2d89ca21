/*
 * A dialog for dynamic updating of smart assemblies. It binds to the settings object from
 * AssembliesDynamicUpateSettings.Get and fills four text paragraphs from localized templates. Only
 * the OK button calls Pesisit. Closing the window any other way skips that call, so this window
 * saves nothing on that path.
 */
using System.Windows;
using System.Windows.Controls;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
using Localization = Ac.Mui.Localization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// Interaction logic for SmartAssembliesSettings.xaml
    /// </summary>
    public partial class SmartAssembliesSettings : Window
    {
        private readonly AssembliesDynamicUpateSettings _settings =
            AssembliesDynamicUpateSettings.Get();

        public SmartAssembliesSettings()
        {
            InitializeComponent();
            LoadDiscalmerParagraphs();
            DataContext = _settings;
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Pesisit runs before Close, so the settings are saved while the window is still open.
            _settings.Pesisit();
            Close();
        }

        private void LoadDiscalmerParagraphs()
        {
            var paragraph = string.Empty;
            // Each template receives localized terms wrapped in <b> markup as format arguments.
            // LocalizationUtils.GetInlinesList then turns the composed string into the inlines
            // that are appended to the paragraph.
            paragraph = string.Format(Localization.GetString("labelDynamicUpdateParagraph1"),
                "<b>" + Localization.GetString("discalmerDynamicSmartAssembliesUpdate") + "</b>");

            dynamicUpdateParagraph1.Inlines.AddRange(LocalizationUtils.GetInlinesList(paragraph));

            paragraph = string.Format(Localization.GetString("labelDynamicUpdateParagraph3"),
                "<b>" + Localization.GetString("labelSmartAssemblies") + "</b>");

            dynamicUpdateParagraph3.Inlines.AddRange(LocalizationUtils.GetInlinesList(paragraph));

            paragraph = string.Format(Localization.GetString("labelDynamicUpdateParagraph4"),
                "<b>" + Localization.GetString("discalmerDynamicSmartAssembliesUpdate") + "</b>");

            dynamicUpdateParagraph4.Inlines.AddRange(LocalizationUtils.GetInlinesList(paragraph));

            // This template takes two arguments: {0} is the disclaimer term and {1} is the
            // smart-assemblies label, both bolded.
            paragraph = string.Format(Localization.GetString("labelDynamicUpdateParagraph5"),
                "<b>" + Localization.GetString("discalmerDynamicSmartAssembliesUpdate") + "</b>",
                "<b>" + Localization.GetString("labelSmartAssemblies") + "</b>");

            dynamicUpdateParagraph5.Inlines.AddRange(LocalizationUtils.GetInlinesList(paragraph));
        }
    }
}
