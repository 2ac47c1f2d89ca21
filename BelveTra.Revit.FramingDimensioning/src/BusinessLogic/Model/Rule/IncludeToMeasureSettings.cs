namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    /// <summary>
    /// Grids and levels that are added into the dimensions of a rule.
    /// </summary>
    public class IncludeToMeasureSettings
    {
        public bool IncludeGrids { get; set; }
        public bool IncludeLevels { get; set; }

        public bool HasIncludes()
        {
            return IncludeGrids || IncludeLevels;
        }
    }
}
