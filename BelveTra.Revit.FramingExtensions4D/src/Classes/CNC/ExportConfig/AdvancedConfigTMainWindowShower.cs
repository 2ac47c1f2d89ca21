/*
 * Shows the advanced export configuration dialog as a modal window, keyed by a fixed identifier
 * string that the constructor also uses. A shower is created with that key, and the form is set up
 * only when the shower reports that no window with the key was already open. Setup runs in a set
 * order: merge two XAML resource dictionaries, attach the document container, build the config
 * manager, bind its current config, size and title the form, and bind window settings to an XML
 * file. ShowForm returns the dialog's result, or null when nothing is shown.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Extensions;


namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class AdvancedConfigTMainWindowShower : TMainWindow2Shower<AdvancedConfigTreeWindowVM>
    {
        /// <summary>
        /// Passes the same identifier string to the base that ShowForm uses for its own shower.
        /// </summary>
        public AdvancedConfigTMainWindowShower(Document doc, string activateConfiguration = "") : 
            base("5FDF8129-C494-45FB-8EF1-57E175BD377C")
        {

        }


        public static bool? ShowForm(string title, DocumentContainer docH, string helpURl, string configurationsDirectory,
            AdvancedExportSettingsFiltersVms advancedExportSettingsFiltersVms, 
            AdvancedExportSettingsVisibility advancedExportSettingsVisibilitySettings)
        {
            try
            {
                TMainWindow2Shower<AdvancedConfigTreeWindowVM> win =
                    new TMainWindow2Shower<AdvancedConfigTreeWindowVM>("5FDF8129-C494-45FB-8EF1-57E175BD377C");
                // When a window with this key is already open, setup and ShowDialog are skipped
                // and control falls through to return null.
                if (!win.WasAlreadyOpened)
                {

                    ResourceDictionary res = new ResourceDictionary();
                    res.Source = new Uri("pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Classes/CNC/ExportConfig/AdvancedSettingsTabTemplates.xaml", UriKind.RelativeOrAbsolute);
                    win.Form.Resources.MergedDictionaries.Add(res);

                    // This second dictionary comes from the shared controls assembly, so the form
                    // can resolve both local templates and common tab resources.
                    ResourceDictionary res2 = new ResourceDictionary();
                    res2.Source = new Uri("pack://application:,,,/BelveTra.CommonControls;component\\UI\\TreeConfiguration\\PlusMinusTabsResources.xaml", UriKind.RelativeOrAbsolute);
                    win.Form.Resources.MergedDictionaries.Add(res2);
                    win.Form.DocHolder = docH;

                    // The manager takes the form and docH, and it must exist before the next line,
                    // which asks it for the current config view model.
                    win.ConfigManager = new AdvancedExportConfigConfigManager(win.Form, docH, configurationsDirectory, advancedExportSettingsFiltersVms, advancedExportSettingsVisibilitySettings);
                    win.Form.BindCurrentConfig(win.ConfigManager.GetCurentConfigVM());
                    win.Form.Width = 1151;
                    win.Form.Height = 720;
                    win.Form.HelpUrl = helpURl;
                    win.Form.Title = title;
                    // Runs after the size is set and before ShowDialog, so the settings from the
                    // named XML file are in place when the window opens.
                    Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(win.Form, "AdvancedConfigWindowSettings.xml");

                    return win.Form.ShowDialog();
                }
            }
            catch (System.Exception)
            {

            }

            // Reached when the window was already open or when any step above threw.
            return null;
        }

       
    }
}
