/*
 * Sets up the sheathing dimensions tab. Its tag is the same string as its image base name,
 * SheathingDimensionsTree_Tab1.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs
{
    public class SheatingDimensionsTabProvider : MouseMoveChangeImageTabBase
    {
        public SheatingDimensionsTabProvider()
            : base()
        {

            this.TAG = "SheathingDimensionsTree_Tab1";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionSheatingDimensions");

            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\SheatingDimensions\";
            this.BaseImageName = "SheathingDimensionsTree_Tab1";
            // Hovering the horizontal or vertical sheet entries, whose DisplayImage is "2" or "1",
            // switches the 2D picture to ..._2D_2.png or ..._2D_1.png.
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
