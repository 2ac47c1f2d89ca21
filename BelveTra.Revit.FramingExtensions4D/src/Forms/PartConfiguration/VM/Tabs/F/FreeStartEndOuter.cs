/*
 * Sets up the tab for the start-end connection of outer sheathing. Its images come from the
 * Start-End-Connection-Outer folder.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.F
{
    public class FreeStartEndOuter : MouseMoveChangeImageTabBase
    {
        public FreeStartEndOuter()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionStartEndConnectionOuterSheathing");

            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\EndConnection\Start-End-Connection-Outer\";
            // The Tab2 base name, in its own folder, keeps these images apart from the inner
            // start-end tab, which uses Tab1.
            this.BaseImageName = "EndConnectionTree_Tab2";
            this.SetDefaultImages();
        }

        public void RefreshTabImages(SheathingConfigurationVM settings)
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
