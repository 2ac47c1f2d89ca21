/*
 * Provides calculated parameter infos for an element instance; for any element it returns an empty
 * sequence, so nothing is added.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.Parameters;

public class ElementInstanceCalculatedParametersProvider : IValueProvider<Element, IEnumerable<ParamInfo>>
{
    public IEnumerable<ParamInfo> Provide(Element item) => Enumerable.Empty<ParamInfo>();
}
