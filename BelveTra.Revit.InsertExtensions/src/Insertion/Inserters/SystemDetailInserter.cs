/*
 * Handles line detail insertion over several element hosts by choosing one host for the line and
 * running a single-host DetailInserter on it, with the same layouter and rule. The base class gets
 * the first host's document, so the system needs at least one host.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using BelveTra.Revit.InsertExtensions.Common;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    public class SystemDetailInserter : DetailInserterBase
    {
        private ElementHostSystem _elementHostSystem;

        public SystemDetailInserter(ElementHostSystem elementHostSystem, IDetailsLayouter detailsLayouter)
            : base(elementHostSystem, elementHostSystem.ElementHosts.First().Element.Document, detailsLayouter)
        {
            _elementHostSystem = elementHostSystem;
        }

        /// <summary>
        /// A line detail goes on the host that holds the line's middle.
        /// </summary>
        public override IEnumerable<LineDetailInsertion> InsertDetail(Line line, FamilySymbol familySymbol, IEnumerable<XYZ> faceSearchingDirections)
        {
            // Evaluate(0.5, true) uses the normalized parameter, so the lookup point is the line's
            // midpoint; when GetElementHost returns null, the first host is used.
            var inserter = new DetailInserter(GetElementHost(line.Evaluate(0.5, true)) ?? _elementHostSystem.ElementHosts.First(), _layouter);
            // The rule is passed on, so the delegate applies the same detail rule as this
            // inserter.
            inserter.SetRule(_detailRule);
            return inserter.InsertDetail(line, familySymbol, faceSearchingDirections);
        }

        protected override ElementHost GetElementHost(XYZ insertionPoint)
        {
            return _elementHostSystem.GetElementHost(insertionPoint);
        }
    }
}
