/*
 * Defaults give a rule that measures both totals, the vertical total on the right and the
 * horizontal total on top, at base offset 1, with default opening and cut settings. CutsSettings
 * has its own BaseOffset of 1.5, separate from this rule's 1.
 */
using BelveTra.Common.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    /// <summary>
    /// Rule for dimensioning one element (a beam in a section); stored as one configuration file
    /// under its Name.
    /// </summary>
    public class ElementMeasureRule : IConfiguration
    {
        public string Name { get; set; } = "ElementMeasureRule";
        /// <summary>
        /// SingleElementMeasurerGeneric leaves the dimensioner's type null whenever this model or
        /// its Id is null.
        /// </summary>
        public DisplayModel DimensionType { get; set; } = new DisplayModel();
        public double BaseOffset { get; set; } = 1;
        public bool MeasureVerticalTotal { get; set; } = true;
        public bool MeasureHorizontalTotal { get; set; } = true;
        /// <summary>
        /// The sides cross over in type: a vertical total is placed left or right, a horizontal
        /// total top or bottom.
        /// </summary>
        public HorizontalDirection VerticalTotalDimensionSide { get; set; } = HorizontalDirection.Right;
        public VerticalDirection HorizontalTotalDimensionSide { get; set; } = VerticalDirection.Top;
        public OpeningSettings OpeningSettings { get; set; } = new OpeningSettings();
        public CutsSettings CutsSettings { get; set; } = new CutsSettings();
    }
}
