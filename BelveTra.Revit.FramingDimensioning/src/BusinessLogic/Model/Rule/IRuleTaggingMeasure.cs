namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    /// <summary>
    /// A rule for one category, or for one element group when Category is -1.
    /// </summary>
    public interface IRuleTaggingMeasure
    {
        string Name { get; }
        int Category { get; set; }
        int GroupId { get; set; }
    }
}
