/*
 * Carries per-host overrides for plate and pad counts, with flags saying which groups apply.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public class OverrideFrameSettingsData
    {
        public bool OverrideSettings { get; set; } = false;
        public bool OverrideBottomPlateSettings { get; set; }
        public int TopPlateCount { get; set; }
        public int BottomPlateCount { get; set; } = 0;
        public bool OverrideBottomPadSettings { get; set; }
        public int BottomPadPlateCount { get; set; } = 0;
        public int BottomPadRowCount { get; set; } = 0;

        public bool IsAnySettingActive()
        {
            // A count only matters when its group flag is set. This method reports whether any of
            // the three flags is on.
            return OverrideSettings || OverrideBottomPlateSettings || OverrideBottomPadSettings;
        }
    }
}
