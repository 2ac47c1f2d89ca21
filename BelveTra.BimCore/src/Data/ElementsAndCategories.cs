/*
 * Groups three settable sequences with no logic linking them: Revit Category objects,
 * BuiltInCategory values and ElementAndDocInstance wrappers.
 */
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Data
{
    public class ElementsAndCategories
    {
        public IEnumerable<Category> AvailableCategories { get; set; }
        public IEnumerable<BuiltInCategory> Categories { get; set; }
        public IEnumerable<ElementAndDocInstance> Elements { get; set; }
    }
}
