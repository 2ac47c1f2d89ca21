/*
 * Defines a CNC studs marking tab whose tag and display name are supplied by the caller. It reuses
 * the MembraneNailing_Tab image set, and the image path and name are set before SetDefaultImages
 * is called.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs.Cnc
{
    public class StudsMarkingConfigTabProvider : MouseMoveChangeImageTabBase
    {
        public StudsMarkingConfigTabProvider(string tagName, string displayName)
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
