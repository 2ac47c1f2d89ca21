/*
 * Chooses an equality comparer for a Revit parameter's value from its storage type. Double and
 * Integer both use the double comparer, ElementId uses an id comparer and String uses a string
 * comparer. A null parameter, or any other storage type, keeps the empty comparer.
 */
using Autodesk.Revit.DB;

using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.DoubleComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Repository.Data.Factory.Interfaces;

namespace BelveTra.BimCore.Services.Parameters
{
  public class ParameterValueEqaulityComparerFactory : IFactory<ICriteriaComparer<Element, Parameter, object>, Parameter>
  {
    public ICriteriaComparer<Element, Parameter, object> Construct(Parameter p)
    {
      // The cast to the interface lets the switch below assign any comparer type to the same
      // variable, and the empty comparer is the result when no case matches.
      var criteriaComparer = (ICriteriaComparer<Element, Parameter, object>)new EmptyCriteriaComparer<Element, Parameter>();
      if (p is not null)
      {
        switch (p.StorageType)
        {
          case StorageType.Double:
            {
              criteriaComparer = new IsDoubleEqual<Element, Parameter>();
              break;
            }
          case StorageType.Integer:
            {
              // Integer values are compared with the same double comparer as Double values.
              criteriaComparer = new IsDoubleEqual<Element, Parameter>();
              break;
            }
          case StorageType.ElementId:
            {
              // Unlike the other cases, this comparer is not generic over Element and Parameter.
              criteriaComparer = new IsEqualByElementIdByParamValueProvider();
              break;
            }
          case StorageType.String:
            {
              criteriaComparer = new IsStringEqual<Element, Parameter>();
              break;
            }
        }
      }

      return criteriaComparer;
    }
  }
}
