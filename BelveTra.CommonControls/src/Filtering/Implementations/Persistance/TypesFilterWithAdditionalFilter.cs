/*
 * Pairs a TypesFilter's rules with an extra Revit element predicate and a postfix appended to the
 * key, so two filters that share rules but carry different postfixes get different keys. A null
 * source falls back to the three default empty rules.
 */
using System;

namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    public class TypesFilterWithAdditionalFilter : TypesFilter
    {
        public readonly System.Predicate<Autodesk.Revit.DB.Element> AdditionalFilter;
        public string UidPostfix { get; }

        public TypesFilterWithAdditionalFilter(
            TypesFilter typesFilter, 
            System.Predicate<Autodesk.Revit.DB.Element> additionalFilter,
            string uidPostfix)
        {
            AdditionalFilter = additionalFilter;
            UidPostfix = uidPostfix;
            if (typesFilter != null)
            {
                Filters = typesFilter.Filters;
            }
            else
            {
                Filters = new TypesFilter().Filters;
            }
        }

        public override string GetUid()
        {
            return base.GetUid() + UidPostfix;
        }
    }
}
