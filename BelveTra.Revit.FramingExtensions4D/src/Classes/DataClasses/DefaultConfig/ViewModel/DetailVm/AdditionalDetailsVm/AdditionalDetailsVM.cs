/*
 * View model for one tab of additional details. It wraps a detail-on-vertical configuration, and
 * it builds the tab's rule rows and writes them back through the base class, using the
 * configuration's type info. CreateRuleParameters must run before UpdateFromRuleParameters,
 * because the update reads the rows that it fills.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.DetailVm.AdditionalDetailsVm
{
    /// <summary>
    /// One tab of additional details in the configuration window: the rules of the tab's detail type.
    /// </summary>
    public class AdditionalDetailsVM : CommonTypeInfoBaseVM, IRuleParameterExtendedProvider
    {
        public DetailOnVerticalConfig Config { get; }

        public string DisplayName { get; set; }

        public Mark.StudType StudsType { get; set; } = Mark.StudType.DetailsOnVerticalFace;

        public string TAG { get; set; } = "AdditionalDetails";

        public string GroupName { get; set; } = "";

        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; } = new ObservableCollectionEx<RuleParameterExtended>();

        /// <summary>
        /// A null config passes null type info to the base, and the base is always built with
        /// ConfigurationType.NONE.
        /// </summary>
        public AdditionalDetailsVM(DetailOnVerticalConfig config, string displayName) : base(config?.TypeInfo, null, ConfigurationType.NONE)
        {
            Config = config;
            DisplayName = displayName;
        }

        public void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce globalHoles, ConfigurationType ct)
        {
            // Clears the same collection rather than replacing it, so views bound to
            // RuleParameters see the new rows.
            RuleParameters.Clear();
            CreateRuleParameters(RuleParameters, doc, lengthFormat, globalHoles, null);
        }

        public void UpdateFromRuleParameters(Document doc)
        {
            UpdateFromRuleParameters(RuleParameters, doc);
        }
    }
}
