using Autodesk.Revit.DB;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.SplitExtentions
{
    /// <summary>
    /// Settings for dividing a host or part along its profile: spacing type and spacings, minimal
    /// wall length, panel length and the rules around inserts. Saved per display unit system.
    /// </summary>
    public class SplitSettings
    {
        public bool IsSplitTabEnabled { get; set; }

        public SpacingTypeOption SplitSpacingTypeOption { get; set; } = new SpacingTypeOption();

        public double StudSpacing { get; set; }
        public double MaxStudSpacing { get; set; }
        public double MinWallLength { get; set; }
        public double PanelOrSheatLength { get; set; }
        public bool FitOpeningInCompleteSplitSegment { get; set; }
        /// <summary>Whether the split by these settings runs as a round of its own after the frame's splits.</summary>
        public bool SplitBySmartWallsLogicAfterFrameFinishedSplitting { get; set; }

        public SplitByElementsSettings SplitByElementsConfig { get; set; } = new SplitByElementsSettings();

        public static string GetFileName(DisplayUnit displayUnitSystem)
        {
            return "SplitSettings" + displayUnitSystem + ".xml";
        }

        /// <summary>
        /// The saved settings of this unit system, or new settings when none are saved.
        /// </summary>
        public static SplitSettings Open(DisplayUnit displayUnitSystem)
        {
            return ApplicationData.DeserializeXml(typeof(SplitSettings), GetFileName(displayUnitSystem)) as SplitSettings
                ?? new SplitSettings();
        }
    }
}
