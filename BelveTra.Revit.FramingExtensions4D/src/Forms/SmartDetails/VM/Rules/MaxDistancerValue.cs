using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Meaning of the distance value of an axis; the description is the label the rule shows.
    /// </summary>
    public enum MaxDistancerValue
    {
        [Description("Fixed distance")]
        fixeddistance,
        [Description("Fixed maximal distance")]
        fixedmaximaldistance,
    }
}
