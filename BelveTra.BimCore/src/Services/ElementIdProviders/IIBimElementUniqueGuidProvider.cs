using BelveTra.BimCore.Models.BimElement;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.ElementIdProviders
{
    /// <summary>
    /// A key shared by elements that count as the same kind (e.g. the same category, family and type).
    /// </summary>
    public interface IIBimElementUniqueGuidProvider : IValueProvider<IBimElement, string>
    {
    }
}
