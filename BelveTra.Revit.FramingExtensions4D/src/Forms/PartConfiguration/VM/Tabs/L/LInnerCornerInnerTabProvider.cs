/*
 * Sets up the L-connection tab for inner-corner inner sheathing. It uses tag
 * PartConnectionSettingsTab and takes images from the Inner-Corner-Inner-Sheating folder under
 * base name LConnectionTree_Tab2.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.L
{
    public class LInnerCornerInnerTabProvider : MouseMoveChangeImageTabBase
    {
        public LInnerCornerInnerTabProvider()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionInnerInnerSheating");

            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\L\Inner-Corner-Inner-Sheating\";
            this.BaseImageName = "LConnectionTree_Tab2";
            // On a wall host with the steel tool, GetBaseImagePath turns
            // ...Resources\Images\Tabs\L\... into ...Resources\ImagesM\Tabs\L\... before the file
            // name is added.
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
