using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using BelveTra.Revit.InsertExtensions.Common;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    /// <summary>
    /// Inserter for a system of hosts, where each insertion point picks its own host.
    /// </summary>
    public class SystemDetailInserter : DetailInserterBase
    {
        private ElementHostSystem _elementHostSystem;

        public SystemDetailInserter(ElementHostSystem elementHostSystem, IDetailsLayouter detailsLayouter)
            : base(elementHostSystem, elementHostSystem.ElementHosts.First().Element.Document, detailsLayouter)
        {
            _elementHostSystem = elementHostSystem;
        }

        protected override ElementHost GetElementHost(XYZ insertionPoint)
        {
            // The host is chosen per insertion point instead of being fixed.
            return _elementHostSystem.GetElementHost(insertionPoint);
        }
    }
}
