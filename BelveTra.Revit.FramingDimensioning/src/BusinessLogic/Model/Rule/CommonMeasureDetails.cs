/*
 * Every setting starts initialized, so a new instance has no null members. Filters and configs
 * start as fresh objects, both include enums start at All, measures are joined and included in the
 * total, and FlipDimension is the only flag that defaults to false.
 */
using BelveTra.Common.Model;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    /// <summary>
    /// Settings of a measure rule that hold for all its view tabs.
    /// </summary>
    public class CommonMeasureDetails
    {
        public DisplayModel DimensionType { get; set; } = new DisplayModel();
        public TypesFilter Filters { get; set; } = new TypesFilter();
        public FilterElementsConfig FilterElementsConfig { get; set; } = new FilterElementsConfig();
        public GroupingConfiguration GroupingConfig { get; set; } = new GroupingConfiguration();
        public NestedElementsConfig NestedElementsConfig { get; set; } = new NestedElementsConfig();
        public IncludeToMeasureSettings IncludeToMeasureSettings { get; set; } = new IncludeToMeasureSettings();
        public SplitDimensionOnEqualitySettings SplitSettings { get; set; } = new SplitDimensionOnEqualitySettings();
        public MeasureFrontBackElements SectionViewAdditionalFilter { get; set; } = MeasureFrontBackElements.All;
        public IncludeElementsForMeasure IncludeElements { get; set; } = IncludeElementsForMeasure.All;
        /// <summary>
        /// On by default, so measures are merged unless a rule turns this off.
        /// </summary>
        public bool JoinMeasures { get; set; } = true;
        public bool IncludeIntoTotal { get; set; } = true;
        public bool FlipDimension { get; set; }
    }
}
