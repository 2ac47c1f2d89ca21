namespace BelveTra.Common.Filtering.Interfaces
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
