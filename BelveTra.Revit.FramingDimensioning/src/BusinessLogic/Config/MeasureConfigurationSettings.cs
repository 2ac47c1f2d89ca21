using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Config
{
    /// <summary>
    /// Settings of a whole measure configuration, beside its rules.
    /// </summary>
    public class MeasureConfigurationSettings
    {
        public TotalMeasureDetails TotalMeasureDetails { get; set; } = new TotalMeasureDetails();
        public bool JoinSameDirectionDimensionsAcrossCategories { get; set; }
    }
}
