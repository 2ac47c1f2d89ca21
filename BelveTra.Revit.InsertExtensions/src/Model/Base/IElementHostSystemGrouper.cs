using System.Collections.Generic;

namespace BelveTra.Revit.InsertExtensions.Model.Base
{
    /// <summary>
    /// Groups hosts that stand together (pieces of one column, parts of one layer) into systems.
    /// </summary>
    public interface IElementHostSystemGrouper
    {
        List<ElementHostSystem> GroupElementsIntoHostSystems(IEnumerable<ElementHost> elementHosts, double maximalDistance);
    }
}
