using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Interfaces
{
    /// <summary>
    /// Provides a key that is the same for elements that count as one.
    /// </summary>
    public interface IElementUniqueGuidProvider : IValueProvider<Element, string>
    {
    }
}
