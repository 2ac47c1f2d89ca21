/*
 * Defines the CNC membrane nailing tab with a fixed tag. Its localized caption defaults to
 * "Membrane Nailing", and it uses the MembraneNailing_Tab image set, which several marking tabs
 * also share. SetDefaultImages is called only after the image path and name are assigned.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class MembraneNailingConfigTab : MouseMoveChangeImageTabBase
    {
        public MembraneNailingConfigTab()
        {
            TAG = "MembraneNailingConfigTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionMembraneNailing", "Membrane Nailing");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "MembraneNailing_Tab";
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
