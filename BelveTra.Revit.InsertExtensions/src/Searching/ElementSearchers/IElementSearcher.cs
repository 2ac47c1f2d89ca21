using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Searching.ElementSearchers
{
    /// <summary>
    /// Finds the elements near a host, each with the transform of the document it stands in.
    /// </summary>
    public interface IElementSearcher
    {
        IEnumerable<T> GetIntersectingElements<T>(Func<Element, Transform, T> selector);
    }
}
