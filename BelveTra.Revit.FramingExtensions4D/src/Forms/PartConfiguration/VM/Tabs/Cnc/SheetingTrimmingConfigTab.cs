/*
 * Defines the CNC sheathing trimming tab. The tag is "SheetingTrimmingConfigTab", and the
 * localized caption defaults to "Sheathing Trimming". The tab uses the SheathingTrimming_Tab image
 * set from this assembly's CNC folder. SetDefaultImages is called only after the image path and
 * name are in place.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class SheetingTrimmingConfigTab : MouseMoveChangeImageTabBase
    {
        public SheetingTrimmingConfigTab()
        {
            TAG = "SheetingTrimmingConfigTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionSheetingTrimming", "Sheathing Trimming");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "SheathingTrimming_Tab";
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
