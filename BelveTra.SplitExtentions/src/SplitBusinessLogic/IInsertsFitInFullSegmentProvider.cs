using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
    /// <summary>
    /// Gives split segments back so that every insert lies wholly inside one segment.
    /// </summary>
    public interface IInsertsFitInFullSegmentProvider : IValueProvider<InsertsFitInFullSegmentProviderArgs, List<Curve>>
    {
    }
}
