namespace BelveTra.Common.Filtering.Model
{
    /// <summary>
    /// How a filter joins the next one.
    /// </summary>
    public enum FilterBooleanOperation
    {
        And,
        Or
    }
}
