using System;
using System.ComponentModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// The settings of a horizontal additional element (an extra nogging row) shown beside its
    /// nogging block in the configuration window: where the row starts and ends along the frame,
    /// its distance from the element it is measured from, and whether it splits the studs it crosses.
    /// </summary>
    public class HorAdditionalElementVM
    {
        private readonly AdditionalElementCreateData _settings;

        public FormShowReason showReason;

        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; private set; } = new ObservableCollectionEx<RuleParameterExtended>();

        public HorAdditionalElementVM(AdditionalElementCreateData settings, TypesFilter typesFilter, bool? enableFormulas, ConfigurationType ct, TotalFrame frame)
        {
            _settings = settings;
        }

        public void CreateRuleParameters(Document doc, BeamTypesCahce beamCache, StructuralMaterialType mt)
        {
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>
            {
                RuleParameterExtended.CreateDoubleLengthParameter("ruleDistanceFromMeasureSegment", FramingLocalizationUtils.GetString("globalCaptionDistance", "Distance"), _settings.DistanceFromMeasureSegment, doc),
                RuleParameterExtended.CreateDoubleLengthParameter("ruleStartOffset", FramingLocalizationUtils.GetString("globalCaptionStartOffset", "Start offset"), _settings.StartOffset, doc),
                RuleParameterExtended.CreateDoubleLengthParameter("ruleEndOffset", FramingLocalizationUtils.GetString("globalCaptionEndOffset", "End offset"), _settings.EndOffset, doc),
                RuleParameterExtended.CreateBooleanParameter("ruleSplitCrossedStuds", FramingLocalizationUtils.GetString("globalCaptionSplitCrossedStuds", "Split crossed studs"), _settings.SplitCrossedStuds)
            };
        }

        public void UpdateFromRuleParameters(Document doc)
        {
            _settings.DistanceFromMeasureSegment = RuleParameters.UpdateDoubleLength("ruleDistanceFromMeasureSegment", doc, _settings.DistanceFromMeasureSegment);
            _settings.StartOffset = RuleParameters.UpdateDoubleLength("ruleStartOffset", doc, _settings.StartOffset);
            _settings.EndOffset = RuleParameters.UpdateDoubleLength("ruleEndOffset", doc, _settings.EndOffset);
            _settings.SplitCrossedStuds = RuleParameters.UpdateBoolean("ruleSplitCrossedStuds", _settings.SplitCrossedStuds);
        }

        /// <summary>
        /// The rules of this element do not depend on each other, so a change needs no follow-up.
        /// </summary>
        public void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The choice of the frame side a nogging array is added to (ruleFrameSide + array index).
        /// </summary>
        public static RuleParameterExtended CreateFrameSideRule(BraceAddPossiton selectedValue, string arrayIndex)
        {
            var result = new RuleParameterExtended
            {
                Name = "ruleFrameSide" + arrayIndex,
                Caption = FramingLocalizationUtils.GetString("globalCaptionFramingSide", "Side")
            };
            foreach (BraceAddPossiton value in Enum.GetValues(typeof(BraceAddPossiton)))
            {
                result.AddKeyValue(Enum.GetName(typeof(BraceAddPossiton), value), Enum.GetName(typeof(BraceAddPossiton), value), "");
            }
            result.ValueString = Enum.GetName(typeof(BraceAddPossiton), selectedValue);
            result.SetDataType(typeof(string));
            return result;
        }
    }
}
