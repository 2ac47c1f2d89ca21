/*
 * Defines the CNC nailers marking tab with the fixed tag "NailersMarkingConfigTab". Its localized
 * caption carries "Position Marking" as the default text, and it uses the NailersMarking_Tab image
 * set. The image path and name are assigned before SetDefaultImages is called.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class NailersMarkingConfigTabProvider : MouseMoveChangeImageTabBase
    {
        public NailersMarkingConfigTabProvider()
        {
            TAG = "NailersMarkingConfigTab";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionNailersMarking", "Position Marking");
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "NailersMarking_Tab";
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
