/*
 * Contract that builds an IFilter from an untyped criteria object.
 */
using BelveTra.Revit.FramingDimensioning.Common.Searching.Filters;

namespace BelveTra.Revit.FramingDimensioning.Common.Providers
{
    public interface IFilterProvider
    {
        IFilter Provide(object criteria);
    }
}
