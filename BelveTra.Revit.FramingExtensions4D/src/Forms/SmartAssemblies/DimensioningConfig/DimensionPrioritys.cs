using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig
{
    /// <summary>
    /// How the notes naming what a dimension measures are written: their text type and their
    /// placement around the element.
    /// </summary>
    public class DimensionPrioritys
    {
        public DimensionTypeConfigItem DimensionTextNoteType { get; set; } = new DimensionTypeConfigItem();
        public NotePositioningSettings NotePositioningSettings { get; set; } = new NotePositioningSettings();
    }

    public class NotePositioningSettings
    {
        /// <summary>Joins the notes' lines at the corners of the element.</summary>
        public bool JoinDimensionCorners { get; set; }
        public TextNotePositionSetings TextNotePositionSetings { get; set; } = new TextNotePositionSetings();
    }

    public class TextNotePositionSetings
    {
        public TextNotePlacementMode TextNotePlacementMode { get; set; } = TextNotePlacementMode.DefaultSmartAssemblies;
    }

    /// <summary>The note placements of WorkshopDrawings' text note position strategies.</summary>
    public enum TextNotePlacementMode
    {
        DefaultSmartAssemblies,
        Clockwise,
        DefaultSmartDimensions,
        HorizontalOnLeft,
        HorizontalOnRight,
        HorizontalBottomOnLeftTopOnRight
    }

    public static class TextNotePlacementModeExtensions
    {
        /// <summary>The Smart Assemblies default: notes placed counterclockwise around the element.</summary>
        public static bool IsDefaultSmartAssemblies(this TextNotePlacementMode mode)
        {
            return mode == TextNotePlacementMode.DefaultSmartAssemblies;
        }
    }
}
