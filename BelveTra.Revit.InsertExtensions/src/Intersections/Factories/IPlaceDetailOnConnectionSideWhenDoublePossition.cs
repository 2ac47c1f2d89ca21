using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories
{
    /// <summary>
    /// Where a connection allows a detail on both sides, keeps the side the rule asks for and gives
    /// the direction of the connected element.
    /// </summary>
    public interface IPlaceDetailOnConnectionSideWhenDoublePossition
    {
        List<ConnectionData> Apply(List<ConnectionData> joins);

        Func<Line, Line, XYZ, ElementHost, XYZ> GetDirectionProvider();
    }
}
