/*
 * Defines the exterior sheathing nailing tab with a fixed tag and the CNC_Nailing_Tab1 image set.
 * Its tab caption and group box caption both come from localization codes that the caller passes
 * in. SetDefaultImages is called after the image fields are assigned.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class ExteriorSheatingNailingTab : MouseMoveChangeImageTabBase
    {
        public ExteriorSheatingNailingTab(string displayNameMlCode, string displayNameDefault, string groupBoxNameMlCode, string groupBoxNameDefault)
        {
            TAG = "ExteriorSheatingNailingTab";
            // Each caption is looked up by its code, and the caller's default string is passed as
            // the second argument.
            DisplayName = FramingLocalizationUtils.GetString(displayNameMlCode, displayNameDefault);
            GroupBoxDisplayName = FramingLocalizationUtils.GetString(groupBoxNameMlCode, groupBoxNameDefault);
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "CNC_Nailing_Tab1";
            SetDefaultImages();
        }

        public void RefreshTabImages(AdvancedConfigVM settings)
        {
            try
            {

            }
            catch { }
        }
    }
}
