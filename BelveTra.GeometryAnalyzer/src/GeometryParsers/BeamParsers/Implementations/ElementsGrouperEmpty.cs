/*
 * Implements IElementsGrouper<Element> without real grouping: each item becomes its own
 * one-element group, in input order, so n items yield n groups.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ElementsGrouperEmpty : IElementsGrouper<Element>
    {
        public List<List<Element>> GroupElements(List<Element> items)
        {
            var groupedElements = new List<List<Element>>();
            // An empty list gives an empty result, and a null list throws when ForEach is called.
            items.ForEach(e => groupedElements.Add(new List<Element> { e }));
            return groupedElements;
        }
    }
}
