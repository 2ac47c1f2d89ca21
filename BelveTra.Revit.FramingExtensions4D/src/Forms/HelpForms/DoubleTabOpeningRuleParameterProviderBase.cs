using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Forms.HelpForms
{
    /// <summary>
    /// Base of the settings tabs of the framing window that hold their rule parameters themselves
    /// (the plates tab beside an opening tab).
    /// </summary>
    public class DoubleTabOpeningRuleParameterProviderBase : RuleParameterProviderBase
    {
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; set; }
    }
}
