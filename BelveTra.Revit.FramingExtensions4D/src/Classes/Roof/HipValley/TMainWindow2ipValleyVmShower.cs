/*
 * Opens the hip and valley configuration window as a modal dialog, building it only when it is not
 * already open. ShowForm creates a shower keyed by a fixed id, then sets up templates, a config
 * manager on the active document, a document container, layout, help link, title and saved window
 * settings. It then shows the form and returns the dialog result, or null when the window was
 * already open.
 */
using BelveTra.CommonControls.UI.TreeConfiguration;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Utilities.AppDomainUtils;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class TMainWindow2ipValleyVmShower : TMainWindow2Shower<HipValleyVmTreeWindowVM>
    {
        public TMainWindow2ipValleyVmShower() : base("9EEE26CF-EA1A-41F1-9FC4-C0588043B109") { }

        /// <summary>
        /// Hides the base ShowForm, and builds a base-typed shower with the same id as this class's
        /// constructor.
        /// </summary>
        public new static bool? ShowForm(UIApplication uiApp)
        {
            
            var shower = new TMainWindow2Shower<HipValleyVmTreeWindowVM>("9EEE26CF-EA1A-41F1-9FC4-C0588043B109");
            if (!shower.WasAlreadyOpened)
            {
                var x = new Ac.WpfControls.IntegerUpDown();

                TreeConfigWindowHelper.SetTemplateDictionaries(shower.Form);

                shower.ConfigManager = new HipValleyConfigVmConfigManager(shower.Form, uiApp.ActiveUIDocument.Document, "");

                shower.Form.DocHolder = new DocumentContainer(uiApp);


                // Zero width on the first grid column and a disabled splitter collapse that column
                // so it cannot be dragged open.
                shower.Form.grid.ColumnDefinitions[0].Width = new GridLength(0);
                shower.Form.GridSplitter.IsEnabled = false;
                // Relies on the config manager assigned above to supply the current configuration.
                shower.Form.BindCurrentConfig(shower.ConfigManager.GetCurentConfigVM());

                shower.Form.Width = 880;
                shower.Form.Height = 600;

                shower.Form.HelpUrl = ConfigAppDomain.GetHelpUrl();

                shower.Form.Title = FramingLocalizationUtils.GetString("globalCaptionHipValleyConfiguration");


                BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(shower.Form, "HipValleyConfigurationWindowSettings.xml");

                return shower.Form.ShowDialog();
            }


            return null;

        }
    }
}
