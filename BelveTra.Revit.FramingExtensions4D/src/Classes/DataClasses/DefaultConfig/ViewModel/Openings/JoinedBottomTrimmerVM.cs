/*
 * Shows four yes/no options of a joined opening's bottom trimmer as rule parameters and copies
 * every edit back into the configuration. CreateRuleParameters first calls Init with the
 * configuration, then adds one boolean row per option from its current value. PropertyChangedMy
 * reads all four rows back into the configuration's BottomTrimmer. Both methods find a row through
 * the same name constants, so a row and its write-back always stay paired.
 */
using System.ComponentModel;
using Autodesk.Revit.DB;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    /// <summary>
    /// View model for the options of the bottom trimmers of two joined openings; a changed row is
    /// written to the configuration at once.
    /// </summary>
    public class JoinedBottomTrimmerVM : JoinedOpenigComponentWithTypeVM
    {
        /// <summary>
        /// These names are the keys of the rows in _ruleParameters, and the adding side and the
        /// UpdateBoolean side both use them. Changing a value here renames the row in both places
        /// at once.
        /// </summary>
        private const string DoNotPlaceTwoRule = "ruleDoNotPlaceTwoDifferentTrimmerManagers";
        private const string FirstTypeForCrippleRule = "ruleUseFirstTrimerTypeForBottomCripple";
        private const string SecondTypeForCrippleRule = "ruleUseSecondTrimerTypeForBottomCripple";
        private const string PreassembledRule = "ruleBottomTrimmerIsPreassembled";

        /// <summary>
        /// GroupName and TAG are set to the same text, and the stud type is fixed to bottom trimmer
        /// for every instance.
        /// </summary>
        public JoinedBottomTrimmerVM(TypesFilter typesFilter) : base(typesFilter)
        {
            GroupName = "JoinedBottomTrimmer";
            StudsType = StudType.BottomTrimmerStud;
            DisplayName = FramingLocalizationUtils.GetString("globalCaptionJoinedBottomTrimmer", "Bottom Trimmer - Common");
            TAG = "JoinedBottomTrimmer";
        }

        public void CreateRuleParameters(JoinedOpeningConfig joinedOpeningConfig, Document doc, BeamTypesCahce beamCache, ConfigurationType ct)
        {
            // Init runs before any row is added, and the four rows are then appended after
            // whatever it sets up.
            Init(doc, beamCache, ct, joinedOpeningConfig);
            var bottomTrimmer = joinedOpeningConfig.BottomTrimmer;
            // Each label is GroupIdent followed by the localized caption, so all rows of this page
            // share one prefix. The starting value comes from the matching BottomTrimmer property.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter(DoNotPlaceTwoRule,
                GroupIdent + FramingLocalizationUtils.GetString("globalCaptionDoNotPlaceTwoDifferentTrimmers", "Only one trimmer for a single door or window"),
                bottomTrimmer.DoNotPlaceTwoDifferentTrimmerManagersOnlySingleDoorOrWindow));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter(FirstTypeForCrippleRule,
                GroupIdent + FramingLocalizationUtils.GetString("globalCaptionUseFirstTrimmerTypeForBottomCripple", "First trimmer type for bottom cripples"),
                bottomTrimmer.UseFirstTrimerTypeForBottomCripple));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter(SecondTypeForCrippleRule,
                GroupIdent + FramingLocalizationUtils.GetString("globalCaptionUseSecondTrimmerTypeForBottomCripple", "Second trimmer type for bottom cripples"),
                bottomTrimmer.UseSecondTrimerTypeForBottomCripple));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter(PreassembledRule,
                GroupIdent + FramingLocalizationUtils.GetString("globalCaptionPreassembled", "Preassembled"),
                bottomTrimmer.IsPreassembled));
        }

        public override void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            // If no configuration is present, or it has no bottom trimmer, the change is ignored
            // and nothing is written.
            var bottomTrimmer = joinedOpeningConfig?.BottomTrimmer;
            if (bottomTrimmer == null) return;

            // All four values are written back on every change, whichever row raised it. This
            // keeps the bottom trimmer matching the whole set of rows.
            bottomTrimmer.DoNotPlaceTwoDifferentTrimmerManagersOnlySingleDoorOrWindow = _ruleParameters.UpdateBoolean(DoNotPlaceTwoRule, bottomTrimmer.DoNotPlaceTwoDifferentTrimmerManagersOnlySingleDoorOrWindow);
            bottomTrimmer.UseFirstTrimerTypeForBottomCripple = _ruleParameters.UpdateBoolean(FirstTypeForCrippleRule, bottomTrimmer.UseFirstTrimerTypeForBottomCripple);
            bottomTrimmer.UseSecondTrimerTypeForBottomCripple = _ruleParameters.UpdateBoolean(SecondTypeForCrippleRule, bottomTrimmer.UseSecondTrimerTypeForBottomCripple);
            bottomTrimmer.IsPreassembled = _ruleParameters.UpdateBoolean(PreassembledRule, bottomTrimmer.IsPreassembled);
        }
    }
}
