/*
 * Sets up the tab for free end-end connection sheathing. It shares tag PartConnectionSettingsTab
 * with the other connection tabs and takes its images from the Free-End-End-Outer-Inner folder.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.F
{
    public class FreeEndEndTabProvider : MouseMoveChangeImageTabBase
    {
        public FreeEndEndTabProvider()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            this.DisplayName = Ac.Mui.Localization.GetString("globalCaptionFreeEndEndConnectionSheathing");

            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\EndConnection\Free-End-End-Outer-Inner\";
            this.BaseImageName = "EndConnectionTree_Tab4";
            // Produces the default images EndConnectionTree_Tab4_2D.png and
            // EndConnectionTree_Tab4_3D.png from that folder.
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
