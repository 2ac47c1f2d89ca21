/*
 * Defines a CNC frame marking tab whose tag and display name come from the caller. It shows the
 * CNC_Mark_Tab image set from this assembly's CNC folder, and SetDefaultImages runs after the path
 * and name are set.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class FrameMarkingConfigTabProvider : MouseMoveChangeImageTabBase
    {
        public FrameMarkingConfigTabProvider(string tagName, string displayName)
        {
            TAG = tagName;
            DisplayName = displayName;
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "CNC_Mark_Tab";
            SetDefaultImages();
        }

        public void RefreshTabImages(MarkingConfigVM settings)
        {
            try
            {

            }
            catch { }
        }
    }
}
