/*
 * Holds sheathing mark settings for an inner and an outer side, each split into a first and a
 * second layer of SheathingMarks. InitDisplayAttributes writes a localized caption and an image
 * key into whichever four layer objects the properties hold at call time, so it has to run again
 * after a side or layer object is replaced.
 */
using Ac.Mui;


using BelveTra.Revit.FramingExtensions4D.Classes.Utils;


namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public class SheatingMarkSet
    {
        private SheathingMarkSideSettings _innerSheathing = new SheathingMarkSideSettings();
        private SheathingMarkSideSettings _outerSheathing = new SheathingMarkSideSettings();

        public SheathingMarkSideSettings InnerSheathing { get => _innerSheathing; set => _innerSheathing = value; }
        public SheathingMarkSideSettings OuterSheathing { get => _outerSheathing; set => _outerSheathing = value; }

        /// <summary>
        /// Image keys follow side and layer order: I1 and I2 for the inner first and second layers,
        /// O1 and O2 for the outer ones. Null side or layer objects make this throw.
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

    /// <summary>
    /// Both layers start as new instances, so callers can write into them without a null check
    /// unless a setter has put null there.
    /// </summary>
    public class SheathingMarkSideSettings
    {
        private SheathingMarks _firstLayer = new SheathingMarks();
        private SheathingMarks _secondLayer = new SheathingMarks();

        public SheathingMarks FirstLayer { get => _firstLayer; set => _firstLayer = value; }
        public SheathingMarks SecondLayer { get => _secondLayer; set => _secondLayer = value; }
    }
}
