namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums
{
    /// <summary>How a tag that overlaps other tags is moved: the direction and how far to search.</summary>
    public class PositionCorrection
    {
        public TagginRulePositionCorrection TagginPositionCorrectionDirection { get; set; }
        public double PositionCorrectionSearchDistance { get; set; }
    }
}
