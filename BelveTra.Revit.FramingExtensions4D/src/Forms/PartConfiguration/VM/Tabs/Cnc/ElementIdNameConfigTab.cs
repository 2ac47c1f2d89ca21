/*
 * Defines two CNC tabs for element identification. Both use a fixed tag, a localized caption with
 * "Element Identification" as its default text, and the CNC_Mark_Tab image set. Each constructor
 * sets the image path and name before calling SetDefaultImages.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.PartConfiguration;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class ElementIdNameConfigTab : MouseMoveChangeImageTabBase
    {
        public ElementIdNameConfigTab()
        {
            TAG = "ElementIdNameConfigTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionElementIdentification", "Element Identification");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "CNC_Mark_Tab";
            SetDefaultImages();
        }

        public void RefreshTabImages(SheathingConfigurationVM settings)
        {
            try
            {

            }
            catch { }
        }
    }

    /// <summary>
    /// Differs from ElementIdNameConfigTab only in the settings type its RefreshTabImages accepts.
    /// Tag, caption and images are identical, so any lookup by TAG finds the same key
    /// "ElementIdNameConfigTab" for both.
    /// </summary>
    public class ElementNamingConfigTab : MouseMoveChangeImageTabBase
    {
        public ElementNamingConfigTab()
        {
            TAG = "ElementIdNameConfigTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionElementIdentification", "Element Identification");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "CNC_Mark_Tab";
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
