/*
 * Builds and caches, for each model category in the document, the parameter filters available for
 * elements of that category. The first read of CachedParametersByCategory runs Init. Init takes
 * the document's model categories minus a fixed exclusion list and collects filters for each
 * category separately through AvailableFiltersByParamInfoFromCategoriesProvider. Each list is then
 * sorted by name and cleared of entries named like the empty filter. Get and Get(id) return
 * nothing, so per-category data is reached through GetForCatagory or the dictionary.
 */
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Providers.ParameterProviders;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class SmartDimensionsAvailableParametersProvider : ISmartDimensionsAvailableParameterFilters
    {
        private Document _doc;

        /// <summary>
        /// Null means not built. Init assigns a new dictionary before any other work, so after a
        /// failure it stays non-null, keeps the categories finished before the exception, and is
        /// not rebuilt.
        /// </summary>
        private Dictionary<int, List<IFilterBy<Element, Parameter, object>>> _cachedParametersByCategory = null;
        public Dictionary<int, List<IFilterBy<Element, Parameter, object>>> CachedParametersByCategory
        {
            get
            {
                if (_cachedParametersByCategory == null)
                {
                    Init();
                }
                return _cachedParametersByCategory;
            }
        }

        public SmartDimensionsAvailableParametersProvider(Document doc,
            ISharedParameterProvider sharedParameterProvider)
        {
            _doc = doc;
        }

        private void Init()
        {
            try
            {
                // Assigned first so the second try block always has a dictionary to work on, even
                // if creating the UIApplication throws.
                _cachedParametersByCategory = new Dictionary<int, List<IFilterBy<Element, Parameter, object>>>();
                // One DocumentContainer, wrapping a UIApplication made from the document's
                // Application, is shared by every category in the loop.
                var dh = new DocumentContainer(new UIApplication(_doc.Application));

                foreach (BuiltInCategory bic in GetSmartDimensionsSupportedCategories())
                {
                    var collectInstanceParameters = true;
                    // One call per category, so each list holds only that category's parameters;
                    // the key is the enum value cast to int.
                    _cachedParametersByCategory[(int)bic] = CollectFrameElementAvailableFilters(dh,
                        new List<BuiltInCategory>() { bic }, collectInstanceParameters);
                }
            }
            catch { }

            // A separate try, so sorting and cleanup still run over whatever the first block
            // collected before it failed.
            try
            {
                var emptyFilterName = new EmptyFilterBy<Element, Parameter>().Name;

                // The keys are copied first so the loop does not enumerate the dictionary while
                // its entries are reassigned.
                foreach (var k in _cachedParametersByCategory.Keys.ToList())
                {
                    _cachedParametersByCategory[k] = _cachedParametersByCategory[k].OrderBy(x => x.Name).ToList();
                    // Removal compares by Name against a fresh EmptyFilterBy, so any filter with
                    // that same name is dropped too.
                    _cachedParametersByCategory[k].RemoveAll(x => x.Name == emptyFilterName);
                }
            }
            catch { }
        }

        public static SmartDimensionsAvailableParametersProvider Create(Document doc)
        {
            // Builds the default shared parameter provider from the same document.
            return Create(doc, new DocumentSharedParameterProvider(
                            new QuickProvider<Document>(doc)));
        }
        public static SmartDimensionsAvailableParametersProvider Create(Document doc, ISharedParameterProvider sharedParameterProvider)
        {
            return new SmartDimensionsAvailableParametersProvider(doc, sharedParameterProvider);
        }

        public List<IFilterBy<Element, Parameter, object>> Get()
        {
            // Returns a new empty list on each call.
            return new List<IFilterBy<Element, Parameter, object>>();
        }

        public CollectionExtensions.Maybe<IFilterBy<Element, Parameter, object>> Get(string id)
        {
            return CollectionExtensions.Maybe<IFilterBy<Element, Parameter, object>>.None();
        }

        public List<IFilterBy<Element, Parameter, object>> GetForCatagory(int categoryId)
        {
            // Reading the property runs Init on first use; a null dictionary is treated as a
            // missing key. The list returned is the cached one, not a copy, so changes by the
            // caller alter the cache.
            if (CachedParametersByCategory?.ContainsKey(categoryId) ?? false)
            {
                return CachedParametersByCategory[categoryId];
            }
            return new List<IFilterBy<Element, Parameter, object>>();
        }

        public static List<IFilterBy<Element, Parameter, object>> CollectFrameElementAvailableFilters(DocumentContainer docH,
            List<BuiltInCategory> parametersOfElementCategories, bool collectInstanceParameters)
        {
            // Elements are gathered through CategoryNotTypeElementsFilterProvider with an inverted
            // DirectShape class filter, which excludes DirectShape elements. No extra element
            // filter is applied, and the final true keeps shared parameters apart from instance
            // ones.
            var provider = new AvailableFiltersByParamInfoFromCategoriesProvider(docH,
                new BimCore.Services.ElementFilterProviders.CategoryNotTypeElementsFilterProvider(false,
                new ElementClassFilter(typeof(DirectShape), true)), new EmptyFilter<Element>(),
                collectInstanceParameters, true);


            List<IFilterBy<Element, Parameter, object>> availableFilters =
                provider.Provide(parametersOfElementCategories);

            return availableFilters;
        }

        private IEnumerable<BuiltInCategory> GetSmartDimensionsSupportedCategories()
        {
            IEnumerable<BuiltInCategory> _categories = _doc.GetAllModelCategoriesApi();
            // A category passes only if it matches none of the listed values, given either as
            // named categories or as raw numbers.
            _categories = _categories.Where(bic =>
                (int)bic != (int)BuiltInCategory.OST_Materials &&
                (int)bic != (int)BuiltInCategory.OST_Sheets &&
                (int)bic != (int)BuiltInCategory.OST_Views &&
                (int)bic != (int)BuiltInCategory.OST_RvtLinks &&
                (int)bic != -2001180 &&
                (int)bic != (int)BuiltInCategory.OST_Site &&
                (int)bic != -2001100 &&
                (int)bic != -2008075 &&
                (int)bic != -2008039 &&
                (int)bic != (int)BuiltInCategory.OST_Topography &&
                (int)bic != -2000267 &&
                (int)bic != -2009003 &&
                (int)bic != -2006134 &&
                (int)bic != -2001220 &&
                (int)bic != -2009009 &&
                (int)bic != -2009013 &&
                (int)bic != -2000983 &&
                (int)bic != -2006135 &&
                (int)bic != -2006130 &&
                (int)bic != -2006137 &&
                (int)bic != -2009060 &&
                (int)bic != -2006138 &&
                (int)bic != -2001010 &&
                (int)bic != -2001009 &&
                (int)bic != -2008077 &&
                (int)bic != (int)BuiltInCategory.OST_Areas &&
                (int)bic != (int)BuiltInCategory.OST_Mass &&
                (int)bic != (int)BuiltInCategory.OST_Planting &&
                (int)bic != -2008081 &&
                (int)bic != -2008212 &&
                (int)bic != (int)BuiltInCategory.OST_ProjectInformation &&
                (int)bic != -2008015 &&
                (int)bic != -2000126 &&
                (int)bic != -2008124 &&
                (int)bic != -2001327 &&
                (int)bic != (int)BuiltInCategory.OST_MEPSpaces && !((int)bic == -2006138));
            // Where is lazy, so the exclusion test runs when Init enumerates the result.
            return _categories;
        }
    }
}
