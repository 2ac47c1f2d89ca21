/*
 * Wall export settings tab for the CNC export configuration tree. The constructor sets a tag equal
 * to the class name, a localized caption with an English default and the same side image the other
 * export tabs use. Its public RefreshTabImages(ConfigurationVM) matches the method
 * ConfigTreeWindowCncExporterVM looks up by reflection on settings changes.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using System.Dynamic;
using System.Text;
using Ac.Mui;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter
{
    public class WallExportSettingsTab : TreeViewTabProviderBase
    {

        /// <summary>
        /// Konstruktor - set texts
        /// </summary>
        public WallExportSettingsTab()
        {

            this.TAG = "WallExportSettingsTab";
            this.DisplayName = Localization.GetString("globalCaptionWallSettings", "Wall Settings");
            this.TabOutterImage = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\CutOpening\Resources\Images\Side\CommonSetting.png";
        }

       
        /// <summary>
        /// Metoda pro to aby se obnovili obrazky v TABu
        /// </summary>
        /// <param name="settings"></param>
        public void RefreshTabImages(ConfigurationVM settings)
        {
            try
            {

            }
            catch
            {
            }
        }
    }
}
