/*
 * Sets up the L-connection tab for outer-corner inner sheathing. It uses tag
 * PartConnectionSettingsTab and takes images from the Outer-Corner-Inner-Sheating folder under
 * base name LConnectionTree_Tab1.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.L
{
    public class LOutterCornerInnerTabProvider : MouseMoveChangeImageTabBase
    {
        public LOutterCornerInnerTabProvider()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionOuterInnerSheating");


            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\L\Outer-Corner-Inner-Sheating\";
            this.BaseImageName = "LConnectionTree_Tab1";
            // On a non-wall host with the steel tool, the folder prefix becomes ImagesFloorMetal
            // before these default image paths are built.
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
