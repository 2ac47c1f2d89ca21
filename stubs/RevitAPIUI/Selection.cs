// Stand-in for the Revit host (RevitAPIUI): the ids of the elements the user has selected.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(_ids);
        public void SetElementIds(ICollection<ElementId> elementIds) { _ids = new List<ElementId>(elementIds); }
    }
}
