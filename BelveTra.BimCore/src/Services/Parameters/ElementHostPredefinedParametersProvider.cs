/*
 * Supplies predefined host parameters; it yields exactly one null item, which the lazy parameter
 * info provider skips.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.Parameters;

public class ElementHostPredefinedParametersProvider : IPredefinedParametersProvider
{
    public IEnumerable<ParamInfo> Provide()
    {
        yield return null;
    }
}
