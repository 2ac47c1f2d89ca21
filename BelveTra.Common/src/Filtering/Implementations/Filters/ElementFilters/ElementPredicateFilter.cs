/*
 * Wraps a caller-supplied predicate as a filter, returning its result for each element.
 */
using BelveTra.Common.Filtering.Interfaces;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class ElementPredicateFilter : IFilter<Element>
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public Predicate<Element> PredicateFunc { get; set; }

        public ElementPredicateFilter( Predicate<Element> predicateFunc )
        {
            // Construction requires a predicate, though PredicateFunc stays publicly settable
            // afterwards.
            if (predicateFunc == null)
            {
                throw new ArgumentNullException( "Predicate function cannot be null" );
            }
            PredicateFunc = predicateFunc;
        }

        public bool Belongs( Element item )
        {
            // If PredicateFunc is later set to null, every element passes; exceptions from the
            // predicate are not caught here.
            return PredicateFunc?.Invoke(item) ?? true;
        }

        public void Reset()
        {
        }
    }
}
