/*
 * Builds and writes back the rule parameters for the top cripple studs of an opening, either for a
 * cripple block that carries its own custom connection or for joined-opening cripple settings. The
 * constructor decides the mode: only the JoinedCrippleSettings one sets _joinedCrippleSettings,
 * which adds a virtual-header flag and leaves out the diagonal, panel type, verticals and custom
 * join rules. CreateRuleParameters fills RuleParameters from the settings and registers
 * PropertyChangedCoOpInfo as their change handler, which then switches dependent rules between
 * read-only and editable. UpdateRuleParameters copies the edited values back into the same
 * settings object.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Ac.Mui;
using Microsoft.CSharp;
using Prism.Events;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    public class CustomTopCrippleVm : CustomCrippleVmBase
    {
        /// <summary>
        /// Settings read when rules are built and written on update; in joined mode it is the same
        /// object as _joinedCrippleSettings.
        /// </summary>
        private readonly TopCrippleSettings _settings;
        /// <summary>
        /// Null for a cripple block; a non-null value marks joined mode and is tested throughout.
        /// </summary>
        private readonly JoinedCrippleSettings _joinedCrippleSettings;
        /// <summary>
        /// Block mode keeps the block's custom connection, uses the ridge stud type and takes
        /// extend-ends from the caller.
        /// </summary>
        public CustomTopCrippleVm(TopCrippleBlock crippleBlock, bool extendEndsEnabled, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, IEventAggregator eventAggregator)
            : base(crippleBlock.Settings, crippleBlock.CustomConnection, extendEndsEnabled, StudType.TopCrippleRidgeStud, isInstanceConfiguration, typesFilter, doc, false, eventAggregator)
        {
            _settings = crippleBlock.Settings;
            GroupName = "Top Cripple";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionTopCripple", "");
        }

        /// <summary>
        /// Joined mode has no custom connection, extend-ends off, the plain top cripple stud type
        /// and the instance flag set to true.
        /// </summary>
        public CustomTopCrippleVm(JoinedCrippleSettings crippleSettings, TypesFilter typesFilter, Document doc, IEventAggregator eventAggregator)
            : base(crippleSettings, null, false, StudType.TopCrippleStud, true, typesFilter, doc, false, eventAggregator)
        {
            _settings = crippleSettings;
            _joinedCrippleSettings = crippleSettings;
            GroupName = "Top Cripple";
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionTopCripple", "");
        }

        public void CreateRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt)
        {
            // Registered through SetPropertyChanged before any rule is added.
            RuleParameters.SetPropertyChanged(PropertyChangedCoOpInfo);

            // Added before all other rules, so in joined mode the flag heads the list.
            if (_joinedCrippleSettings != null)
            {
                RuleParameters.Add(
                    RuleParameterExtended.CreateBooleanParameter(
                        "ruleTopCripplesPlacingByVirtualHeader",
                        groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCripplesPlacingByVirtualHeader"),
                        _joinedCrippleSettings.TopCripplesPlacingByVirtualHeader, true));
            }


            // Kept in a local so its handler can be run directly once every rule exists.
            RuleParameterExtended ruleParameterDistributeBySpacing = RuleParameterExtended.CreateBooleanParameter(
                "TopCrippleDistributeBySpacing_Rule",
                groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCrippleDistributeBySpacing"), _settings.DistributeBySpacing, true);
            
            RuleParameters.Add(ruleParameterDistributeBySpacing);

            RuleParameters.Add(CreateCrippleSpacingTypeRule(groupIdent, _settings.SpacingType));


            RuleParameters.Add(
                RuleParameterExtended.CreateDoubleLengthParameter(
                    "TopCrippleStudCount_Rule",
                    groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCrippleStudSpacing"), _settings.Spacing,
                    _doc, true));

            AddStartOffsetRuleParameter(groupIdent);

            RuleParameters.Add(
                RuleParameterExtended.CreateIntParameter(
                    "TopCrippleNumberOfStuds_Rule",
                    groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCrippleNumberOfStuds"), _settings.StudCount, true, null));

            if (_joinedCrippleSettings == null)
            {
                // For wood the stored DiagonalPlacing is cleared at creation, so a wood
                // configuration starts without diagonal placement whatever was saved.
                if (mt == StructuralMaterialType.Wood)
                {
                    _settings.DiagonalPlacing = false;
                }

                // This rule and the next two pass mt == Steel as their final argument, where the
                // other rules pass true.
                RuleParameters.Add(
                    RuleParameterExtended.CreateBooleanParameter(
                        "TopCripplePlaceDiagonal_Rule",
                        groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCripplePlaceDiagonal"),
                        _settings.DiagonalPlacing,
                        mt == StructuralMaterialType.Steel));


                RuleParameters.Add(
                    RuleParameterExtended.CreateEnumParameter(
                        "TopCrippleType_Rule",
                        groupIdent + Ac.Mui.Localization.GetString("globalCaptionCrippleType"),
                        _settings.PanelType,
                        mt == StructuralMaterialType.Steel)
                );

                RuleParameters.Add(
                    RuleParameterExtended.CreateDoubleLengthParameter(
                        "TopCrippleDiagonalOffset",
                        groupIdent + Ac.Mui.Localization.GetString("globalCaptionTopCrippleDiagonalOffsetTop"),
                        _settings.DiagonalOffset,
                        _doc,
                        mt == StructuralMaterialType.Steel));

                RuleParameters.Add(
                    RuleParameterExtended.CreateBooleanParameter(
                        "CreateVerticalsInHeaderSill",
                        groupIdent + FramingLocalizationUtils.GetString("globalCaptionCreateVerticalsInHeaderSill", ""),
                        _settings.CreateVerticalsInHeaderSill, true)
                    );

                // Custom join rules from the base class exist only in block mode.
                CreateCustomJoinRuleParameters(beamCache, ct, mt);
            }

            // Runs the handler once by hand so the state that depends on distribute-by-spacing is
            // applied at start; the null event args pass the ReadOnly guard because
            // e?.PropertyName is then null.
            PropertyChangedCoOpInfo(ruleParameterDistributeBySpacing, null);

            if (_joinedCrippleSettings != null)
            {
                // Runs last, so in joined mode with the flag off its read-only marks come after
                // the distribute-by-spacing pass, and with it on it re-runs the dependent
                // handlers.
                PropertyChangedCoOpInfo(RuleParameters.FindParameter("ruleTopCripplesPlacingByVirtualHeader"), null);
            }
        }

        /// <summary>
        /// Builds a string choice rule whose keys are enum names and whose captions come from
        /// GetCaption. OffsetFromStart is listed only when it is already the current value, so a
        /// saved configuration keeps it while others cannot pick it; with any other current value,
        /// every enum value except OffsetFromStart is listed.
        /// </summary>
        public static RuleParameterExtended CreateCrippleSpacingTypeRule(string groupIdent, CrippleSpacingType spacingType)
        {
            var result =
                new RuleParameterExtended
                {
                    Name =
                        "CrippleSpacingType_Rule",
                    Caption =
                        groupIdent + Ac.Mui.Localization.GetString("globalCaptionCrippleSpacingType"),
                };

            foreach (CrippleSpacingType value in Enum.GetValues(typeof(CrippleSpacingType)))
            {
                if (value == CrippleSpacingType.OffsetFromStart && spacingType != CrippleSpacingType.OffsetFromStart)
                {
                    continue;
                }

                result.AddKeyValue(
                    Enum.GetName(typeof(CrippleSpacingType), value),
                    value.GetCaption());
            }

            // The value is the enum name, matching the keys added above.
            result.ValueString = Enum.GetName(typeof(CrippleSpacingType), spacingType);

            result.SetDataType(typeof(string));

            return result;
        }

        /// <summary>
        /// Runs the base update first, then the top cripple fields, then either the joined flag or
        /// the custom join parameters depending on the mode. All steps share one try, so an
        /// exception leaves earlier fields updated and later ones unchanged, with no report.
        /// </summary>
        public void UpdateRuleParameters()
        {
            try
            {
                UpdateRuleParametersBase();

                // In joined mode this rule and the next three were never added; each call receives
                // the current setting as its second argument.
                _settings.DiagonalPlacing =
                    RuleParameters.UpdateBoolean(
                        "TopCripplePlaceDiagonal_Rule",
                        _settings.DiagonalPlacing);

                _settings.DiagonalOffset =
                    RuleParameters.UpdateDoubleLength(
                        "TopCrippleDiagonalOffset",
                        _doc,
                        _settings.DiagonalOffset);

                _settings.CreateVerticalsInHeaderSill =
                    RuleParameters.UpdateBoolean(
                        "CreateVerticalsInHeaderSill",
                        _settings.CreateVerticalsInHeaderSill);

                _settings.PanelType =
                    RuleParameters.UpdateEnum<CrippleType>(
                        "TopCrippleType_Rule",
                        _settings.PanelType);

                if (_joinedCrippleSettings != null)
                {
                    _joinedCrippleSettings.TopCripplesPlacingByVirtualHeader =
                        _ruleParameters.UpdateBoolean(
                            "ruleTopCripplesPlacingByVirtualHeader",
                            _joinedCrippleSettings.TopCripplesPlacingByVirtualHeader);
                }
                else
                {
                    UpdateCustomJoinParameters();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Change handler for every rule in the list, also called by hand with null args. Each rule
        /// sender goes first to TopCripplePropertyChanges; the virtual-header flag additionally
        /// sets ReadOnly on every other rule. Any exception is swallowed.
        /// </summary>
        public virtual void PropertyChangedCoOpInfo(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var rule = sender as RuleParameterExtended;

                // This handler itself sets ReadOnly on rules; returning on ReadOnly notifications
                // keeps those changes from running it again if they are reported here.
                if (e?.PropertyName == "ReadOnly")
                    return;

                if (rule != null)
                {
                    TopCripplePropertyChanges(_ruleParameters, sender);

                    // Only a visible flag drives the other rules.
                    if (rule.Name == "ruleTopCripplesPlacingByVirtualHeader" &&
                        rule.IsVisible)
                    {
                        var isSettingsActive = rule.GetValueBoolean();

                        // Flag on makes every other rule editable, flag off makes them all
                        // read-only.
                        _ruleParameters
                            .Where(x => x.Name != "ruleTopCripplesPlacingByVirtualHeader")
                            .ForEachExt(x => x.ReadOnly = !isSettingsActive);

                        // After the blanket unlock, the three rules whose values steer others are
                        // run again so the states TopCripplePropertyChanges derives from them are
                        // applied anew. These calls carry other names and do not reach this branch
                        // again. In joined mode, the only mode with this flag, the diagonal rule
                        // was never added, so its lookup finds no such rule.
                        if (isSettingsActive)
                        {
                            PropertyChangedCoOpInfo(
                                _ruleParameters.FindParameter("TopCrippleDistributeBySpacing_Rule"), e);

                            PropertyChangedCoOpInfo(
                                _ruleParameters.FindParameter("CrippleSpacingType_Rule"), e);

                            PropertyChangedCoOpInfo(
                                _ruleParameters.FindParameter("TopCripplePlaceDiagonal_Rule"), e);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
