/*
 * Runtime form of a stored TypesFilter. For each stored filter, it finds a type parameter in the
 * global beam cache by name and builds a FilterInstance with that parameter's value provider, the
 * matching criterion and the API converters. Filters whose parameter is not found are skipped, so
 * Filters can be shorter than the stored list, and later positions shift forward.
 * GetTypesFilterInstance gets the instance from CacheManager, keyed by the stored filter's uid; a
 * null filter yields a new empty instance that lets every element through. AllowElement combines
 * the per-filter results, and the subclass adds a predicate gated by a global switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Model;
using BelveTra.CommonControls.Filtering.Implementations.FiltersBy;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using Autodesk.Revit.DB;


namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes
{
    public class TypesFilterInstance
    {
        public List<FilterInstance> Filters { get; set; } = new List<FilterInstance>();

        private readonly TypesFilter _typesFilter;

        public TypesFilterInstance(TypesFilter typesFilter, Document doc)
        {
            _typesFilter = typesFilter;
            Init(doc);
        }
        private void Init(Document doc)
        {
            if (_typesFilter?.Filters!=null)
            {
                List<Parameter> allParameters = GLOBAL_SETTINGS.GlobalBeamsCache.GetAllTypeParameters();

                foreach (var filter in _typesFilter?.Filters)
                {
                    // FilterByGuid is compared with the parameter's definition name. If no
                    // criterion's Guid equals FilterCriteriaGuid, Find leaves CriteriaComparer
                    // null.
                    Parameter param = allParameters.Find(x => x.Definition.Name == filter.FilterByGuid);

                    if (param!=null)
                    {
                        var filterInstance = new FilterInstance(filter)
                        {
                            ValueProvider = ElementFilterByFactory.GetValueProvider(param, false),
                            CriteriaComparer = ElementFilterByFactory
                                .GetCriterias(param.StorageType, param.Definition.GetDataType()).Find(
                                    x => x.Guid == filter.FilterCriteriaGuid),
                            CriteriaValueConverterToApi = ElementFilterByFactory.GetValueConverterToApi(doc, param),
                            CriteriaValueConverterFromApi =
                                ElementFilterByFactory.GetValueConverterFromApi(doc, param)
                        };

                        Filters.Add(filterInstance);
                    }
                }
            }
        }

        /// <summary>
        /// A null filter bypasses the cache and returns an instance with no filters. The other
        /// branches pass CacheManager.Get a key and a factory for the matching class.
        /// </summary>
        public static TypesFilterInstance GetTypesFilterInstance(TypesFilter typesFilter, Document doc)
        {
            if (typesFilter==null)
            {
                return new TypesFilterInstance(null, doc);
            }
            else if(typesFilter is TypesFilterWithAdditionalFilter)
            {
                var filterWithAdditionalFilter = typesFilter as TypesFilterWithAdditionalFilter;

                return Cache.GlobalCache.CacheManager.Get<TypesFilterInstance>(typesFilter.GetUid(), 
                    () => new TypesFilterInstanceWithAdditionalFilter(typesFilter, doc, filterWithAdditionalFilter.AdditionalFilter, 
                        filterWithAdditionalFilter.UidPostfix));
            }
            else
                return Cache.GlobalCache.CacheManager.Get<TypesFilterInstance>(typesFilter.GetUid(),
                    () => new TypesFilterInstance(typesFilter, doc));
        }

        /// <summary>
        /// With no filters every element passes. Each filter's BooleanOperation joins it to the
        /// next filter. Exactly three filters are read as F0 op (F1 op F2), the same grouping
        /// FilterTypesVm shows with brackets. Any other count uses the Or-run folding below.
        /// </summary>
        public virtual bool AllowElement(Element element)
        {
            bool returnValue;

            if (Filters.Any())
            {
                if (Filters.Count==3)
                {
                    var group1 = Filters[0].AllowElement(element);
                    var group2 = Filters[1].AllowElement(element);
                    var filter3 = Filters[2].AllowElement(element);

                    var group1IsEmpty = Filters[0].FilterByGuid == FilterByConstants.EmptyFilterByGuid;
                    var group2IsEmpty = Filters[1].FilterByGuid == FilterByConstants.EmptyFilterByGuid;
                    var group3IsEmpty = Filters[2].FilterByGuid == FilterByConstants.EmptyFilterByGuid;

                    bool internalGroup;

                    // With And, both inner results count, including those of empty slots. With Or,
                    // an empty slot drops out, so only the configured side decides.
                    if (Filters[1].BooleanOperation==FilterBooleanOperation.And)
                    {
                        internalGroup = group2 && filter3;
                    }
                    else if (group3IsEmpty)
                    {
                        internalGroup = group2;
                    }
                    else if (group2IsEmpty)
                    {
                        internalGroup = filter3;
                    }
                    else
                    {
                        internalGroup = group2 || filter3;
                    }

                    // When both inner slots are empty and F0 joins with Or, the inner group is
                    // forced false so that F0 alone decides.
                    if (group2IsEmpty && group3IsEmpty && Filters[0].BooleanOperation == FilterBooleanOperation.Or)
                    {
                        internalGroup = false;
                    }

                    // When F0 is empty but the inner group has a real filter under Or, F0 is
                    // forced false so that the inner group alone decides. For example, F0 empty,
                    // F1 real and true, F2 empty gives true only because of F1.
                    if (group1IsEmpty && (!group2IsEmpty || !group3IsEmpty) && Filters[0].BooleanOperation == FilterBooleanOperation.Or)
                    {
                        group1 = false;
                    }

                    if (Filters[0].BooleanOperation == FilterBooleanOperation.And)
                    {
                        returnValue = internalGroup && group1;
                    }
                    else
                    {
                        returnValue = internalGroup || group1;
                    }
                }
                else
                {
                    // Each run of Or-linked filters is folded into one value, and all values must
                    // be true. For example, with filters A, B, C whose operations are Or, And,
                    // And, the while loop moves i to B and adds A||B, then C is added alone,
                    // giving (A||B) && C. The last filter's own operation has no next filter to
                    // join.
                    List<bool> result = new List<bool>();

                    for (int i = 0; i < Filters.Count; i++)
                    {
                        bool filterIsAllow = Filters[i].AllowElement(element);

                        if (Filters[i].BooleanOperation == FilterBooleanOperation.Or)
                        {
                            try
                            {
                                // Moving i forward here also makes the outer loop skip the filters
                                // this run has consumed. The || stops evaluating further members
                                // once one allows the element.
                                while (i < Filters.Count - 1 &&
                                       Filters[i].BooleanOperation == FilterBooleanOperation.Or)
                                {
                                    i++;
                                    filterIsAllow = filterIsAllow || Filters[i].AllowElement(element);
                                }
                            }
                            catch
                            { }
                        }

                        result.Add(filterIsAllow);
                    }

                    returnValue = result.All(x => x);
                }
            }
            else
                returnValue = true;

            return returnValue;
        }
        /// <summary>
        /// Concatenates the uids of the filters that survived Init, in order; an instance with no
        /// filters returns an empty string.
        /// </summary>
        public virtual string GetUid()
        {
            string returnValue = string.Empty;

            foreach (var filter in Filters)
            {
                returnValue += filter.GetUid();
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Adds an element predicate and a uid postfix to the stored filters.
    /// GLOBAL_SETTINGS.ActivateTypesFilter decides whether the stored filters take part at all.
    /// </summary>
    public class TypesFilterInstanceWithAdditionalFilter: TypesFilterInstance
    {
        public Predicate<Element> AdditionalFilter;
        readonly string _uidPostfix;

        public TypesFilterInstanceWithAdditionalFilter(TypesFilter typesFilter, Document doc, Predicate<Element> additionalFilter, string uidPostfix) : base(typesFilter, doc)
        {
            AdditionalFilter = additionalFilter;
            _uidPostfix = uidPostfix;
        }

        /// <summary>
        /// With the switch on, the element must pass both the stored filters and the predicate;
        /// with it off, only the predicate counts. A null predicate rejects every element in both
        /// cases.
        /// </summary>
        public override bool AllowElement(Element element)
        {
            return GLOBAL_SETTINGS.ActivateTypesFilter
                ? (base.AllowElement(element) && AdditionalFilter?.Invoke(element) == true)
                : (AdditionalFilter?.Invoke(element) ?? false);
        }

        /// <summary>
        /// With the switch off, the uid is just the postfix, so instances with the same postfix
        /// report the same uid whatever their stored filters.
        /// </summary>
        public override string GetUid()
        {
            return GLOBAL_SETTINGS.ActivateTypesFilter ? base.GetUid() + _uidPostfix : _uidPostfix;
        }
    }
}
