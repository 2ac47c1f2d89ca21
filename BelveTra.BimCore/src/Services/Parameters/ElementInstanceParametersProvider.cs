/*
 * Lists the Revit parameters to show for an element instance. It lazily yields three built-in
 * parameters first (element id, family-and-type, category), each only when the lookup returns
 * non-null. It then yields every ordered parameter of the element whose storage type is not None,
 * which drops parameters that hold no value.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.Parameters;

public class ElementInstanceParametersProvider : IElementParametersProvider
{
    public IEnumerable<Parameter> Provide(Element item)
    {
        var ID_PARAM = ElementUtils.ParameterUtilsAc.GetParameter(item, BuiltInParameter.ID_PARAM);
        if (ID_PARAM != null)
            yield return ID_PARAM;

        var ELEM_FAMILY_AND_TYPE_PARAM = ElementUtils.ParameterUtilsAc.GetParameter(item, BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
        if (ELEM_FAMILY_AND_TYPE_PARAM != null)
            yield return ELEM_FAMILY_AND_TYPE_PARAM;

        var ELEM_CATEGORY_PARAM = ElementUtils.ParameterUtilsAc.GetParameter(item, BuiltInParameter.ELEM_CATEGORY_PARAM);
        if (ELEM_CATEGORY_PARAM != null)
            yield return ELEM_CATEGORY_PARAM;

        foreach (Parameter p in item.GetOrderedParameters())
        {
            if (p.StorageType != StorageType.None)
                yield return p;
        }
    }
}
