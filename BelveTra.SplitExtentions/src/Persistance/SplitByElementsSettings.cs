/*
 * Holds the split-around-inserts rules for each insert category: an on/off flag, a split distance
 * and a minimal width per category. The three lookup methods turn an InsertCategory into the
 * matching flag or value. AllPropertiesValid is only refreshed when ValidateProperties is called.
 * Dupblicate gives an independent copy to edit.
 */
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.SplitExtentions.Enums;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Persistance
{
    /// <summary>
    /// Split rules around hosted inserts, per insert category: whether the category splits, the
    /// split distance kept from the insert and the minimal insert width that splits.
    /// </summary>
    public class SplitByElementsSettings
    {
        public bool SplitByOpenings { get; set; } = true;

        public IntersectingSplitAction IntersectingSplitAction { get; set; } = IntersectingSplitAction.MoveAndCreate;

        public bool IsSplittingByWindowEnabled { get; set; }
        public bool IsSplittingByDoorEnabled { get; set; }
        public bool IsSplittingByGenericEnabled { get; set; }
        public bool IsSplittingBySystemEnabled { get; set; }

        public double WindowSplitDistance { get; set; }
        public double DoorSplitDistance { get; set; }
        public double GenericSplitDistance { get; set; }
        public double SystemSplitDistance { get; set; }

        public double MinSplittingWindowWidth { get; set; }
        public double MinSplittingDoorWidth { get; set; }
        public double MinSplittingGenericWidth { get; set; }
        public double MinSplittingSystemWidth { get; set; }

        /// <summary>
        /// Starts true and is not written to XML, so a freshly loaded object reports valid until
        /// ValidateProperties runs again.
        /// </summary>
        [XmlIgnore]
        public bool AllPropertiesValid { get; private set; } = true;

        /// <summary>
        /// Distances and widths are lengths: none of them may be negative.
        /// </summary>
        public void ValidateProperties()
        {
            // Zero is allowed and any negative value fails, so a WindowSplitDistance of -0.1 makes
            // the whole object invalid.
            AllPropertiesValid = WindowSplitDistance >= 0 && DoorSplitDistance >= 0 && GenericSplitDistance >= 0 && SystemSplitDistance >= 0
                && MinSplittingWindowWidth >= 0 && MinSplittingDoorWidth >= 0 && MinSplittingGenericWidth >= 0 && MinSplittingSystemWidth >= 0;
        }

        /// <summary>
        /// Openings and system openings follow the system settings; mixed and other inserts never split.
        /// </summary>
        public bool IsOpeningPropperForCategory(InsertCategory category)
        {
            switch (category)
            {
                case InsertCategory.Window: return IsSplittingByWindowEnabled;
                case InsertCategory.Door: return IsSplittingByDoorEnabled;
                case InsertCategory.Generic: return IsSplittingByGenericEnabled;
                // Opening has no settings of its own and falls through to the system flag.
                case InsertCategory.Opening:
                case InsertCategory.System: return IsSplittingBySystemEnabled;
                // Any category not listed here never splits, whatever the flags say.
                default: return false;
            }
        }

        public double GetMinimalOpeningWidthForCategory(InsertCategory category)
        {
            switch (category)
            {
                case InsertCategory.Window: return MinSplittingWindowWidth;
                case InsertCategory.Door: return MinSplittingDoorWidth;
                case InsertCategory.Generic: return MinSplittingGenericWidth;
                // Opening, System and every category not listed use the system minimal width,
                // including categories that IsOpeningPropperForCategory rejects.
                default: return MinSplittingSystemWidth;
            }
        }

        public double GetOpeningOffsetForCategory(InsertCategory category)
        {
            switch (category)
            {
                case InsertCategory.Window: return WindowSplitDistance;
                case InsertCategory.Door: return DoorSplitDistance;
                case InsertCategory.Generic: return GenericSplitDistance;
                // Categories not listed above fall back to the system distance, as
                // GetMinimalOpeningWidthForCategory does for widths.
                default: return SystemSplitDistance;
            }
        }

        public SplitByElementsSettings Dupblicate()
        {
            // Every property is a bool, double or enum, so the member-wise copy shares no state
            // with the original.
            return (SplitByElementsSettings)MemberwiseClone();
        }
    }
}
