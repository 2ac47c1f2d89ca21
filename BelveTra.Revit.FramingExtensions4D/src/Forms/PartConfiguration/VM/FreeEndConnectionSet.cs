/*
 * Sets the captions and preview images of the four corner-connection setting sets used at
 * sheathing ends. The outer and inner start/end sets show their L slots as the start connection
 * and their butt slots as the end connection, and each layer gets its own image key. The two
 * free-end sets show every slot as an end connection. Each set's own InitDisplayAttributes(false)
 * runs first, so the values assigned after it are the ones that remain.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    /// <summary>
    /// Free-end and start/end connection settings of the inner and outer sheathing (the
    /// two-sheathing form of SingleLayerFreeEndConnectionSet).
    /// </summary>
    public class FreeEndConnectionSet
    {
        /// <summary>
        /// Every set is created with the object, so InitDisplayAttributes can run on a new instance
        /// without null checks; a null assigned later would make it throw.
        /// </summary>
        public CornerConnectionSettings FreeEndConnectionSheatingSettings { get; set; } = new CornerConnectionSettings();

        public CornerConnectionSettings FreeEndEndConnectionSheatingSettings { get; set; } = new CornerConnectionSettings();

        public CornerConnectionSettings StartEndConnectionOuterSheatingSettings { get; set; } = new CornerConnectionSettings();

        public CornerConnectionSettings StartEndConnectionInnerSheatingSettings { get; set; } = new CornerConnectionSettings();

        /// <summary>
        /// The L slots are relabelled as the start connection and the butt slots as the end
        /// connection; the free-end settings all get the end-connection caption.
        /// </summary>
        public void InitDisplayAttributes()
        {
            // Both layers of a slot get the same caption, so only the image key tells the first
            // and second layer apart in these sets.
            foreach (var startEnd in new[] { StartEndConnectionOuterSheatingSettings, StartEndConnectionInnerSheatingSettings })
            {
                startEnd.InitDisplayAttributes(false);
                startEnd.LConnectionFirstLayerSettings.DisplayName = FramingLocalizationUtils.GetString("globalCaptionStartConnection", "");
                startEnd.LConnectionFirstLayerSettings.DisplayImage = "S1";
                startEnd.LConnectionSecondLayerSettings.DisplayName = FramingLocalizationUtils.GetString("globalCaptionStartConnection", "");
                startEnd.LConnectionSecondLayerSettings.DisplayImage = "S2";
                startEnd.ButtConnectionFirstLayerSettings.DisplayName = FramingLocalizationUtils.GetString("globalCaptionEndConnection", "");
                startEnd.ButtConnectionFirstLayerSettings.DisplayImage = "E1";
                startEnd.ButtConnectionSecondLayerSettings.DisplayName = FramingLocalizationUtils.GetString("globalCaptionEndConnection", "");
                startEnd.ButtConnectionSecondLayerSettings.DisplayImage = "E2";
            }
            // One caption covers all four slots here, and the L and butt slots of the same layer
            // share an image key, so L and butt look alike in the free-end sets.
            foreach (var freeEnd in new[] { FreeEndConnectionSheatingSettings, FreeEndEndConnectionSheatingSettings })
            {
                freeEnd.InitDisplayAttributes(false);
                foreach (var layer in new[] { freeEnd.LConnectionFirstLayerSettings, freeEnd.LConnectionSecondLayerSettings, freeEnd.ButtConnectionFirstLayerSettings, freeEnd.ButtConnectionSecondLayerSettings })
                    layer.DisplayName = FramingLocalizationUtils.GetString("globalCaptionEndConnection", "");
                freeEnd.LConnectionFirstLayerSettings.DisplayImage = "I1";
                freeEnd.LConnectionSecondLayerSettings.DisplayImage = "I2";
                freeEnd.ButtConnectionFirstLayerSettings.DisplayImage = "I1";
                freeEnd.ButtConnectionSecondLayerSettings.DisplayImage = "I2";
            }
        }
    }
}
