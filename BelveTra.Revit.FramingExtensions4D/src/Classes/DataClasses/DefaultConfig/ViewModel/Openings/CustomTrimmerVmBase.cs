/*
 * Adds trimmer rules on top of the custom join view model and keeps them consistent with each
 * other. CreateCustomJoinRuleParameters adds boolean rules for extending the header and sill,
 * inserting support studs and connecting to the top plate. It then runs the base creation and
 * hooks PropertyChangedMy to both item and rule changes. On each change,
 * ExtendHeaderSillVisibleChanged works out whether header and sill extension are allowed, from
 * kings on the side and every item's trimmer type. It locks and clears rules that are not allowed,
 * keeps header and header-plus-sill extension mutually exclusive, and gates the support-stud rule.
 * UpdateCustomJoinParameters copies the rule values back to the connection.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    public class CustomTrimmerVmBase : CustomJoinVmBase
    {
        /// <summary>
        /// The same object the base holds as dpo, typed here to reach the trimmer-specific
        /// properties.
        /// </summary>
        private readonly CustomTrimmerConnection _customConnection;
        /// <summary>
        /// Called on every allowance check, so the current presence of kings on this side is used
        /// each time.
        /// </summary>
        private readonly Func<bool> _hasKingsOnSide;
      
        public CustomTrimmerVmBase(CustomTrimmerConnection customConnection,bool extendEndsEnabled, StudType studType, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, bool isLeft, Func<bool> hasKingsOnSide,IEventAggregator eventAggregator)
        : base(customConnection,extendEndsEnabled, studType, isInstanceConfiguration, typesFilter, doc, isLeft,eventAggregator)
        {
            _customConnection = customConnection;
            _hasKingsOnSide = hasKingsOnSide;
            // Caption example: "Custom " + trimmer caption + " Right".
            DisplayName = $"{FramingLocalizationUtils.GetString("labelCustom", "Custom")} ";

            GroupName = "Trimmer";
            DisplayName += $"{FramingLocalizationUtils.GetString("globalCaptionTrimmer", "")}";
            if (isLeft)
            {
                DisplayName += $" {FramingLocalizationUtils.GetString("globalCaptionLeftSide", "Left")}";
            }
            else
            {
                DisplayName += $" {FramingLocalizationUtils.GetString("globalCaptionRightSide", "Right")}";
            }
        }

        /// <summary>
        /// The trimmer rules are added before the base call, so they come before
        /// "customJoinRuleParameter" in RuleParameters.
        /// </summary>
        public override void CreateCustomJoinRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool isReadOnly = true)
        {


            // Every rule name is prefixed with GroupName, for example
            // "TrimmerextendHeaderSillIfAvailableRule". The same names are looked up in
            // UpdateCustomJoinParameters and ExtendHeaderSillVisibleChanged.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter($"{GroupName}extendHeaderSillIfAvailableRule", Ac.Mui.Localization.GetString("globalCaptionExtendHeaderSillIfAvailable"), _customConnection.ExtendSillAndHeaderIfAvailable, true, GroupName, false));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter($"{GroupName}extendHeaderIfAvailableRule", Ac.Mui.Localization.GetString("globalCaptionExtendHeader"), _customConnection.ExtendHeader, true, GroupName, false));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter($"{GroupName}extendSillIfAvailableRule", Ac.Mui.Localization.GetString("globalCaptionExtendSill"), _customConnection.ExtendSill, false, GroupName, false));
           

            // Built by hand from Convert.ToString of the bool, giving "True" or "False".
            // SetDataType marks it as boolean so GetValueBoolean can read it.
            RuleParameterExtended rpr = new RuleParameterExtended() { Group = GroupName, Name = $"{GroupName}insertSupportStudIfExtendedRule", Caption = Ac.Mui.Localization.GetString("globalCaptionInsertSupportStudIfExtended"), ValueString = Convert.ToString(_customConnection.InsertSupportStudIfExtended) };
            rpr.SetDataType(typeof(bool));
            _ruleParameters.Add(rpr);

            // Hidden from the UI, but its value is still written back in
            // UpdateCustomJoinParameters.
            RuleParameterExtended rprr = new RuleParameterExtended() { IsVisible = false, Group = GroupName, Name = $"{GroupName}insertAdditionalStudIfExtendedRule", Caption = Ac.Mui.Localization.GetString("globalCaptionInsertAdditionalStudIfExtended"), ValueString = Convert.ToString(_customConnection.InsertAdditionalStudIfExtended) };
            rprr.SetDataType(typeof(bool));
            _ruleParameters.Add(rprr);



            // The top-plate rule lives inside a group, and UpdateCustomJoinParameters reads it
            // back through UpdateBoolean with the current connection value.
            RuleParameterGroup rpgTrimmerToSupportHeader = new RuleParameterGroup("x", "");
            rpgTrimmerToSupportHeader.Add(RuleParameterExtended.CreateBooleanParameter($"{GroupName}ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints", FramingLocalizationUtils.GetString("globalCaptionConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints", ""), _customConnection.ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints, true, GroupName, false));
            _ruleParameters.Add(rpgTrimmerToSupportHeader);



            // Runs the shared setup, which populates Definition.Items with combos and types before
            // the change handlers are attached.
            base.CreateCustomJoinRuleParameters(beamCache, ct, mt);
            // Item changes, such as a different trimmer type, re-run the allowance checks. The
            // handler is made weak and comes with a lambda that detaches it.
            _customConnection.Definition.Items.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, h => _customConnection.Definition.Items.PropertyChanged -= h);
            // Rule edits re-run the same checks, so a changed value can lock or clear the related
            // rules.
            RuleParameters.PropertyChanged += PropertyChangedMy;
            // The first run uses a string as sender. If header and header-plus-sill are both true
            // at that point, the else branch clears the header rule.
            PropertyChangedMy($"{GroupName}extendHeaderSillIfAvailableRule", null);


        }

        /// <summary>
        /// The base refresh sits outside the try, so it still runs if a rule lookup here throws.
        /// </summary>
        public override void UpdateCustomJoinParameters()
        {
            try
            {

                _customConnection.ExtendSillAndHeaderIfAvailable = RuleParameters.FindParameter($"{GroupName}extendHeaderSillIfAvailableRule").GetValueBoolean();
                _customConnection.ExtendHeader = RuleParameters.FindParameter($"{GroupName}extendHeaderIfAvailableRule").GetValueBoolean();
                _customConnection.ExtendSill = RuleParameters.FindParameter($"{GroupName}extendSillIfAvailableRule").GetValueBoolean();
                _customConnection.InsertSupportStudIfExtended = RuleParameters.FindParameter($"{GroupName}insertSupportStudIfExtendedRule").GetValueBoolean();
                _customConnection.InsertAdditionalStudIfExtended = RuleParameters.FindParameter($"{GroupName}insertAdditionalStudIfExtendedRule").GetValueBoolean();
                _customConnection.ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints = RuleParameters.UpdateBoolean($"{GroupName}ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints", _customConnection.ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints);



            }
            catch { }
            base.UpdateCustomJoinParameters();
        }

        private void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                ExtendHeaderSillVisibleChanged(sender);
            }
            catch { }
        }
        /// <summary>
        /// Applies the allowance results to the rules. Order: lock or unlock, clear forced values,
        /// resolve the header versus header-plus-sill conflict, then gate the support-stud rule on
        /// the final header-plus-sill value.
        /// </summary>
        private void ExtendHeaderSillVisibleChanged(object sender)
        {

            try
            {
                bool extendHeadersAllowed = IsExtendHeadersAllowed();
                bool extendSillsAllowed = IsExtendSillsAllowed();
                // Header-plus-sill extension is allowed only when header and sill extension are
                // both allowed.
                bool extendHeaderAndSillsAllowed = extendHeadersAllowed && extendSillsAllowed;

                RuleParameterExtended rpExtendHeaders = RuleParameters.FindParameter($"{GroupName}extendHeaderIfAvailableRule");
                RuleParameterExtended rpExtendSills = RuleParameters.FindParameter($"{GroupName}extendSillIfAvailableRule");
                RuleParameterExtended rpExtendHeaderSills = RuleParameters.FindParameter($"{GroupName}extendHeaderSillIfAvailableRule");
                // The null-conditional calls skip rules that FindParameter does not return.
                rpExtendHeaders?.SetReadOnly(!extendHeadersAllowed);
                rpExtendSills?.SetReadOnly(!extendSillsAllowed);
                rpExtendHeaderSills?.SetReadOnly(!extendHeaderAndSillsAllowed);

                // A rule that has just become disallowed is also switched off, so a locked rule
                // never keeps true.
                if (!extendHeadersAllowed && rpExtendHeaders?.GetValueBoolean() == true)
                {
                    rpExtendHeaders.ValueString = false.ToString();
                }

                if (!extendHeaderAndSillsAllowed && rpExtendHeaderSills?.GetValueBoolean() == true)
                {
                    rpExtendHeaderSills.ValueString = false.ToString();
                }
                if (!extendSillsAllowed && rpExtendSills?.GetValueBoolean() == true)
                {
                    rpExtendSills.ValueString = false.ToString();
                }


                // Header and header-plus-sill cannot both be on. If the header rule was the one
                // just changed, header-plus-sill is cleared. If any other rule or a non-rule
                // sender triggered this, the header rule is cleared.
                if (rpExtendHeaders?.GetValueBoolean() == true && rpExtendHeaderSills?.GetValueBoolean() == true)
                {
                    if (sender is RuleParameterExtended)
                    {
                        RuleParameterExtended rpSender = sender as RuleParameterExtended;
                        if (rpSender.Name == $"{GroupName}extendHeaderIfAvailableRule")
                        {
                            rpExtendHeaderSills.ValueString = false.ToString();
                        }
                        else
                        {
                            rpExtendHeaders.ValueString = false.ToString();
                        }
                    }
                    else
                    {
                        rpExtendHeaders.ValueString = false.ToString();
                    }
                }

                // A missing header-plus-sill rule counts as false.
                var rpExtendHeaderSillsInx = rpExtendHeaderSills?.GetValueBoolean() ?? false;
                RuleParameterExtended rpInsertSupportTrimmerStud = RuleParameters.FindParameter($"{GroupName}insertSupportStudIfExtendedRule");
                // The support-stud rule is editable only while header-plus-sill extension is on,
                // and is switched off otherwise.
                rpInsertSupportTrimmerStud?.SetReadOnly(!rpExtendHeaderSillsInx);
                if (!rpExtendHeaderSillsInx && rpInsertSupportTrimmerStud?.GetValueBoolean() == true)
                {
                    rpInsertSupportTrimmerStud.ValueString = false.ToString();
                }

            }
            catch { }
        }

        /// <summary>
        /// True only when kings exist on this side and every item either has a trimmer type allowed
        /// to pass at header level for HeaderStud or has Count 0. With no items, All returns true,
        /// so only the king check decides. Any exception gives false.
        /// </summary>
        private bool IsExtendHeadersAllowed()
        {
            bool extendHeaderAllowed = false;

            if (_hasKingsOnSide.Invoke())
            {
                try
                {
                    extendHeaderAllowed = _customConnection.Definition.Items.All(item => TrimmerTypeUtils.IsTrimmerAllowingToPassAtHeaderLevel(item.JoinItemDefinition.TrimmerData.TrimmerType, StudType.HeaderStud) || item.JoinItemDefinition.Count == 0);
                }
                catch { extendHeaderAllowed = false; }

            }
            return extendHeaderAllowed;
        }

        /// <summary>
        /// Same rule as IsExtendHeadersAllowed, using the sill-level check for each item's trimmer
        /// type.
        /// </summary>
        private bool IsExtendSillsAllowed()
        {


            bool extendSillAllowed = false;

            if (_hasKingsOnSide.Invoke())
            {
                try
                {
                    extendSillAllowed = _customConnection.Definition.Items.All(item => TrimmerTypeUtils.IsTrimmerAllowingToPassAtSillLevel(item.JoinItemDefinition.TrimmerData.TrimmerType) || item.JoinItemDefinition.Count == 0);
                }
                catch { extendSillAllowed = false; }
            }
            return extendSillAllowed;
        }
    }
}
