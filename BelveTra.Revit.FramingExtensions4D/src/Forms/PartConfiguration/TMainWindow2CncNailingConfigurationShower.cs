/*
 * Opens the CNC nailing configuration window as a modal dialog through a TMainWindow2Shower keyed
 * by a fixed identifier string. ShowForm prepares and shows the form only when the shower reports
 * that it was not already opened. Otherwise it returns null without showing anything.
 */
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.Common.UI;
using BelveTra.Repository.Configuration;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.ConfigurationManagerVM;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using System.Windows.Controls;
using System;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration
{
    public class TMainWindow2CncNailingConfigurationShower : TMainWindow2Shower<CncNailingConfigurationTreeWindowVM>
    {
        public TMainWindow2CncNailingConfigurationShower(Document doc, string activateConfiguration = "") : base("8A1DB7F8-26C5-4BEB-8F19-C0D445439D3A")
        {
        }



        public static bool? ShowForm(string title, CncNailingConfigurationTreeWindowVM nodes, UIApplication uiApp, string helpURl)
        {
            // Uses the same identifier string that the constructor passes to its base.
            var mMainWinShower = new TMainWindow2Shower<CncNailingConfigurationTreeWindowVM>("8A1DB7F8-26C5-4BEB-8F19-C0D445439D3A");

            if (!mMainWinShower.WasAlreadyOpened)
            {
                ResourceDictionary resourceDictionary = new ResourceDictionary();
                // The tab templates are merged into the form's resources before the configuration
                // view model is bound.
                resourceDictionary.Source = new System.Uri("pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/PartConfiguration/View/TabTemplates.xaml", System.UriKind.RelativeOrAbsolute);
                mMainWinShower.Form.Resources.MergedDictionaries.Add(resourceDictionary);

                // The config manager is built from the active document, so a document must be
                // open; with none, ActiveUIDocument is null and this line throws.
                mMainWinShower.ConfigManager = new ConfigManagerCncNailingSettings(mMainWinShower.Form, uiApp.ActiveUIDocument.Document);
                mMainWinShower.Form.DocHolder = new DocumentContainer(uiApp);
                mMainWinShower.Form.BindCurrentConfig(mMainWinShower.ConfigManager.GetCurentConfigVM());
                mMainWinShower.Form.Width = 1151;
                mMainWinShower.Form.Height = 700;
                mMainWinShower.Form.HelpUrl = helpURl;

                mMainWinShower.Form.Title = title;
                // Window settings are bound to the named XML file before ShowDialog, which blocks
                // until the dialog closes and then returns its result.
                ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(mMainWinShower.Form, "SheathingConfigutationWindowSettings.xml");
                return mMainWinShower.Form.ShowDialog();
            }
            else
            {
                return null;
            }
        }
    }
}
