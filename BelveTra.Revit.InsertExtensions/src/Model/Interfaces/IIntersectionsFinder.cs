/*
 * The contract the intersections finder fulfils for the details layouter; results come as
 * positional tuples, so item order matters to callers.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.DTOs;

namespace BelveTra.Revit.InsertExtensions.Model.Interfaces
{
    /// <summary>
    /// Finds the elements that meet a host (connections, intersections, parallel neighbours).
    /// </summary>
    public interface IIntersectionsFinder
    {
        /// <summary>
        /// Items in order: point, element, its document's Transform, side validator, a double and a
        /// line.
        /// </summary>
        IEnumerable<Tuple<XYZ, Element, Transform, IPlaceOnHostSideValidator, double, Line>> FindIntersectionsOnPlane();

        /// <summary>
        /// Here the Transform comes last, unlike in FindConnection and FindIntersectionsOnPlane.
        /// </summary>
        IEnumerable<Tuple<Element, Line, XYZ, Line, Transform>> FindParallelBelowOrAbove();

        Tuple<Element, Transform, IPlaceOnHostSideValidator> FindConnection();

        Tuple<Element, Transform, IPlaceOnHostSideValidator> FindConnection(XYZ fromInsertPoint);

        IEnumerable<InsertInfo> FindIntersectionsWithArroundElements();
    }
}
