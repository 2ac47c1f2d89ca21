/*
 * Serves parameter filters for smart dimensions. Three built-in filters (empty, family name, type
 * name) are made in the constructor. The full list is built lazily on first read of
 * AllAvailableFilters from the built-ins, the provider's Get results and every category's cached
 * filters sorted by name. Lookup by id matches on Guid. GetForCatagory puts the built-ins in front
 * of the provider's list for one category.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class AvailableParameterFiltersRepository : IGetRepositoryWithCategory<IFilterBy<Element, Parameter, object>>,
        IGetRepositoryWithMaybe<IFilterBy<Element, Parameter, object>>,
        IGetRepositoryWithId<IFilterBy<Element, Parameter, object>>
    {
        private readonly ISmartDimensionsAvailableParameterFilters _parametersProvider;

        /// <summary>
        /// Null means not yet built; the AllAvailableFilters getter builds it, and assigning null
        /// through the setter makes the next read rebuild it.
        /// </summary>
        private List<IFilterBy<Element, Parameter, object>> _allAvailableFilters = null;
        private readonly List<IFilterBy<Element, Parameter, object>> _builtInFilters = new List<IFilterBy<Element, Parameter, object>>();
        private Document _doc;
        public AvailableParameterFiltersRepository(ISmartDimensionsAvailableParameterFilters parametersProvider,
            Document doc)
        {
            _doc = doc;
            _parametersProvider = parametersProvider;
            // The built-ins must exist before InitAllAvailable copies them and before
            // GetForCatagory prepends them.
            Initialize();
        }

        /// <summary>
        /// Replaced in InitAllAvailable by the provider's dictionary reference, so it then shares
        /// entries with the provider.
        /// </summary>
        private Dictionary<int, List<IFilterBy<Element, Parameter, object>>> _cachedParametersByCategory = new
            Dictionary<int, List<IFilterBy<Element, Parameter, object>>>();
        public List<IFilterBy<Element, Parameter, object>> BuiltInFilters => _builtInFilters;

        public List<IFilterBy<Element, Parameter, object>> AllAvailableFilters
        {
            get
            {
                if (_allAvailableFilters == null)
                {
                    InitAllAvailable();
                }
                return _allAvailableFilters;
            }
            set => _allAvailableFilters = value;
        }

        private void Initialize()
        {
            InitBuiltin();
        }

        private void InitBuiltin()
        {
            var familyNameFilter = ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ELEM_FAMILY_PARAM, _doc,
                StorageType.String, null, false);
            // The factory's value provider is replaced so the filter reads the family name through
            // FamilyNameProvider.
            familyNameFilter.ValueProvider = new FamilyNameProvider();
            var typeNameFilter = ElementFilterByFactory.GetBuiltinParameterFilter(BuiltInParameter.ELEM_TYPE_PARAM, _doc,
                StorageType.String, null, false);
            typeNameFilter.ValueProvider = new TypeNameProvider();

            // This order (empty, family name, type name) is the head of every list that Get and
            // GetForCatagory return.
            _builtInFilters.Add(new EmptyFilterBy<Element, Parameter>());
            _builtInFilters.Add(familyNameFilter);
            _builtInFilters.Add(typeNameFilter);
        }

        private void InitAllAvailable()
        {
            _allAvailableFilters = new List<IFilterBy<Element, Parameter, object>>();
            // Result order is built-ins, then the provider's Get results, then all category
            // filters sorted by Name.
            _allAvailableFilters.AddRange(_builtInFilters);
            _allAvailableFilters.AddRange(_parametersProvider.Get());

            _cachedParametersByCategory = _parametersProvider.CachedParametersByCategory;

            // Flattens every category's list without removing duplicates, so a filter held under
            // two categories appears twice.
            var categoryFilters = _cachedParametersByCategory.Values.SelectMany(x => x).ToList();
            _allAvailableFilters.AddRange(categoryFilters.OrderBy(x => x.Name));
        }

        public List<IFilterBy<Element, Parameter, object>> Get()
        {
            // A new list each call, so callers can add or remove items without changing the cached
            // list; the filter objects themselves are shared.
            return AllAvailableFilters.ToList();
        }
        public Maybe<IFilterBy<Element, Parameter, object>> Get(string id)
        {
            // Returns the first filter whose Guid equals id; a null id throws at id.ToString().
            var f = AllAvailableFilters?.Find(x => x.Guid == id.ToString());
            if (f != null)
            {
                return Maybe<IFilterBy<Element, Parameter, object>>.Some(f);
            }
            return Maybe<IFilterBy<Element, Parameter, object>>.None();
        }

        public List<IFilterBy<Element, Parameter, object>> GetForCatagory(int categoryId)
        {
            // TryGetValue leaves the list null for an unknown category; it is swapped for an empty
            // list, so such a category yields only the three built-ins.
            _parametersProvider.CachedParametersByCategory.TryGetValue(categoryId, out var a);
            if (a == null)
            {
                a = new List<IFilterBy<Element, Parameter, object>>();
            }
            return _builtInFilters.Concat(a).ToList();
        }
        public Dictionary<int, List<IFilterBy<Element, Parameter, object>>> GetCachedParametersByCategory()
        {
            // Returns the provider's dictionary directly, which triggers the provider's lazy build
            // on first use.
            return _parametersProvider.CachedParametersByCategory;
        }
    }
}
