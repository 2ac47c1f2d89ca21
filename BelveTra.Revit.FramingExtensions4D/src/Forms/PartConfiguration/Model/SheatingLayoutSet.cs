/*
 * Combines inner and outer side settings into four sheathing layers, and InitDisplayAttributes
 * gives each layer its localized caption and image. The captions go onto the layer objects present
 * at the time of the call, so it must run again after any side or layer is replaced through the
 * setters.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public class SheatingLayoutSet
    {
        /// <summary>
        /// Both sides start populated, so InitDisplayAttributes can run on a new set without null
        /// checks.
        /// </summary>
        private SheathingLayoutSideSettings _innerSheathing = new SheathingLayoutSideSettings();
        private SheathingLayoutSideSettings _outerSheathing = new SheathingLayoutSideSettings();

        public SheatingLayoutSet()
        {

        }

        public SheathingLayoutSideSettings InnerSheathing
        {
            get
            {
                return this._innerSheathing;
            }
            set
            {
                this._innerSheathing = value;
            }
        }

        public SheathingLayoutSideSettings OuterSheathing
        {
            get
            {
                return this._outerSheathing;
            }
            set
            {
                this._outerSheathing = value;
            }
        }


        public void InitDisplayAttributes()
        {
            // Captions come from FramingLocalizationUtils.GetString by key, one for the layer and
            // one for its division profile.
            this.InnerSheathing.FirstLayer.DisplayName =
                FramingLocalizationUtils.GetString("globalCaptionFirstInnerLayer");
            this.InnerSheathing.SecondLayer.DisplayName =
                FramingLocalizationUtils.GetString("globalCaptionSecondInnerLayer");
            this.InnerSheathing.FirstLayer.ProfileDisplayName =
                FramingLocalizationUtils.GetString("globalCaptionFirstInnerProfile");
            this.InnerSheathing.SecondLayer.ProfileDisplayName =
                FramingLocalizationUtils.GetString("globalCaptionSecondInnerProfile");
            this.InnerSheathing.FirstLayer.DisplayImage = "I1";
            this.InnerSheathing.SecondLayer.DisplayImage = "I2";
            // The chained assignment runs right to left and copies the layer's own image to both
            // its attach-to-studs and attach-freely groups, so it must follow the line that sets
            // DisplayImage.
            this.InnerSheathing.FirstLayer.AttachFreelyUiGroup.DisplayImage =
                this.InnerSheathing.FirstLayer.AttachToStudsUiGroup.DisplayImage =
                    this.InnerSheathing.FirstLayer.DisplayImage;
            this.InnerSheathing.SecondLayer.AttachFreelyUiGroup.DisplayImage =
                this.InnerSheathing.SecondLayer.AttachToStudsUiGroup.DisplayImage =
                    this.InnerSheathing.SecondLayer.DisplayImage;
            this.OuterSheathing.FirstLayer.DisplayName =
                FramingLocalizationUtils.GetString("globalCaptionFirstOuterLayer");
            this.OuterSheathing.SecondLayer.DisplayName =
                FramingLocalizationUtils.GetString("globalCaptionSecondOuterLayer");
            this.OuterSheathing.FirstLayer.ProfileDisplayName =
                FramingLocalizationUtils.GetString("globalCaptionFirstOuterProfile");
            this.OuterSheathing.SecondLayer.ProfileDisplayName =
                FramingLocalizationUtils.GetString("globalCaptionSecondOuterProfile");
            this.OuterSheathing.FirstLayer.DisplayImage = "O1";
            this.OuterSheathing.SecondLayer.DisplayImage = "O2";
            // The outer layers repeat the inner pattern with their own keys and images.
            this.OuterSheathing.FirstLayer.AttachFreelyUiGroup.DisplayImage = 
                this.OuterSheathing.FirstLayer.AttachToStudsUiGroup.DisplayImage =
                this.OuterSheathing.FirstLayer.DisplayImage;
            this.OuterSheathing.SecondLayer.AttachFreelyUiGroup.DisplayImage = 
                this.OuterSheathing.SecondLayer.AttachToStudsUiGroup.DisplayImage = 
                    this.OuterSheathing.SecondLayer.DisplayImage;
        }
    }
}
