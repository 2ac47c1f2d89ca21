/*
 * Sets up the tab for free end connection sheathing. Its images come from the Free-End-Outer-Inner
 * folder under base name EndConnectionTree_Tab3.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs
{
    public class FreeEndStartTabProvider : MouseMoveChangeImageTabBase
    {
        public FreeEndStartTabProvider()
            : base()
        {

            this.TAG = "PartConnectionSettingsTab";
            // The caption comes from FramingLocalizationUtils.GetString with an empty second
            // argument, not from the Ac.Mui lookup used by the sibling connection tabs.
            this.DisplayName = FramingLocalizationUtils.GetString("globalCaptionFreeEndConnectionSheathing", "");

            this.BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\EndConnection\Free-End-Outer-Inner\";
            this.BaseImageName = "EndConnectionTree_Tab3";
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
