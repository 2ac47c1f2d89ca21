/*
 * Pairs a set of category ids with the element comparer used for them; both are set once in the
 * constructor, and the set is kept by reference.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.Common.Model.DTOs
{
    public class ElementComparerModel
    {
        public ElementComparerModel(HashSet<int> categories, IEqualityComparer<Element> elementComparer)
        {
            Categories = categories;
            ElementComparer = elementComparer;
        }

        public HashSet<int> Categories { get; private set; }
        public IEqualityComparer<Element> ElementComparer { get; private set; }
    }
}
