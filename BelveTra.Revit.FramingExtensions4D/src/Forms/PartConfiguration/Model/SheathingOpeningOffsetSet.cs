/*
 * Groups additional opening offsets for sheathing by side and layer, in the same shape as the mark
 * set: inner and outer sides, each with a first and second layer. Each layer is a
 * SheathingOpeningOffset that carries an OpeningOffsets value and a display caption.
 * InitDisplayAttributes labels the four layers with the same caption keys and image keys used for
 * the marks. HasLeftRightOffset lets a caller test a single layer for a nonzero horizontal offset
 * before using it.
 */
using Ac.Mui;


using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public class SheathingAdditionalOpeningOffsetSet
    {
        private SheathingAdditionalOpeningOffset _innerSheathing = new SheathingAdditionalOpeningOffset();
        private SheathingAdditionalOpeningOffset _outerSheathing = new SheathingAdditionalOpeningOffset();

        public SheathingAdditionalOpeningOffset InnerSheathing { get => _innerSheathing; set => _innerSheathing = value; }
        public SheathingAdditionalOpeningOffset OuterSheathing { get => _outerSheathing; set => _outerSheathing = value; }

        /// <summary>
        /// Writes into the current layer objects, so it must be called after any replacement of
        /// InnerSheathing, OuterSheathing or their layers.
        /// </summary>
        public void InitDisplayAttributes()
        {
            InnerSheathing.FirstLayer.DisplayName = FramingLocalizationUtils.GetString("globalCaptionFirstInnerLayer", "");
            InnerSheathing.SecondLayer.DisplayName = FramingLocalizationUtils.GetString("globalCaptionSecondInnerLayer", "");

            InnerSheathing.FirstLayer.DisplayImage = "I1";
            InnerSheathing.SecondLayer.DisplayImage = "I2";

            OuterSheathing.FirstLayer.DisplayName = FramingLocalizationUtils.GetString("globalCaptionFirstOuterLayer", "");
            OuterSheathing.SecondLayer.DisplayName = FramingLocalizationUtils.GetString("globalCaptionSecondOuterLayer", "");

            OuterSheathing.FirstLayer.DisplayImage = "O1";
            OuterSheathing.SecondLayer.DisplayImage = "O2";
        }
    }

    public class SheathingAdditionalOpeningOffset
    {
        private SheathingOpeningOffset _firstLayer = new SheathingOpeningOffset();
        private SheathingOpeningOffset _secondLayer = new SheathingOpeningOffset();

        public SheathingOpeningOffset FirstLayer { get => _firstLayer; set => _firstLayer = value; }
        public SheathingOpeningOffset SecondLayer { get => _secondLayer; set => _secondLayer = value; }
    }

    /// <summary>
    /// DisplayName and DisplayImage, set by InitDisplayAttributes, come from the UiGroupCaption
    /// base, since this class declares neither.
    /// </summary>
    public class SheathingOpeningOffset : UiGroupCaption
    {
        private BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningOffsets _offset = new Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningOffsets();

        public BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningOffsets Offset { get => _offset; set => _offset = value; }

        /// <summary>
        /// True when the left or the right offset differs from zero under
        /// DoubleUtilities.IsDoublesEqual. Example: left 0 and right 0.05 gives true; both 0 gives
        /// false. A null Offset also gives false.
        /// </summary>
        public bool HasLeftRightOffset()
        {
            if (this.Offset != null)
            {
                var bothOffsetsZero = DoubleUtilities.IsDoublesEqual(Offset.LeftOffset, 0) && DoubleUtilities.IsDoublesEqual(Offset.RightOffset, 0);
                return !bothOffsetsZero;
            }

            return false;
        }
    }
}
