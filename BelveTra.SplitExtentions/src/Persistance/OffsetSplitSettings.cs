/*
 * One offset tagged with its DisplayUnit; the file name carries the unit's enum name, so for
 * DisplayUnit.Metric it is "OffsetSplitSettingsMetric.xml". Both members are value types, so the
 * member-wise clone is a full copy.
 */
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.Persistance
{
    /// <summary>
    /// Offset of split copies, saved per display unit system.
    /// </summary>
    public class OffsetSplitSettings
    {
        public DisplayUnit DisplayUnitSystem { get; set; }

        public double Offset { get; set; }

        public OffsetSplitSettings()
        {
        }

        public OffsetSplitSettings(DisplayUnit displayUnitSystem)
        {
            DisplayUnitSystem = displayUnitSystem;
        }

        public static string GetFileName(DisplayUnit displayUnitSystem)
        {
            return "OffsetSplitSettings" + displayUnitSystem + ".xml";
        }

        public OffsetSplitSettings Dupblicate()
        {
            return (OffsetSplitSettings)MemberwiseClone();
        }
    }
}
