/*
 * Adapts the Revit selection filter from BeamSelection.NonEmptyBeamSelectionFilter, built for one
 * structural material type, to the IFilter interface.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class IsNonEmptyBeam : IFilter<Element>
    {
        private ISelectionFilter _beamSelectionFilter;
        public string Guid { get; set; }
        public string Name { get; set; }

        public IsNonEmptyBeam( StructuralMaterialType materialType )
        {
            // Built once per instance and reused for every Belongs call.
            _beamSelectionFilter = BeamSelection.NonEmptyBeamSelectionFilter( materialType );
        }

        public bool Belongs( Element item )
        {
            try
            {
                // Delegates to the selection filter's AllowElement; any exception it throws
                // rejects the element.
                return _beamSelectionFilter.AllowElement (item);
            }
            catch
            {
            }
            return false;
        }

        public void Reset()
        {
        }
    }
}
