namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Limits under which an axis rule applies, saved with the rule (XAxisSettings.RuleActivationConstraints).
    /// </summary>
    public class RuleActivationLimits
    {
    }
}
