using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.ElementProviders
{
    /// <summary>
    /// Elements of the host and linked documents.
    /// </summary>
    public interface IIBimElementsProvider : IProvider<IEnumerable<IBimElement>>
    {
    }

    /// <summary>
    /// Elements of the host and linked documents that belong to the given categories.
    /// </summary>
    public interface IIBimElementsByCategoriesProvider : IValueProvider<List<BuiltInCategory>, IEnumerable<IBimElement>>
    {
    }
}
