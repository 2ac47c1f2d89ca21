using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations.ElementUniqueIds
{
    /// <summary>
    /// Provides a key that is the same for elements that count as one.
    /// </summary>
    public interface IElementUniqueGuidProvider : IValueProvider<Element, string>
    {
    }
}
