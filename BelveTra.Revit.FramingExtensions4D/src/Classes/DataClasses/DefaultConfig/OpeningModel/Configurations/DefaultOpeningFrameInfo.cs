/*
 * Supplies an opening frame configuration built from defaults and connects it to the
 * rule-parameter editor. CreateRuleParameters builds the parameter collection from this instance,
 * and UpdateFromRuleParameters writes edited values back from that same collection, so it must run
 * after CreateRuleParameters.
 */
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations
{
    public class DefaultOpeningFrameInfo : DefaultOpeningFrameInfoBase
    {
        public DefaultOpeningFrameInfo()
        { }

        /// <summary>
        /// Each call returns a separate new instance, flagged as created by the default
        /// constructor, after MigrateNoFrame has been applied to it.
        /// </summary>
        public static DefaultOpeningFrameInfo GetConfig()
        {
            DefaultOpeningFrameInfo res = new DefaultOpeningFrameInfo();
            res.IsEmptyAndInitalizedFromDefaultConstructor = true;

            MigrateTopBottomCripplesToCustomJoins.MigrateNoFrame(res);

            return res;
        }

        public void CreateRuleParameters(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.FrameOpening fOpening
                                                , Autodesk.Revit.DB.Document doc
                                                , string lengthFormat
                                                , string groupIdent
                                                , BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType ct
                                                , StructuralMaterialType mt
                                                )
        {
            // A fresh collection replaces any earlier one, so values from a previous build are
            // dropped before the base fills it.
            RuleParametersB = new BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended>();

            CreateRuleParametersBASE(fOpening, RuleParametersB, doc, lengthFormat, groupIdent, ct, mt);
        }



        public void UpdateFromRuleParameters(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.FrameOpening fOpening
                                                , Autodesk.Revit.DB.Document doc
                                                , TotalFrame frame
                                                )
        {
            // Reads from RuleParametersB, the collection filled by the last CreateRuleParameters
            // call, and passes frame through to the base.
            UpdateFromRuleParametersBASE(fOpening, RuleParametersB, doc, frame);

            
        }
    }
}
