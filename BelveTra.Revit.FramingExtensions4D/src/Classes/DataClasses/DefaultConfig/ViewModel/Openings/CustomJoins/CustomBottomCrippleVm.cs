/*
 * Builds and syncs the editable rule parameters for the bottom cripple studs of an opening, on top
 * of the shared cripple logic in CustomCrippleVmBase. CreateRuleParameters adds the parameters,
 * then applies their initial read-only state through PropertyChangedCoOpInfo. After that, edits to
 * the parameters flow through the same handler, which locks or unlocks other entries.
 * UpdateRuleParameters later copies the edited values back into the BottomCrippleSettings given to
 * the constructor. The "align with top cripples" toggle overrides the rest: while it is on, every
 * other cripple parameter stays read-only.
 */
using BelveTra.Common;
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Events;
using System.ComponentModel;
using System.Linq;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using Autodesk.Revit.UI;
using System.Windows;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Repository;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    public class CustomBottomCrippleVm : CustomCrippleVmBase
    {
        /// <summary>
        /// Same object the base class holds as _settingsBase, so values written back by
        /// UpdateRuleParametersBase are also visible here.
        /// </summary>
        BottomCrippleSettings _settings;

        /// <summary>
        /// Fixed to the bottom cripple stud type, a T wall join and a standard opening, with isLeft
        /// false; both settings and custom connection come from the one block.
        /// </summary>
        public CustomBottomCrippleVm(BottomCrippleBlock crippleBlock, bool extendEndsEnabled, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, IEventAggregator eventAggregator) :
            base(crippleBlock.Settings, crippleBlock.CustomConnection, extendEndsEnabled, StudType.BottomCripleStud, isInstanceConfiguration, typesFilter, doc, false, eventAggregator, FrameOpeningType.StandardOpening, WallJoinType.T, false)
        {
            _settings = crippleBlock.Settings;
            GroupName = "Top Cripple";

            // CustomTopBottomCrippleVm.SetVisibilityAndNames may later replace this caption when
            // it pairs this view model with a top one.
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionBottomCripple", "");
        }

        public void CreateRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt)
        {
            // Registers the change handler on RuleParameters before any parameter is added below.
            RuleParameters.SetPropertyChanged(PropertyChangedCoOpInfo);

            string groupIdent = "    ";

            // Created first so the initial state pass can lock or unlock every parameter added
            // after it.
            var rpAlignBottomCripplesWithTopCripples = RuleParameterExtended.CreateBooleanParameter("AlignBottomCripplesWithTopCripples", groupIdent + Localization.GetString("globalCaptionAlignBottomCripplesWithTopCripples"),
                _settings.AlignBottomCripplesWithTopCripples, true, null, false);
            RuleParameters.Add(rpAlignBottomCripplesWithTopCripples);

            var rpDistributeBySpacing = RuleParameterExtended.CreateBooleanParameter("TopCrippleDistributeBySpacing_Rule", groupIdent + Localization.GetString("globalCaptionBottomCrippleDistributeBySpacing"),
                _settings.DistributeBySpacing, true, null, false);
            RuleParameters.Add(rpDistributeBySpacing);

            // Uses CustomTopCrippleVm's static factory, so bottom and top cripples share the same
            // spacing-type parameter, built from the current SpacingType.
            RuleParameters.Add(CustomTopCrippleVm.CreateCrippleSpacingTypeRule(groupIdent, _settings.SpacingType));
            // The spacing length is stored under the name "TopCrippleStudCount_Rule";
            // UpdateRuleParametersBase reads that name back into Spacing, so both names must stay
            // matched.
            RuleParameters.Add(RuleParameterExtended.CreateDoubleLengthParameter("TopCrippleStudCount_Rule", groupIdent + Localization.GetString("globalCaptionBottomCrippleStudSpacing"),
                _settings.Spacing, _doc, true));

            // Visible only for FromStart or FromEnd spacing, as decided by the base class.
            AddStartOffsetRuleParameter(groupIdent);

            // The stud count is stored under "TopCrippleNumberOfStuds_Rule" and read back into
            // StudCount.
            RuleParameters.Add(RuleParameterExtended.CreateIntParameter("TopCrippleNumberOfStuds_Rule", groupIdent + Localization.GetString("globalCaptionBottomCrippleNumberOfStuds"),
                _settings.StudCount, true, null));

            // Custom join parameters come after the cripple parameters and keep the name
            // "customJoinRuleParameter", which the align toggle leaves editable.
            CreateCustomJoinRuleParameters(beamCache, ct, mt, false);

            // Runs the handler once by hand so the read-only state matches the loaded settings.
            // With AlignBottomCripplesWithTopCripples true, everything except the toggle and the
            // join parameters is locked.
            PropertyChangedCoOpInfo(rpAlignBottomCripplesWithTopCripples, null);

            if (!_settings.AlignBottomCripplesWithTopCripples)
            {
                // Applies the distribute-by-spacing rule for the unaligned case, so either the
                // stud count or the spacing and start offset start out locked.
                PropertyChangedCoOpInfo(rpDistributeBySpacing, null);
            }
        }

        /// <summary>
        /// Handles changes for both the shared cripple rules and the bottom-only align toggle;
        /// exceptions are discarded, so a failed lookup leaves the current read-only states in
        /// place.
        /// </summary>
        void PropertyChangedCoOpInfo(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (sender is RuleParameterExtended r)
                {
                    // Shared rules run first, covering distribute-by-spacing, spacing type and
                    // diagonal placement.
                    TopCripplePropertyChanges(_ruleParameters, sender);
                    
                    if (r.Name == "AlignBottomCripplesWithTopCripples")
                    {
                        var alignBottomWitTop = r.GetValueBoolean();

                        // Example: turning align on sets ReadOnly true on distribute, spacing
                        // type, spacing, offset and stud count; turning it off sets them all to
                        // false.
                        RuleParameters.Where(x => x.Name != "AlignBottomCripplesWithTopCripples" && x.Name != "customJoinRuleParameter").
                            ForEachExt(x => x.ReadOnly = alignBottomWitTop);

                        // Unlocking everything would leave both stud count and spacing editable.
                        // Re-running the distribute rule restores the exclusion: with distribute
                        // on, stud count is locked and spacing and offset are open.
                        if (!alignBottomWitTop)
                        {
                            PropertyChangedCoOpInfo(RuleParameters.FindParameter("TopCrippleDistributeBySpacing_Rule"), e);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Join parameters are written first, then the shared cripple settings, then the align
        /// flag.
        /// </summary>
        public void UpdateRuleParameters()
        {
            try
            {
                // Calls into CustomJoinVmBase, which is not shown.
                UpdateCustomJoinParameters();

                UpdateRuleParametersBase();

                // The align flag is the only bottom-specific setting; all others are written by
                // UpdateRuleParametersBase through the shared settings object.
                _settings.AlignBottomCripplesWithTopCripples = RuleParameters.UpdateBoolean("AlignBottomCripplesWithTopCripples", _settings.AlignBottomCripplesWithTopCripples);
            }
            catch { }
        }
    }
}
