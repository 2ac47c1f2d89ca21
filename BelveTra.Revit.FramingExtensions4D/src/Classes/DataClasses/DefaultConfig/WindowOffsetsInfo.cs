/*
 * Gathers four opening offset rule parameters (top, bottom, left, right) from another opening
 * config entry into one collection, and later writes their length values back into that entry's
 * OffsetInfo. CreateRuleParameters has to run before UpdateFromRuleParameters, because the update
 * reads the collection that CreateRuleParameters builds.
 */
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class WindowOffsetsInfo : DefaultOpeningFrameInfoBase
    {
        private ObservableCollectionEx<RuleParameterExtended> _ruleParameters;

        public WindowOffsetsInfo()
        {
            GroupName = "Offsets";
        }

        /// <summary>
        /// Excluded from XML serialization, so a deserialized instance has a null collection until
        /// CreateRuleParameters or this setter fills it.
        /// </summary>
        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get => _ruleParameters;
            set => _ruleParameters = value;
        }

        public void CreateRuleParameters(DefaultOpeningFrameInfoBase openingInfo)
        {
            // List.Find returns null for a missing name, so the collection can hold null entries;
            // the order is top, bottom, left, right.
            _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>
            {
                openingInfo.RuleParametersB.ToList().Find(x => x.Name == "OpeningTopOffset"),
                openingInfo.RuleParametersB.ToList().Find(x => x.Name == "OpeningBottomOffset"),
                openingInfo.RuleParametersB.ToList().Find(x => x.Name == "OpeningLeftOffset"),
                openingInfo.RuleParametersB.ToList().Find(x => x.Name == "OpeningRightOffset")
            };
        }

        public void UpdateFromRuleParameters(DefaultOpeningFrameInfoBase openingInfo, Autodesk.Revit.DB.Document doc)
        {
            // First throws when no parameter has the name, and a null entry left by
            // CreateRuleParameters fails inside the lambda.
            openingInfo.OffsetInfo.TopOffset = _ruleParameters.First(x => x.Name == "OpeningTopOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.TopOffset);
            openingInfo.OffsetInfo.BottomOffset = _ruleParameters.First(x => x.Name == "OpeningBottomOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.BottomOffset);
            openingInfo.OffsetInfo.LeftOffset = _ruleParameters.First(x => x.Name == "OpeningLeftOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.LeftOffset);
            openingInfo.OffsetInfo.RightOffset = _ruleParameters.First(x => x.Name == "OpeningRightOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, OffsetInfo.RightOffset);
        }
    }
}
