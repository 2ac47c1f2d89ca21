namespace BelveTra.Revit.FramingDimensioning.Common.Searching.Filters
{
    /// <summary>
    /// Criterion on one value (a parameter value of an element), made by an IFilterProvider.
    /// </summary>
    public interface IFilter
    {
        bool Belongs(object value);
    }
}
