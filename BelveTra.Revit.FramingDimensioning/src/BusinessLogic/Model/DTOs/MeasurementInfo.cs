/*
 * Carries everything needed to dimension one rule's set of elements, and holds the result. That
 * includes the measurable elements with their faces and the measure of the whole system. It also
 * holds the strategies for choosing and joining measurements, the element comparer, the dimension
 * and tag types, and the text note settings. The rest are placement sides, flags for joining,
 * totals and flipping, and the rule's uid, category and group. The constructor copies the
 * measurables into its own list and starts Measurements as an empty list. Properties with public
 * setters can be changed later; the others are fixed once built.
 */
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination.JoinBetweenTabs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class MeasurementInfo
    {
        /// <summary>
        /// Debug purpose only. Specifies nearest element for this dimension
        /// </summary>
        public BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement.NearElementMeasureInfo Nearest { get; set; }
        
        public MeasurementInfo(
            IEnumerable<ElementWithFaceMeasure> measurables,
            ElementMeasureBase wholeSystem,
            IMeasurementStrategy measurementStrategy,
            IMeasurementJoinStrategy measurementJoinStrategy,
            IEqualityComparer<Element> elementEqualityComparer,
            DimensionType dimensionType,
            SplitDimensionOnEqualitySettings splitSettings,
            FamilySymbol tagType,
            TextNoteText textNoteText,
            MainTextNoteSettings mainTextNoteSettings,
            HorizontalDirection horizontalSide,
            VerticalDirection verticalSide,
            bool joinMeasures,
            bool includeToTotals,
            ElementViewType elementPositionInView,
            bool onlyMeasureTwoReferencesClosestToStartEnd,
            AddTotalMeasurementMode addTotalMeasurementsMode,
            IncludeToMeasureSettings includeToMeasureSettings,
            string ruleUid,
            int ruleCategory,
            int ruleGroupId,
            bool flipDimension
        )
        {
            // ToList enumerates the argument once into a new list, so later changes to the
            // caller's collection do not reach Measurables; a null argument throws here.
            Measurables = measurables.ToList();
            WholeSystem = wholeSystem;
            DimensionType = dimensionType;
            SplitSettings = splitSettings;
            TagType = tagType;
            TextNoteText = textNoteText;
            MainTextNoteSettings = mainTextNoteSettings;
            HorizontalSide = horizontalSide;
            VerticalSide = verticalSide;
            MeasurementStrategy = measurementStrategy;
            MeasurementJoinStrategy = measurementJoinStrategy;
            ElementEqualityComparer = elementEqualityComparer;
            JoinMeasures = joinMeasures;
            IncludeToTotals = includeToTotals;
            ElementPositionInView = elementPositionInView;
            OnlyMeasureTwoReferencesClosestToStartEnd = onlyMeasureTwoReferencesClosestToStartEnd;
            AddTotalMeasurementsMode = addTotalMeasurementsMode;
            FlipDimension = flipDimension;
            IncludeToMeasureSettings = includeToMeasureSettings;
            // Created empty here rather than taken as an argument, so the list is never null right
            // after construction.
            Measurements = new List<Measurement>();
            RuleUid = ruleUid;
            RuleCategory = ruleCategory;
            RuleGroupId = ruleGroupId;
        }
        /// <summary>
        /// RuleUid, RuleCategory and RuleGroupId come straight from the constructor and tie this
        /// info to the rule it was built for.
        /// </summary>
        public int RuleCategory { get; set; }
        public int RuleGroupId { get; set; }
        public string RuleUid { get; set; }
        public ElementViewType ElementPositionInView { get; set; }
        public List<Measurement> Measurements { get; set; }
        public string DimensionTypeId { get; private set; }
        public List<ElementWithFaceMeasure> Measurables { get; private set; }
        public ElementMeasureBase WholeSystem { get; private set; }
        public DimensionType DimensionType { get; private set; }
        public SplitDimensionOnEqualitySettings SplitSettings { get; set; }
        public FamilySymbol TagType { get; private set; }
        public TextNoteText TextNoteText { get; private set; }
        public MainTextNoteSettings MainTextNoteSettings { get; private set; }
        public HorizontalDirection HorizontalSide { get; private set; }
        public VerticalDirection VerticalSide { get; private set; }
        public IMeasurementStrategy MeasurementStrategy { get; private set; }
        public IMeasurementJoinStrategy MeasurementJoinStrategy { get; private set; }
        public IEqualityComparer<Element> ElementEqualityComparer { get; private set; }
        public bool JoinMeasures { get; private set; }
        /// <summary>
        /// Not a constructor argument: it stays false until set and is separate from JoinMeasures,
        /// which is fixed at construction.
        /// </summary>
        public bool JoinMeasuresBetweenSameRuleDifferentTabs { get; set; }
        public bool IncludeToTotals { get; private set; }
        public IncludeToMeasureSettings IncludeToMeasureSettings { get; set; }
        public bool OnlyMeasureTwoReferencesClosestToStartEnd { get; set; }
        public AddTotalMeasurementMode AddTotalMeasurementsMode { get; set; }
        public bool FlipDimension { get; set; }
        /// <summary>
        /// Also not a constructor argument, so it is null until assigned.
        /// </summary>
        public JoinMeasurementsBetweenSameRuleTabsInfo JoinBetweenSameRuleTabsInfo { get; set; }
    }
}
