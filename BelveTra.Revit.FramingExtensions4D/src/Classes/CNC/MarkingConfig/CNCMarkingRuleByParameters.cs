using System.Xml.Serialization;
using BelveTra.BimCore.Models.NamingPartInfo;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig.NamingRules;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
    /// <summary>
    /// The naming rules by parameters of one kind of marked element: a frame's job, bundle and component names, a
    /// member's material, member type and member type id. The rules are saved; their selection view models are
    /// made by the marking window.
    /// </summary>
    public class CNCMarkingRuleByParameters
    {
        public NamingRuleByParameter FrameNamingRule { get; set; }
        public NamingRuleByParameter MarkNamingRule { get; set; }
        public NamingRuleByParameter ComponentNamingRule { get; set; }
        public NamingRuleByParameter MaterialNamingRule { get; set; }
        public NamingRuleByParameter MemberTypeNamingRule { get; set; }
        public NamingRuleByParameter MemberTypeIdNamingRule { get; set; }

        [XmlIgnore] public ListViewItemSelectionViewModel<NamingPartParamInfo> FrameNamingRuleVM { get; set; }
        [XmlIgnore] public ListViewItemSelectionViewModel<NamingPartParamInfo> MarkNamingRuleVM { get; set; }
        [XmlIgnore] public ListViewItemSelectionViewModel<NamingPartParamInfo> ComponentNamingRuleVM { get; set; }
        [XmlIgnore] public ListViewItemSelectionViewModel<NamingPartParamInfo> MaterialNamingRuleVM { get; set; }
        [XmlIgnore] public ListViewItemSelectionViewModel<NamingPartParamInfo> MemberTypeNamingRuleVM { get; set; }
        [XmlIgnore] public ListViewItemSelectionViewModel<NamingPartParamInfo> MemberTypeIdNamingRuleVM { get; set; }

        /// <summary>The frame's rules with nothing chosen yet (the window preselects a mark parameter).</summary>
        public static CNCMarkingRuleByParameters CreateDefaultFrameNamigConfiguration() =>
            new CNCMarkingRuleByParameters
            {
                FrameNamingRule = new NamingRuleByParameter(),
                MarkNamingRule = new NamingRuleByParameter(),
                ComponentNamingRule = new NamingRuleByParameter()
            };
    }
}
