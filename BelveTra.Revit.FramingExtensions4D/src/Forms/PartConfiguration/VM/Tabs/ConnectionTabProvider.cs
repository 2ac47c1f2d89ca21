/*
 * Sets up the tree tab for the T connection of inner sheathing. It uses tag
 * PartConnectionSettingsTab, a caption looked up by key, and hover images from the Tabs\T folder
 * under base name TConnectionTree_Tab1.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using System.Text;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs
{
    public class ConnectionTabProvider : MouseMoveChangeImageTabBase
    {
        public ConnectionTabProvider()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionTConnectionInnerSheating");

            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\T\";
            this.BaseImageName = "TConnectionTree_Tab1";
            // Must come after the image fields are assigned, because it builds
            // TConnectionTree_Tab1_2D.png and _3D.png from them.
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
