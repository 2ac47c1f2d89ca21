namespace BelveTra.Global
{
    /// <summary>The outcome of reading a model's elements into a grid.</summary>
    public enum ElementsExtractResult
    {
        Success,
        NoData,
        UserCancel,
        ErrorOccure
    }
}
