using Autodesk.Revit.DB;

using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.BimCore.Services.ElementIdProviders;
using BelveTra.BimCore.Services.ElementProviders;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Utilities.Comparers;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;

namespace BelveTra.BimCore.Services.Parameters
{
  /// <summary>
  /// Lists the distinct parameters found on the elements of the requested categories. Elements come
  /// from a category collector over every document in the container and are reduced to one element
  /// per category/family/assembly/group key. The lazy info provider builds a ParamInfo for each
  /// parameter found through the instance, type and family parameter providers. The results are
  /// deduplicated by key and returned as a list sorted by name, or null when the collector returns
  /// null.
  /// </summary>
  public class ParamInfosByCategoriesProvider : IParamInfosByCategoriesProvider
  {
    #region Private Fields
    private readonly DocumentContainer _docH;
    private readonly IIBimElementsByCategoriesProvider _elementsCollectorByCategories;
    private readonly IParamInfoProvider _paramInfoProvider;
    private readonly IElementParametersProvider _instanceParametersProvider;
    private readonly IElementParametersProvider _typeParametersProvider;
    private readonly IElementParametersProvider _familyParametersProvider;
    /// <summary>
    /// Passed on to the lazy info provider so instance shared parameters can be kept apart from
    /// other instance parameters.
    /// </summary>
    private readonly bool _separateSharedParametersFromInstance;
    #endregion Private Fields
    #region Constructors
    /// <summary>
    /// The collector filter provider and the element filter go only to the category collector. The
    /// instance and type parameter providers fall back to the default implementations when null,
    /// while the family provider is always the default.
    /// </summary>
    public ParamInfosByCategoriesProvider(DocumentContainer docH,
                              IValueProvider<List<BuiltInCategory>, ElementFilter> collectorFilterProvider
                              , IFilter<Element> multiElementsFilter
                              , IElementParametersProvider instanceParametersProvider = null
                              , IElementParametersProvider typeParametersProvider = null
                              , bool separateSharedParametersFromInstance = false)
    {
      _docH = docH;
      // ParamInfos are built against the container's main document, while elements come from all
      // of its documents.
      _paramInfoProvider = new ParamInfoProvider(_docH.Doc, new ParameterValueProviderFactory(), new ParameterValueEqaulityComparerFactory());
      _instanceParametersProvider = instanceParametersProvider ?? new ElementInstanceParametersProvider();
      _typeParametersProvider = typeParametersProvider ?? new ElementTypeParametersProvider();
      _familyParametersProvider = new FamilyParametersProvider();
      _elementsCollectorByCategories = new ElementsProviderByCategories(docH.AllDocumentsInfo, collectorFilterProvider, multiElementsFilter);
      _separateSharedParametersFromInstance = separateSharedParametersFromInstance;
    }
    #endregion Constructors

    #region Public methods
    public IEnumerable<ParamInfo> Provide(List<BuiltInCategory> categories)
    {
      IEnumerable<IBimElement> items = _elementsCollectorByCategories.Provide(categories);
      if (items != null)
      {
        // Elements that share a key from CategoryFamilyAssemblyGroupGuidProvider usually have the
        // same parameters, so only one per key is inspected, which cuts the parameter reads.
        CategoryFamilyAssemblyGroupGuidProvider elementGuidProvider = new CategoryFamilyAssemblyGroupGuidProvider();
        var elements = items.DistinctByExt(x => elementGuidProvider.Provide(x))?.ToList();
        ElementsParametersInfoProviderLazy pInfoProvider = new ElementsParametersInfoProviderLazy(_paramInfoProvider
          , _instanceParametersProvider
          , _typeParametersProvider
          , _familyParametersProvider
          , false
          , _separateSharedParametersFromInstance);

        IEnumerable<ParamInfo> paramInfos = pInfoProvider.Provide(elements);
        // Parameters seen on several elements produce ParamInfos with equal Guid keys, and only
        // one of each is kept.
        IEnumerable<ParamInfo> distinctParamInfos = paramInfos.DistinctByExt(x => x.Guid);
        // The alphanumeric comparer sorts embedded numbers by value, so "Level 2" comes before
        // "Level 10". The result is a materialized list, so the lazy provider runs only once.
        return distinctParamInfos.OrderBy(x => x.Name, new AlphanumComparatorIvariantCultureInfo<string>())?.ToList();
      }
      // Null, not an empty list, signals that the collector returned no element set, so callers
      // must check for null.
      return null;
    }
    #endregion
  }
}
