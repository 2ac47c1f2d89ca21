using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
    /// <summary>
    /// Gives split segments back with none shorter than the minimal length.
    /// </summary>
    public interface ISplitSegmentsByMinimalLengthFixer : IValueProvider<List<Curve>, List<Curve>>
    {
    }
}
