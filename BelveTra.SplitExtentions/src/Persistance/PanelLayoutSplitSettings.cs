using Autodesk.Revit.DB;
using BelveTra.SplitExtentions.Enums;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Persistance
{
    /// <summary>
    /// How a main panel is split into side panels: orientation, spacing type, stud spacings and the
    /// start (DGL1) and end (DGR1) distances. Saved per display unit system.
    /// </summary>
    public class PanelLayoutSplitSettings
    {
        public DisplayUnit DisplayUnitSystem { get; set; }

        public SplitDirection SplitOrientation { get; set; } = SplitDirection.Vertical;
        public SpacingType StudSpacingType { get; set; } = SpacingType.Start;
        public double StudSpacing { get; set; }
        public double MaxStudSpacing { get; set; }
        public double Spacing { get; set; }
        public double DGL1 { get; set; }
        public double DGR1 { get; set; }
        public bool SameStartEndOffset { get; set; }
        public bool UseFamilyForLayoutCurves { get; set; }

        [XmlIgnore]
        public bool IsVisibleCalculatedSpacing { get; set; }

        [XmlIgnore]
        public string WindowTitle { get; set; }

        public PanelLayoutSplitSettings()
        {
        }

        public PanelLayoutSplitSettings(DisplayUnit displayUnitSystem)
        {
            DisplayUnitSystem = displayUnitSystem;
        }

        public static string GetFileName(DisplayUnit displayUnitSystem)
        {
            return "PanelLayoutSplitSettings" + displayUnitSystem + ".xml";
        }

        /// <summary>
        /// A split mode that names a spacing type overrides the saved one; any other mode keeps it.
        /// </summary>
        public static SpacingType GetSpacingType(SplitBy splitType, SpacingType studSpacingType)
        {
            switch (splitType)
            {
                case SplitBy.SartOffset: return SpacingType.Start;
                case SplitBy.EndOffset: return SpacingType.End;
                case SplitBy.Middle: return SpacingType.Middle;
                case SplitBy.Both: return SpacingType.Both;
                case SplitBy.FreeBoth: return SpacingType.FreeBoth;
                case SplitBy.MaximalSpacing: return SpacingType.MaximalSpacing;
                case SplitBy.ArrayFromMiddle: return SpacingType.ArrayFromMiddle;
                case SplitBy.ByMiddleAndArray: return SpacingType.ByMiddleAndArray;
                default: return studSpacingType;
            }
        }

        public PanelLayoutSplitSettings Dupblicate()
        {
            return (PanelLayoutSplitSettings)MemberwiseClone();
        }
    }
}
