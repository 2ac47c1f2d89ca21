namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules
{
    /// <summary>
    /// Where a naming rule's text is placed; saved with the rule (no file reads it yet).
    /// </summary>
    public class TextPositionRule
    {
    }
}
