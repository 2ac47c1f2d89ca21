using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model.Interfaces
{
    /// <summary>
    /// A host with a perimeter (floor, roof) that details can be laid out along.
    /// </summary>
    public interface IPerimeterMeasurable
    {
        IEnumerable<Line> GetPerimeterLines();
    }
}
