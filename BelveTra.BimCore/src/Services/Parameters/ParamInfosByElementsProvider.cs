using Autodesk.Revit.DB;

using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.BimCore.Services.ElementIdProviders;
using BelveTra.Common.ValueProviders;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Utilities.Comparers;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;

namespace BelveTra.BimCore.Services.Parameters
{
  /// <summary>
  /// Lists the distinct parameters found on a given set of BIM elements, using the same
  /// deduplicate-then-describe steps as the category-based provider but with fixed default
  /// parameter providers. Its result is a deferred query ordered first by ParameterSource and then
  /// by name.
  /// </summary>
  public class ParamInfosByElementsProvider : IValueProvider<IEnumerable<IBimElement>, IEnumerable<ParamInfo>>
  {
    #region Private Fields
    private DocumentContainer _docH;
    private IParamInfoProvider _paramInfoProvider;
    private IElementParametersProvider _instanceParametersProvider;
    private IElementParametersProvider _typeParametersProvider;
    private IElementParametersProvider _familyParametersProvider;
    #endregion Private Fields

    #region Constructors
    public ParamInfosByElementsProvider(DocumentContainer docH)
    {
      _docH = docH;
      _paramInfoProvider = new ParamInfoProvider(_docH.Doc, new ParameterValueProviderFactory(), new ParameterValueEqaulityComparerFactory());
      _instanceParametersProvider = new ElementInstanceParametersProvider();
      _typeParametersProvider = new ElementTypeParametersProvider();
      _familyParametersProvider = new FamilyParametersProvider();
    }
    #endregion Constructors

    #region IValueProvider
    public IEnumerable<ParamInfo> Provide(IEnumerable<IBimElement> items)
    {
      CategoryFamilyAssemblyGroupGuidProvider elementGuidProvider = new CategoryFamilyAssemblyGroupGuidProvider();
      // No null check is made on the input, and elements with the same
      // category/family/assembly/group key are inspected only once.
      var elements = items.DistinctByExt(x => elementGuidProvider.Provide(x))?.ToList();
      ElementsParametersInfoProviderLazy pInfoProvider = new ElementsParametersInfoProviderLazy(_paramInfoProvider
        , _instanceParametersProvider
        , _typeParametersProvider
        , _familyParametersProvider
        , false
        , false);

      // The sequence is not materialized, so each enumeration runs the lazy provider and the
      // deduplication again. Sorting by the integer value of Source groups parameters in
      // ParameterSource declaration order, with names sorted alphanumerically within each group.
      return pInfoProvider.Provide(elements)
        .DistinctByExt(x => x.Guid)
        .OrderBy(x => (int)x.Source)
        .ThenBy(x => x.Name, new AlphanumComparatorIvariantCultureInfo<string>());
    }
    #endregion IValueProvider
  }
}
