/*
 * Sets up the tab for the start-end connection of inner sheathing. Its images come from the
 * Start-End-Connection-Inner folder under base name EndConnectionTree_Tab1.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.F
{
    public class FreeStartEndInner : MouseMoveChangeImageTabBase
    {
        public FreeStartEndInner()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionStartEndConnectionInnerSheathing");

            // The trailing backslash lets the image name be appended directly. On floor or steel
            // hosts, GetBaseImagePath swaps the Resources\Images prefix for another folder.
            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\EndConnection\Start-End-Connection-Inner\";
            this.BaseImageName = "EndConnectionTree_Tab1";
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
