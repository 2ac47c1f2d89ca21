/*
 * Dialog for editing panel layout split settings, with the window itself as the binding source.
 * Its combo boxes offer the SplitDirection and SpacingType values. On save, the settings are
 * written to XML under the file name for their unit system, except in modify mode. The dialog then
 * closes with a positive result.
 */
using System;
using System.Windows;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.SplitExtentions.View.ProfileSplitSettings
{
    /// <summary>
    /// Edits the panel layout split settings. Out of modify mode the confirmed settings are saved
    /// for the document's unit system, where PanelLayoutSplitSettingsProvider reads them.
    /// </summary>
    public partial class PanelSplitSettingWindow : Window
    {
        public DocumentContainer DocHolder { get; set; }

        public PanelLayoutSplitSettings SplitS { get; set; }

        public PanelWindowVisibility VisibilitySettings { get; set; }

        public bool ModifyMode { get; set; }

        public PanelSplitSettingWindow(DocumentContainer docH, PanelLayoutSplitSettings splitSettings, PanelWindowVisibility panelWindowVisibility, bool modifyMode = false)
        {
            InitializeComponent();
            comboBoxSplitOrientation.ItemsSource = Enum.GetValues(typeof(SplitDirection));
            comboBoxStudSpacingType.ItemsSource = Enum.GetValues(typeof(SpacingType));

            DocHolder = docH;
            SplitS = splitSettings;
            VisibilitySettings = panelWindowVisibility;
            ModifyMode = modifyMode;
            // The title from the XAML stays unless the settings supply a non-empty one.
            if (!string.IsNullOrEmpty(splitSettings?.WindowTitle))
            {
                Title = splitSettings.WindowTitle;
            }

            // Bindings resolve against this window's properties, so edits change the SplitS object
            // passed in.
            DataContext = this;
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // In modify mode nothing is written, and the caller gets back the SplitS object as
            // edited.
            if (ModifyMode == false)
            {
                ApplicationData.SerializeXml(SplitS, PanelLayoutSplitSettings.GetFileName(SplitS.DisplayUnitSystem));
            }

            // Gives the caller of ShowDialog a true result to tell the save apart from a cancel.
            DialogResult = true;
            Close();
        }
    }
}
