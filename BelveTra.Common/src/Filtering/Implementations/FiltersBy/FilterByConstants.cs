/*
 * Holds a shared Guid string in a static, publicly assignable field.
 */
namespace BelveTra.Common.Filtering.Implementations.FiltersBy
{
    public static class FilterByConstants
    {
        public static string EmptyFilterByGuid = "3B4F5008-E173-4FDD-9692-78D87FF0E2C5";
    }
}
