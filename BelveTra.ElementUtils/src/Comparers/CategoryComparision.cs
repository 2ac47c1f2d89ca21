using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.Comparers
{
    /// <summary>Categories are the same when their ids are.</summary>
    public class CategoryComparision : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y) => x?.Id == y?.Id;

        public int GetHashCode(Category obj) => obj?.Id?.IntegerValue ?? 0;
    }
}
