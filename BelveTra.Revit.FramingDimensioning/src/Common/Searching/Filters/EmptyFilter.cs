namespace BelveTra.Revit.FramingDimensioning.Common.Searching.Filters
{
    /// <summary>
    /// Lets every value pass; given for an empty criterion.
    /// </summary>
    public class EmptyFilter : IFilter
    {
        public bool Belongs(object value)
        {
            return true;
        }
    }
}
