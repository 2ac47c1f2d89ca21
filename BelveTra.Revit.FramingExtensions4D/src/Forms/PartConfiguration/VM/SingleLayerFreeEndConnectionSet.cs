/*
 * Groups the connection settings of a single layer with free ends: two free-end settings plus a
 * corner settings pair reused to stand for the start and end connections. InitDisplayAttributes
 * gives each of them the caption and image key shown in the UI.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{

    public class SingleLayerFreeEndConnectionSet
    {
        private PartConnectionSettings _freeEndConnectionSheatingSettings = new PartConnectionSettings();
        private PartConnectionSettings _freeEndEndConnectionSheatingSettings = new PartConnectionSettings();
        /// <summary>
        /// The corner pair is reused: its L slot stands for the start connection and its butt slot
        /// for the end connection, as the captions set below show.
        /// </summary>
        private SingleLayerCornerConnectionSettings _startEndConnectionSheatingSettings = new SingleLayerCornerConnectionSettings();

        public PartConnectionSettings FreeEndConnectionSheatingSettings
        {
            get => this._freeEndConnectionSheatingSettings;
            set => this._freeEndConnectionSheatingSettings = value;
        }

        public PartConnectionSettings FreeEndEndConnectionSheatingSettings
        {
            get => this._freeEndEndConnectionSheatingSettings;
            set => this._freeEndEndConnectionSheatingSettings = value;
        }

        public SingleLayerCornerConnectionSettings StartEndConnectionSheatingSettings
        {
            get => this._startEndConnectionSheatingSettings;
            set => this._startEndConnectionSheatingSettings = value;
        }

        /// <summary>
        /// Order matters. The corner pair's own InitDisplayAttributes runs first, setting the L and
        /// butt captions and clearing the secondary images. The following lines then overwrite
        /// caption and image with start (S1) and end (E1). Calling the corner initializer again
        /// afterwards would revert them to L1 and B1. Both free-end settings get the end caption
        /// and the I1 image, and their secondary images are left as they were.
        /// </summary>
        public void InitDisplayAttributes()
        {
            this.StartEndConnectionSheatingSettings.InitDisplayAttributes(false);
            this.StartEndConnectionSheatingSettings.LConnectionLayerSettings.DisplayName = BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString("globalCaptionStartConnection", "");
            this.StartEndConnectionSheatingSettings.LConnectionLayerSettings.DisplayImage = "S1";
            this.StartEndConnectionSheatingSettings.ButtConnectionLayerSettings.DisplayName = BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString("globalCaptionEndConnection", "");
            this.StartEndConnectionSheatingSettings.ButtConnectionLayerSettings.DisplayImage = "E1";
            this.FreeEndConnectionSheatingSettings.DisplayName = BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString("globalCaptionEndConnection", "");
            this.FreeEndConnectionSheatingSettings.DisplayImage = "I1";
            this.FreeEndEndConnectionSheatingSettings.DisplayName = BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString("globalCaptionEndConnection", "");
            this.FreeEndEndConnectionSheatingSettings.DisplayImage = "I1";
        }
    }
}
