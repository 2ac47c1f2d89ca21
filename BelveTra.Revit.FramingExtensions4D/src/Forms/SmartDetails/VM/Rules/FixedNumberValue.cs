using System.ComponentModel;
using BelveTra.CommonControls.HelperClasses;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Meaning of the fixed-number value of an axis; the description is the label the rule shows.
    /// </summary>
    public enum FixedNumberValue
    {
        [Description("Fixed number")]
        fixednumber,
        [Description("Fixed number at start")]
        startfixednumber,
        [Description("Fixed number at end")]
        endfixednumber,
        [Description("Fixed number at start and end")]
        endandatartfixednumber,
    }

    public static class FixedNumberValueExtensions
    {
        public static string GetDescription(this FixedNumberValue value)
        {
            return EnumLocalizationExt.GetDescription(value);
        }
    }
}
