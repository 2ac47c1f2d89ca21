using System.Collections.Generic;
using System.Data;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// A browser controller that adds its own columns and parameters to the table before the grid
    /// shows it.
    /// </summary>
    public interface IBidBrowserDataProceeder
    {
        void PrepareBidBrowserData(DataTable dataTable, ref Dictionary<string, ParameterInfo> allParameters);
    }
}
