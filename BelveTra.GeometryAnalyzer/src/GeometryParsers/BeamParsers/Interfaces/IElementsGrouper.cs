/*
 * Declares a generic operation that splits a list of items into groups.
 */
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces
{
    public interface IElementsGrouper<T>
    {
        List<List<T>> GroupElements(List<T> items);

    }
}
