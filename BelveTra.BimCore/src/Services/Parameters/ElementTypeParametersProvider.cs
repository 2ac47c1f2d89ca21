/*
 * Lists the Revit parameters to show for a type element: the family name and type name built-ins
 * first when present, then the type's ordered parameters that carry a storage type. Nothing runs
 * until the sequence is enumerated.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.Parameters;

public class ElementTypeParametersProvider : IElementParametersProvider
{
    public IEnumerable<Parameter> Provide(Element item)
    {
        var ALL_MODEL_FAMILY_NAME = ElementUtils.ParameterUtilsAc.GetParameter(item, BuiltInParameter.ALL_MODEL_FAMILY_NAME); // семейство этого типа
        if (ALL_MODEL_FAMILY_NAME != null)
            yield return ALL_MODEL_FAMILY_NAME;

        var ALL_MODEL_TYPE_NAME = ElementUtils.ParameterUtilsAc.GetParameter(item, BuiltInParameter.ALL_MODEL_TYPE_NAME); // тип этого экземпляра
        if (ALL_MODEL_TYPE_NAME != null)
            yield return ALL_MODEL_TYPE_NAME;

        foreach (Parameter p in item.GetOrderedParameters())
        {
            if (p.StorageType != StorageType.None)
                yield return p;
        }
    }
}
