using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Data
{
    /// <summary>
    /// соответствие полной категории и массива элементов.
    /// </summary>
    public class CategoryAndElements
    {
        /// <summary>
        /// полная категория
        /// </summary>
        public Category Cat { get; set; }
        /// <summary>
        /// список элементов
        /// </summary>
        public IEnumerable<IBimElement> Elements { get; set; }
    }
}
