/*
 * Accepts family instances whose StructuralMaterialType equals the type chosen at construction;
 * other elements are rejected.
 */
using BelveTra.Common.Filtering.Interfaces;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class FamilyInstanceStructuralMaterialFilter : IFilter<Element>
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The constructor always overwrites this Undefined initializer with its argument.
        /// </summary>
        private StructuralMaterialType _materialType = StructuralMaterialType.Undefined;

        public FamilyInstanceStructuralMaterialFilter( StructuralMaterialType materialType )
        {
            _materialType = materialType;
        }

        public bool Belongs( Element item )
        {
            try
            {
                // With Undefined passed in, this matches instances that report Undefined, not
                // every instance; an exception while reading the property gives false.
                return item is FamilyInstance && (item as FamilyInstance).StructuralMaterialType == _materialType;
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
