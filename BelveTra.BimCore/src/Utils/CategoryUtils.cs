/*
 * Collects the categories of the given elements without repeats, matching categories by id; no
 * elements give an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.BimCore.Models.BimElement;

namespace BelveTra.BimCore.Utils;

public class CategoryUtils
{
    public static IEnumerable<Category> GetCategories(IEnumerable<ElementAndDocInstance> elements)
        => elements.Any() ? elements.Select(x => x.E.Category).DistinctByExt(c => c.Id) : new List<Category>();
}
