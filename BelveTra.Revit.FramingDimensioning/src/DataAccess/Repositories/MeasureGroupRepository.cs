/*
 * Supplies the measure-group choices for dimensioning: a fixed list of built-in element comparers
 * plus one comparer per parameter, grouped by category id. The built-ins are made in the
 * constructor. Parameter models are built lazily from the injected parameter source, either for
 * all its cached categories at once in Initalize or for one category on demand in GetForCatagory.
 * Both paths write to the same per-category cache and flat list, and each skips a category that is
 * already cached, so no model is built twice. Each lookup exists in two forms: one returns the
 * full comparer model, the other a projection of id, name and category set.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.Common.Model;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;

namespace BelveTra.Revit.FramingDimensioning.DataAccess.Repositories
{
    public class MeasureGroupRepository : IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>>
        , IGetRepositoryWithCategoryAndId<DisplayModel<HashSet<int>>>
    {
        /// <summary>
        /// Source of parameter definitions; both its whole category cache (read once by Initalize)
        /// and its per-category query are used.
        /// </summary>
        private readonly ISmartDimensionsAvailableParameterFilters _parametersRepository;
        private readonly HashSet<int> _emptyCategorySet;

        /// <summary>
        /// Category id to the parameter models built for it; an entry exists only if at least one
        /// model was built for that category.
        /// </summary>
        private Dictionary<int, List<DisplayModel<ElementComparerModel>>> _cachedParametersByCategory = new Dictionary<int, List<DisplayModel<ElementComparerModel>>>();
        private List<DisplayModel<ElementComparerModel>> _builtInModels = new List<DisplayModel<ElementComparerModel>>();
        /// <summary>
        /// Every parameter model built so far, in build order; Initalize appends it after the
        /// built-ins to form _allModels.
        /// </summary>
        private List<DisplayModel<ElementComparerModel>> _allParameterModels = new List<DisplayModel<ElementComparerModel>>();

        /// <summary>
        /// Null until Initalize first runs. After that it is a fixed snapshot, so models that
        /// GetForCatagory adds later reach the cache and the explicit Get(id), but not Get() or the
        /// public Get(id).
        /// </summary>
        private List<DisplayModel<ElementComparerModel>> _allModels = null;

        public MeasureGroupRepository(ISmartDimensionsAvailableParameterFilters parametersRepository)
        {
            _parametersRepository = parametersRepository;
            // One set instance, holding only -1, is shared as the category set of every built-in
            // model.
            _emptyCategorySet = new HashSet<int> { -1 };
            // Built-ins are ready at construction, so GetForCatagory can return them without
            // Initalize having run.
            InitalizeBuiltin();
        }

        private Dictionary<int, List<DisplayModel<ElementComparerModel>>> CachedParametersByCategory
        {
            get => _cachedParametersByCategory;
            set => _cachedParametersByCategory = value;
        }

        private void Initalize()
        {
            if (_allModels == null)
            {

                foreach (var paramsEntry in _parametersRepository.CachedParametersByCategory)
                {
                    var categoryId = paramsEntry.Key;
                    // Categories already filled by an earlier GetForCatagory call are skipped,
                    // because their models are already in _allParameterModels and would otherwise
                    // appear twice.
                    if (_cachedParametersByCategory.ContainsKey(categoryId))
                    {
                        continue;
                    }
                    foreach (var parameter in paramsEntry.Value)
                    {
                        var equalityComparer = new ElementEqualityComparerParameterValueProvider(parameter.ValueProvider);
                        var model = new ElementComparerModel(new HashSet<int> { categoryId }, equalityComparer);
                        var modelFilter = DisplayModel.Create(parameter.Guid, parameter.Name, model);
                        _allParameterModels.Add(modelFilter);
                        // The first parameter of a category creates its list and later ones append
                        // to it.
                        if (_cachedParametersByCategory.ContainsKey(categoryId))
                        {
                            _cachedParametersByCategory[categoryId].Add(modelFilter);
                        }
                        else
                        {
                            _cachedParametersByCategory[categoryId] = new List<DisplayModel<ElementComparerModel>> { modelFilter };
                        }
                    }
                }

                // Built-ins come first, so they win over parameter models in FirstOrDefault
                // searches by id.
                _allModels = new List<DisplayModel<ElementComparerModel>>(_builtInModels);
                _allModels.AddRange(_allParameterModels);
            }
        }

        private void InitalizeBuiltin()
        {
            _builtInModels = GetCustomGroupModels().ToList();
        }

        public List<DisplayModel<HashSet<int>>> Get()
        {
            // The cast reaches the explicit implementation, which runs Initalize and returns a
            // copy of the snapshot.
            List<DisplayModel<ElementComparerModel>> allModels = ((IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>>)this).Get();
            return allModels.Select(m => DisplayModel.Create(m.Id, m.Name, m.Value.Categories)).ToList();
        }

        List<DisplayModel<ElementComparerModel>> IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>>.Get()
        {
            Initalize();
            // Returns a new list so callers cannot change the snapshot's membership, though the
            // model objects themselves are shared.
            return _allModels.ToList();
        }

        public Maybe<DisplayModel<HashSet<int>>> Get(string id)
        {
            Initalize();
            // Searches only the snapshot. On a miss it returns None rather than null, and on a hit
            // it builds a fresh projection.
            var m = _allModels.FirstOrDefault(x => x.Id.Equals(id));
            if (m == null)
            {
                return Maybe<DisplayModel<HashSet<int>>>.None();
            }


            var newm = DisplayModel.Create(m.Id, m.Name, m.Value.Categories);
            return Maybe<DisplayModel<HashSet<int>>>.Some(newm);
        }

        Maybe<DisplayModel<ElementComparerModel>> IGetRepositoryWithId<DisplayModel<ElementComparerModel>>.Get(string id)
        {
            Initalize();
            // Searches built-ins first, then each category list in dictionary order, returning the
            // first id match. Because it reads the live cache, it also finds models added by
            // GetForCatagory after the snapshot was taken.
            var result = _builtInModels.Find(x => x.Id.Equals(id));
            if (result != null)
            {
                return Maybe<DisplayModel<ElementComparerModel>>.Some(result);
            }
            else
            {
                foreach (var entry in _cachedParametersByCategory)
                {
                    var m = entry.Value.Find(x => x.Id.Equals(id));
                    if (m != null)
                    {
                        return Maybe<DisplayModel<ElementComparerModel>>.Some(m);
                    }
                }
                return Maybe<DisplayModel<ElementComparerModel>>.None();
            }
            
        }

        List<DisplayModel<HashSet<int>>> IGetRepositoryWithCategoryAndId<DisplayModel<HashSet<int>>>.GetForCatagory(int categoryId)
        {
            // Delegates to the explicit comparer version, so the cache is filled the same way,
            // then projects each model.
            var allModels = ((IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>>)this).GetForCatagory(categoryId);
            return allModels.Select(m => DisplayModel.Create(m.Id, m.Name, m.Value.Categories)).ToList();
        }

        List<DisplayModel<ElementComparerModel>> IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>>.GetForCatagory(int categoryId)
        {
            // On a cache miss this asks the parameter source for only this category. The loop
            // mirrors the one in Initalize and also feeds _allParameterModels.
            if (!_cachedParametersByCategory.TryGetValue(categoryId, out List<DisplayModel<ElementComparerModel>> result))
            {
                var parameters = _parametersRepository.GetForCatagory(categoryId);
                foreach (var parameter in parameters)
                {
                    var equalityComparer = new ElementEqualityComparerParameterValueProvider(parameter.ValueProvider);
                    var model = new ElementComparerModel(new HashSet<int> { categoryId }, equalityComparer);
                    var modelFilter = DisplayModel.Create(parameter.Guid, parameter.Name, model);
                    _allParameterModels.Add(modelFilter);
                    if (_cachedParametersByCategory.ContainsKey(categoryId))
                    {
                        _cachedParametersByCategory[categoryId].Add(modelFilter);
                    } 
                    else
                    {
                        _cachedParametersByCategory[categoryId] = new List<DisplayModel<ElementComparerModel>> { modelFilter };
                    }
                }
            }

            // The lookup is repeated because the out value is null after a miss. If the source
            // returned no parameters, no entry was created, so the result stays null and becomes
            // an empty list, and the next call queries the source again.
            _cachedParametersByCategory.TryGetValue(categoryId, out result);
            if (result == null)
            {
                result = new List<DisplayModel<ElementComparerModel>>();
            }

            // Every category gets the built-ins followed by its own parameter models, as a new
            // list on each call.
            return (_builtInModels.Concat(result)).ToList();
        }

        private IEnumerable<DisplayModel<ElementComparerModel>> GetCustomGroupModels()
        {
            var models = new List<DisplayModel<ElementComparerModel>>
            {
                new DisplayModel<ElementComparerModel>(string.Empty, "None", new ElementComparerModel(_emptyCategorySet, new ElementEmptyEqualityComparer())),
                new DisplayModel<ElementComparerModel>(string.Empty, "Type", new ElementComparerModel(_emptyCategorySet, new ElementBySymbolEqualityComparer())),
                new DisplayModel<ElementComparerModel>(string.Empty, "Id", new ElementComparerModel(_emptyCategorySet, new ElementEqualityComparerByBuiltInParam(BuiltInParameter.ID_PARAM))),

                new DisplayModel<ElementComparerModel>(string.Empty, "Category", new ElementComparerModel(_emptyCategorySet, new ElementByCategoryEqualityComparer())),
                new DisplayModel<ElementComparerModel>(string.Empty, "Host Category", new ElementComparerModel(_emptyCategorySet, new ElementByHostCategoryEqualityComparer())),
                new DisplayModel<ElementComparerModel>(string.Empty, "Family Name", new ElementComparerModel(_emptyCategorySet, new ElementEqualityComparerByFamilyName())),
                new DisplayModel<ElementComparerModel>(string.Empty, "Type Name", new ElementComparerModel(_emptyCategorySet, new ElementEqualityComparerByTypeName())),

                new DisplayModel<ElementComparerModel>(string.Empty, "Assembly Code", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.UNIFORMAT_CODE))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Assembly Description", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.UNIFORMAT_DESCRIPTION))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Description", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.ALL_MODEL_DESCRIPTION))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Keynote", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.KEYNOTE_PARAM))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Model", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.ALL_MODEL_MODEL))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Type Comments", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Type Mark", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.ALL_MODEL_TYPE_MARK))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Cost", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.ALL_MODEL_COST))),
                new DisplayModel<ElementComparerModel>(string.Empty, "Manufacturer", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.ALL_MODEL_MANUFACTURER))),
                new DisplayModel<ElementComparerModel>(string.Empty, "URL", new ElementComparerModel(_emptyCategorySet, new ElementTypeEqualityComparerByBuiltInParam(BuiltInParameter.ALL_MODEL_URL))),

                new DisplayModel<ElementComparerModel>(string.Empty, ElementIsFrontInViewEqualityComparer.GetName(),new ElementComparerModel(_emptyCategorySet, new ElementIsFrontInViewEqualityComparerElement())),
            };
            // Appends each entry's 1-based position to its Id. The built-ins therefore get ids
            // from positions 1 through 18 in list order, and reordering or inserting entries
            // changes the ids of those that follow.
            int i = 1;
            foreach (var model in models)
            {
                model.Id = model.Id + i++;
            }
            return models;
        }

    }
}
