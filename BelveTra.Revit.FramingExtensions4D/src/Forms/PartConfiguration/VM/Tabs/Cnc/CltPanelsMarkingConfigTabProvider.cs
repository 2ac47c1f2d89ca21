/*
 * Defines a CNC marking tab whose tag and caption come from the caller. It reuses the
 * MembraneNailing_Tab image set from this assembly's CNC resource folder. SetDefaultImages runs
 * last, after the image path and name are assigned.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class CltPanelsMarkingConfigTabProvider : MouseMoveChangeImageTabBase
    {
        public CltPanelsMarkingConfigTabProvider(string tagName, string displayName)
        {
            TAG = tagName;
            DisplayName = displayName;
            BaseImagePath = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component\Forms\PartConfiguration\Resources\Images\Tabs\CNC\";
            BaseImageName = "MembraneNailing_Tab";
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
