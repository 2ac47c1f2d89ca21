/*
 * Implements IElementsGrouper<Element> with a GroupElements that returns null for any input,
 * without reading the items.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ElementsGrouperBySolidsComparision : IElementsGrouper<Element>
    {
        public List<List<Element>> GroupElements(List<Element> items)
        {
            return null;
        }
    }
}
