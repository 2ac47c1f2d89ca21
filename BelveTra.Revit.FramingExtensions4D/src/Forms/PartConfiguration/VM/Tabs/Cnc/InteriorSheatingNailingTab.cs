/*
 * Defines the interior sheathing nailing tab, built the same way as the exterior one but with its
 * own fixed tag. Both captions come from caller-supplied localization codes and defaults, and the
 * tab uses the CNC_Nailing_Tab1 images. SetDefaultImages runs last.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class InteriorSheatingNailingTab : MouseMoveChangeImageTabBase
    {
        public InteriorSheatingNailingTab(string displayNameMlCode, string displayNameDefault, string groupBoxNameMlCode, string groupBoxNameDefault)
        {
            TAG = "InteriorSheatingNailingTab";
            // The tab caption and group box caption use separate code and default pairs, so they
            // can differ.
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
