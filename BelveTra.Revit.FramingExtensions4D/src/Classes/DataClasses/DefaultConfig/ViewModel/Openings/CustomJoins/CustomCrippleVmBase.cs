/*
 * Holds the cripple-stud parameter logic shared by the top and bottom cripple view models. It adds
 * the start offset parameter and writes the common cripple settings back from the rule parameters
 * by name. Its static TopCripplePropertyChanges keeps the parameters consistent when one of them
 * changes. Distribute-by-spacing switches between stud count and spacing/offset as the editable
 * inputs. The spacing type decides whether the offset is shown, and diagonal placement unlocks the
 * diagonal offset and type. The parameter names used here must match the ones the derived classes
 * create.
 */
using Ac.Mui;

using BelveTra.Common;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

using Autodesk.Revit.DB;

using Prism.Events;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;


namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.CustomJoins
{
    public class CustomCrippleVmBase : CustomJoinVmBase
    {
        /// <summary>
        /// The cripple settings object; derived classes keep their own typed reference to the same
        /// instance.
        /// </summary>
        CrippleSettingsBase _settingsBase;
        /// <summary>
        /// Four-space prefix put before captions to indent them under their group.
        /// </summary>
        protected string groupIdent = "    ";

        public CustomCrippleVmBase(CrippleSettingsBase settingsBase, CustomConnectionBase customConnection, bool extendEndsEnabled, StudType studType, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc, bool isLeft, IEventAggregator eventAggregator,
            FrameOpeningType openingType = FrameOpeningType.StandardOpening, WallJoinType connectionType = WallJoinType.F, bool isJoinedBottomTrimmerWindowWindow = false) :
            base(customConnection, extendEndsEnabled, studType, isInstanceConfiguration, typesFilter, doc, isLeft, eventAggregator, openingType, connectionType, isJoinedBottomTrimmerWindowWindow)
        {
            _settingsBase = settingsBase;
        }

        protected void AddStartOffsetRuleParameter(string groupIdent)
        {
            // Visibility is fixed from the spacing type at creation time;
            // TopCripplePropertyChanges updates it when the spacing type changes.
            RuleParameters.Add(RuleParameterExtended.CreateDoubleLengthParameter("StartOffset", groupIdent + Localization.GetString("globalCaptonOffset"), _settingsBase.StartOffset, _doc, IsStartOffsetVisible(_settingsBase.SpacingType)));
        }

        /// <summary>
        /// Example: FromStart or FromEnd gives true, so the offset is shown; Centered gives false.
        /// </summary>
        static bool IsStartOffsetVisible(CrippleSpacingType spacingType)
        {
            return (spacingType == CrippleSpacingType.FromStart || spacingType == CrippleSpacingType.FromEnd) ;
        }

        /// <summary>
        /// Reads each setting back by parameter name. "TopCrippleStudCount_Rule" feeds Spacing and
        /// "TopCrippleNumberOfStuds_Rule" feeds StudCount. An exception stops the writes that
        /// follow it and is discarded.
        /// </summary>
        protected void UpdateRuleParametersBase()
        {
            try
            {
                _settingsBase.UseTrimmerFamilyForTopCripples = RuleParameters.UpdateBoolean("ruleUseTrimmerFamilyForTopCripples", _settingsBase.UseTrimmerFamilyForTopCripples);
                _settingsBase.DistributeBySpacing = RuleParameters.UpdateBoolean("TopCrippleDistributeBySpacing_Rule", _settingsBase.DistributeBySpacing);
                _settingsBase.SpacingType = RuleParameters.UpdateEnum<CrippleSpacingType>("CrippleSpacingType_Rule", _settingsBase.SpacingType);
                _settingsBase.StudCount = RuleParameters.UpdateInt("TopCrippleNumberOfStuds_Rule", _settingsBase.StudCount);
                _settingsBase.Spacing = RuleParameters.UpdateDoubleLength("TopCrippleStudCount_Rule", _doc, _settingsBase.Spacing);
                _settingsBase.StartOffset = RuleParameters.UpdateDoubleLength("StartOffset", _doc, _settingsBase.StartOffset);
            }
            catch { }
        }

        /// <summary>
        /// Static and given the collection explicitly, so any view model holding these named
        /// parameters can reuse it from its own change handler.
        /// </summary>
        public static void TopCripplePropertyChanges(ObservableCollectionEx<RuleParameterExtended> ruleParameters, object sender)
        {
            try
            {
                if (sender is RuleParameterExtended r)
                {
                    // Distribute-by-spacing makes stud count and spacing mutually exclusive
                    // inputs. The start offset follows spacing, because it only matters when studs
                    // are placed by spacing.
                    if (r.Name == "TopCrippleDistributeBySpacing_Rule")
                    {
                        if (r.GetValueBoolean())
                        {
                            ruleParameters.SetReadOnlyForParameter("TopCrippleNumberOfStuds_Rule", true);
                            ruleParameters.SetReadOnlyForParameter("TopCrippleStudCount_Rule", false);
                            ruleParameters.SetReadOnlyForParameter("StartOffset", false);
                        }
                        else
                        {
                            ruleParameters.SetReadOnlyForParameter("TopCrippleNumberOfStuds_Rule", false);
                            ruleParameters.SetReadOnlyForParameter("TopCrippleStudCount_Rule", true);
                            ruleParameters.SetReadOnlyForParameter("StartOffset", true);
                        }
                    }
                    else if (r.Name == "CrippleSpacingType_Rule")
                    {
                        // Reads the newly selected spacing type from the collection, with Centered
                        // passed as the second argument.
                        var spacingType = ruleParameters.UpdateEnum<CrippleSpacingType>("CrippleSpacingType_Rule", CrippleSpacingType.Centered);

                        // Re-applies the distribute rule, so the offset's read-only state stays
                        // consistent with distribute-by-spacing after the spacing type changes.
                        TopCripplePropertyChanges(ruleParameters, ruleParameters.FindParameter("TopCrippleDistributeBySpacing_Rule"));

                        // The offset is shown only for FromStart or FromEnd spacing.
                        ruleParameters?.SetVisibilityForParameter("StartOffset", IsStartOffsetVisible(spacingType));
                    }
                    else if (r.Name == "TopCripplePlaceDiagonal_Rule")
                    {
                        // Diagonal offset and diagonal type are editable only while diagonal
                        // placement is on.
                        if (r.GetValueBoolean())
                        {
                            ruleParameters.SetReadOnlyForParameter("TopCrippleDiagonalOffset", false);
                            ruleParameters.SetReadOnlyForParameter("TopCrippleType_Rule", false);
                        }
                        else
                        {
                            ruleParameters.SetReadOnlyForParameter("TopCrippleDiagonalOffset", true);
                            ruleParameters.SetReadOnlyForParameter("TopCrippleType_Rule", true);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
