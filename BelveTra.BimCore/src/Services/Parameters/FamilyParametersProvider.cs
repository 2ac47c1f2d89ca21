/*
 * Lists family-level parameters for an element: only the structural material type built-in, and
 * only when the lookup returns it, so the result holds zero or one parameter.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.Parameters;

public class FamilyParametersProvider : IElementParametersProvider
{
    public IEnumerable<Parameter> Provide(Element item)
    {
        var FAMILY_STRUCT_MATERIAL_TYPE = ElementUtils.ParameterUtilsAc.GetParameter(item, BuiltInParameter.FAMILY_STRUCT_MATERIAL_TYPE);
        if (FAMILY_STRUCT_MATERIAL_TYPE != null)
            yield return FAMILY_STRUCT_MATERIAL_TYPE;
    }
}
