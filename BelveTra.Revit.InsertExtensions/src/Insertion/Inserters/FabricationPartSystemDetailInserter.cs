/*
 * Reuses the hanger inserter for an ElementHostSystem host. The only change is that each insertion
 * point is resolved to the ElementHost that the system's GetElementHost returns for it. Connector
 * lookup, distance and hanger creation then work on that element.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    public class FabricationPartSystemDetailInserter : FabricationPartInserter
    {
        /// <summary>
        /// Kept with its concrete type so the override can call the system's lookup without a cast.
        /// </summary>
        private ElementHostSystem _elementHostSystem;

        public FabricationPartSystemDetailInserter(ElementHostSystem elementHostSystem, IDetailsLayouter detailsLayouter, SDRule rule) : base(elementHostSystem, detailsLayouter, rule)
        {
            _elementHostSystem = elementHostSystem;
        }

        protected override ElementHost GetElementHost(XYZ insertionPoint)
        {
            return _elementHostSystem.GetElementHost(insertionPoint);
        }
    }
}
