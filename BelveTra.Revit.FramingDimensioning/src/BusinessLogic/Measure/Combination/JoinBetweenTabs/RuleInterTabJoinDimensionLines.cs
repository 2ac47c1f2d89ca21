/*
 * Prepares one rule's measurements for joining across its tabs and builds the standard join
 * strategy for a set of details. JoinBetweenRuleTabs tags each info with the rule ID and a
 * priority: "0" for the view type of the first tab that asks to join, "5" for every other view
 * type. JoinSameRuleDifferentTabs later reads these tags. StandardJoinByDetails chooses between a
 * side-based join and a join-all rule, then always appends a uniqueness filter.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using System.Collections.Generic;
using System.Linq;
using Measurement = BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Measurement;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination.JoinBetweenTabs
{
    public class RuleInterTabJoinDimensionLines
    {
        #region Fields

        private MeasureRule _rule;
        #endregion

        #region Constructors

        public RuleInterTabJoinDimensionLines(MeasureRule rule)
        {
            _rule = rule;
        }
        #endregion



        #region Public Methods


        public List<MeasurementInfo> JoinBetweenRuleTabs(List<MeasurementInfo> singleRuleAllTabsMeasurements)
        {
            try
            {
                // Tagging happens only when more than one tab has the join flag. With zero or one,
                // the list is returned untagged.
                if (_rule.MeasureDetails.Count(tab => tab.JoinDimensionsBetweenMeasureDetailsTabs) > 1)
                {
                    // The priority tab is the first flagged tab in MeasureDetails order. Infos are
                    // matched to it by comparing ElementPositionInView with that tab's ViewType.
                    ElementViewType priorityTabToDefinePositionsOfDim
                        = _rule.MeasureDetails
                                  .FirstOrDefault(tab => tab.JoinDimensionsBetweenMeasureDetailsTabs)
                                  .ViewType;
                    var infoPositionOfPriorityTab 
                        = singleRuleAllTabsMeasurements.FindAll(x => x.ElementPositionInView == priorityTabToDefinePositionsOfDim);
                    var infoPositionOfTabsOtherThanPriority 
                        = singleRuleAllTabsMeasurements.FindAll(x => x.ElementPositionInView != priorityTabToDefinePositionsOfDim);

                    infoPositionOfPriorityTab.ForEach(m => m.JoinBetweenSameRuleTabsInfo
                                                              = new JoinMeasurementsBetweenSameRuleTabsInfo(_rule.ID.ToString(), "0"));
                    // Infos of every other view type get "5", including those from tabs that did
                    // not set the join flag.
                    infoPositionOfTabsOtherThanPriority.ForEach(m => m.JoinBetweenSameRuleTabsInfo
                                                                              = new JoinMeasurementsBetweenSameRuleTabsInfo(
                                                                                  _rule.ID.ToString(), "5"));
                }
            }
            catch { }

            // Returns the same list instance it was given, whose infos may have been tagged in
            // place.
            return singleRuleAllTabsMeasurements;
        }

        public IMeasurementJoinStrategy StandardJoinByDetails(MeasurementDetails details, Plane levelPlane, bool isVertical)
        {
            var comparer = new LineOnPlanePathEqualityComparer(levelPlane);

            var strategies = new List<IMeasurementJoinStrategy>();

            // The side checks are crossed: the vertical case tests VerticalDimensionSide against a
            // HorizontalDirection value, and the horizontal case tests HorizontalDimensionSide
            // against a VerticalDirection value. ByElement selects MeasurementJoinBySide; any
            // other value selects JoinAllMeasurementsRule.
            if ((isVertical && details.VerticalDimensionSide == Model.Enumerations.HorizontalDirection.ByElement)
                || ((!isVertical && details.HorizontalDimensionSide == Model.Enumerations.VerticalDirection.ByElement)))

                strategies.Add(new MeasurementJoinBySide());

            else
                strategies.Add(new JoinAllMeasurementsRule());

            // Always added second, so the composite holds exactly two strategies, with the
            // uniqueness filter after the join.
            strategies.Add(new UniqueFilterRule());

            return new CompositeJoinRule(strategies);
        }
        #endregion
    }
}
