using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// How the members of a join item are cut with the members they meet: along their length and
    /// at their ends, each by its own setting.
    /// </summary>
    public class CustomCutSettings
    {
        public BridgingCutType CutType { get; set; } = BridgingCutType.None;
        public BridgingCutType CutEndsType { get; set; } = BridgingCutType.None;

        public CustomCutSettings()
        {
        }

        public CustomCutSettings(BridgingCutType cutType, BridgingCutType cutEndsType)
        {
            CutType = cutType;
            CutEndsType = cutEndsType;
        }

        /// <summary>
        /// The same cut along the length and at the ends.
        /// </summary>
        public void SetForAll(BridgingCutType cutType)
        {
            CutType = cutType;
            CutEndsType = cutType;
        }
    }
}
