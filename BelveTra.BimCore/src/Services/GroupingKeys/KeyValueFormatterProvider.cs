/*
 * Chooses the formatter for a parameter's grouping key values from the parameter's Revit storage
 * type. Double-stored parameters get a rounding provider; every other case gets an empty provider.
 */
using Autodesk.Revit.DB;

using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.BimCore.Services.GroupingKeys
{
  public class KeyValueFormatterProvider : IValueProvider<ParamInfo, IValueProvider<object, object>>
  {
    public IValueProvider<object, object> Provide(ParamInfo paramInfo)
    {
      // A null paramInfo or null P makes the comparison false, so such input falls through to the
      // empty provider.
      if (paramInfo?.P?.StorageType == Autodesk.Revit.DB.StorageType.Double)
      {
        return new DoubleRoundingValueProvider(4);
      }
      return new GenericEmptyValueProvider<object>();
    }
  }
}
