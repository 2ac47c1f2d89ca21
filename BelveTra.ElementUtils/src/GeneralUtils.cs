/*
 * Conversions between Revit's own collection types and List<T>, plus ways to collect element ids.
 * Each method enumerates its input once and builds a new collection. Each throws when given null,
 * since the LINQ and List calls it uses reject a null source.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Turns the host's own collections into lists and back, and elements into their ids.
    /// </summary>
    public static class GeneralUtils
    {
        public static List<Element> ConvertToList(ElementSet elementSet)
        {
            return elementSet.Cast<Element>().ToList();
        }

        public static List<Category> ConvertToList(CategorySet categorySet)
        {
            return categorySet.Cast<Category>().ToList();
        }

        /// <summary>
        /// Keeps the family instances among the elements.
        /// </summary>
        public static List<FamilyInstance> ConvertToList(List<Element> elements)
        {
            // Elements that are not FamilyInstance are dropped, so the result can be shorter than
            // the input.
            return elements.OfType<FamilyInstance>().ToList();
        }

        public static List<Curve> ConvertToList(CurveArray curveArray)
        {
            return curveArray.Cast<Curve>().ToList();
        }

        public static List<Connector> ConvertToList(ConnectorSet connectorSet)
        {
            return connectorSet.Cast<Connector>().ToList();
        }

        public static ElementSet ConvertToElementSet(List<Element> elements)
        {
            var elementSet = new ElementSet();
            elements.ForEach(e => elementSet.Insert(e));
            return elementSet;
        }

        public static List<ElementId> GetElementIdsAsElementId(List<Element> elements)
        {
            return elements.Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Returns a HashSet, so duplicate ids collapse and input order is not kept.
        /// GetElementIds&lt;T&gt; below instead returns integer ids in input order, with duplicates
        /// kept.
        /// </summary>
        public static ISet<ElementId> GetElementIds(this ElementSet elementSet)
        {
            return new HashSet<ElementId>(elementSet.Cast<Element>().Select(e => e.Id));
        }

        public static List<int> GetElementIds<T>(IEnumerable<T> elements) where T : Element
        {
            return elements.Select(e => e.Id.IntegerValue).ToList();
        }
    }
}
