using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model
{
    /// <summary>
    /// Settings of a plate besides its joint block: how it is cut against the members it meets
    /// and how many of its members run on through openings.
    /// </summary>
    public class PlateAdditionalSettings
    {
        public BridgingCutType CutType { get; set; } = BridgingCutType.None;

        /// <summary>
        /// How many of the plate's members run on uncut through openings.
        /// </summary>
        public int CountOfUncutPlatesThroughOpening { get; set; }
    }
}
