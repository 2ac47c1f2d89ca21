using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    /// <summary>
    /// Corner connection settings of the inner and outer sheathing at the outer and the inner
    /// corner (the two-sheathing form of SingleLayerCornerConnectionSet).
    /// </summary>
    public class CornerConnectionSet
    {
        public CornerConnectionSettings OuterCornerOuterSheatingSettings { get; set; } = new CornerConnectionSettings();

        public CornerConnectionSettings OuterCornerInnerSheatingSettings { get; set; } = new CornerConnectionSettings();

        public CornerConnectionSettings InnerCornerOuterSheatingSettings { get; set; } = new CornerConnectionSettings();

        public CornerConnectionSettings InnerCornerInnerSheatingSettings { get; set; } = new CornerConnectionSettings();

        /// <summary>
        /// All four corners get the same V-join flag.
        /// </summary>
        public void InitDisplayAttributes(bool isVJoin)
        {
            OuterCornerOuterSheatingSettings.InitDisplayAttributes(isVJoin);
            OuterCornerInnerSheatingSettings.InitDisplayAttributes(isVJoin);
            InnerCornerOuterSheatingSettings.InitDisplayAttributes(isVJoin);
            InnerCornerInnerSheatingSettings.InitDisplayAttributes(isVJoin);
        }
    }
}
