/*
 * Element parameters provider that yields no parameters for any element, usable where a source
 * should contribute nothing.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.Parameters;

public class EmptyElementParametersProvider : IElementParametersProvider
{
    public IEnumerable<Parameter> Provide(Element item)
    {
        yield break;
    }
}
