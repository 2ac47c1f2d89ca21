/*
 * Merges measurements of one rule that come from different tabs. Join groups the infos that carry
 * JoinBetweenSameRuleTabsInfo by rule uid. It splits each group into vertical and horizontal sets,
 * using the order direction of the first measurement that has segments. In each set it folds the
 * other infos into the first info with priority "0", re-joins that info's measurements and queues
 * the absorbed infos. Only after every group is handled are the queued infos removed from the
 * system list. Exceptions are swallowed at each level, so a failure can leave some groups merged
 * and others not.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination.JoinBetweenTabs
{
    public class JoinSameRuleDifferentTabs
    {
        #region Fields

        /// <summary>
        /// Protected so subclasses can reuse it. Here it only decides whether a measurement's order
        /// direction is vertical or horizontal.
        /// </summary>
        protected readonly ElementMeasurerGeneric _helper;
        protected readonly MeasurementManager _measurementManager;
        /// <summary>
        /// Collects every info absorbed into a priority info, across all groups and all Join calls
        /// on this instance. RemoveJoined reads it once the grouping pass is finished.
        /// </summary>
        private readonly List<MeasurementInfo> _joinedToRemoveFromAll
            = new List<MeasurementInfo>();

        #endregion

        public JoinSameRuleDifferentTabs(ElementMeasurerGeneric helper,MeasurementManager measurementManager) 
        {
            _measurementManager = measurementManager;
            _helper = helper;
        }


        #region Public Methods

        public void Join(SystemMeasurementInfo systemMeasure)
        {
            try
            {
                List<MeasurementInfo> numberSumAndAverageMeasures = new List<MeasurementInfo>();
                systemMeasure.MeasureInfos
                               .Where(info => info.JoinBetweenSameRuleTabsInfo != null)
                               .GroupBy(info => info.JoinBetweenSameRuleTabsInfo.RuleUid, x => x)
                               .ForEachExt(infoooo =>
                               {
                                   var verticaOfSameRuleDifferentTabsMeasurements = new List<MeasurementInfo>();
                                   var horizontalOfSameRuleDifferentTabsMeasurements = new List<MeasurementInfo>();
                               
                                   foreach (var info in infoooo)
                                   {
                                       // An info whose measurements all have zero segments, or
                                       // whose direction is neither vertical nor horizontal, goes
                                       // into neither list and takes no part in the merge.
                                       var fMeasurement = info.Measurements
                                                              .FirstOrDefault(m => m.TotalSegements > 0);
                                       if (fMeasurement != null)
                                           if (_helper.IsVertical(fMeasurement.OrderDirection))
                                               verticaOfSameRuleDifferentTabsMeasurements.Add(info);
                                           else if (_helper.IsHorizontal(fMeasurement.OrderDirection))
                                               horizontalOfSameRuleDifferentTabsMeasurements.Add(info);
                                   }
                                   // Orientations are merged separately, so a priority info only
                                   // absorbs infos of its own orientation within the same rule.
                                   Join(verticaOfSameRuleDifferentTabsMeasurements);
                                   Join(horizontalOfSameRuleDifferentTabsMeasurements);
                               });
                // Removal waits until all groups have been processed.
                RemoveJoined(systemMeasure);
            }
            catch { }
        }
        /// <summary>
        /// Feeds all of the info's measurements to a MeasurementsJoiner as one group and replaces
        /// the list with the joined result. Subclasses may override this.
        /// </summary>
        protected virtual void Join(MeasurementInfo measurementInfo)
        {
            MeasurementsJoiner measurementsJoiner = new MeasurementsJoiner();
            measurementsJoiner.AddGroup(measurementInfo.Measurements);
            measurementInfo.Measurements = measurementsJoiner.GetJoined().ToList();
        }
        #endregion

        #region Private Methods

        private void RemoveJoined(SystemMeasurementInfo systemMeasure)
        {
            try
            {
                // Each queued info is removed by a separate Remove call. The catch below silently
                // ends the loop on the first exception.
                foreach (var m in _joinedToRemoveFromAll)
                    systemMeasure.MeasureInfos.Remove(m);
            }
            catch { }
        }

        /// <summary>
        /// Needs at least two infos and one with priority "0"; otherwise nothing changes. Example:
        /// A("0"), B("5"), C("5") gives A the measurables and measurements of B and C, queues B and
        /// C for removal, then re-joins A. A second "0" info is neither target nor absorbed.
        /// </summary>
        private void Join(List<MeasurementInfo> sameRuleDifferentTabsVerticalDimensions)
        {
            try
            {
                if (sameRuleDifferentTabsVerticalDimensions.Count > 1)
                {

                    var priority = sameRuleDifferentTabsVerticalDimensions.FirstOrDefault(x => x.JoinBetweenSameRuleTabsInfo.Priority == "0");
                    if (priority != null)
                    {
                        sameRuleDifferentTabsVerticalDimensions
                            .Where(x => x.JoinBetweenSameRuleTabsInfo.Priority != "0")
                            .ForEachExt(x =>
                            {
                                priority.Measurables.AddRange(x.Measurables);
                                priority.Measurements.AddRange(x.Measurements);
                                priority.JoinMeasuresBetweenSameRuleDifferentTabs = true;
                                _joinedToRemoveFromAll.Add(x);
                            });
                        // The flag is set only inside the loop, so with nothing absorbed the
                        // priority info's measurements are left as they were.
                        if (priority.JoinMeasuresBetweenSameRuleDifferentTabs)
                            Join(priority);
                    }
                }
            }
            catch { }
        }
        #endregion
    }
}
