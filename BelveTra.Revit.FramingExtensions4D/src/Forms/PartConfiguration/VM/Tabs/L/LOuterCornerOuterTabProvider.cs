/*
 * Sets up the L-connection tab for outer-corner outer sheathing. It uses tag
 * PartConnectionSettingsTab and takes images from the Outer-Corner-Outer-Sheating folder under
 * base name LConnectionTree_Tab3.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.L
{
    public class LOuterCornerOuterTabProvider : MouseMoveChangeImageTabBase
    {
        public LOuterCornerOuterTabProvider()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionOuterOutterSheating");

            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\L\Outer-Corner-Outer-Sheating\";
            this.BaseImageName = "LConnectionTree_Tab3";
            // Gives TabInnerImage ...LConnectionTree_Tab3_2D.png and TabOutterImage
            // ...LConnectionTree_Tab3_3D.png until the pointer enters an option.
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
