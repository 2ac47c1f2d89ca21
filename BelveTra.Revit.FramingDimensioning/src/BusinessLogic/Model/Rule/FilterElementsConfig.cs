using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    /// <summary>
    /// Keeps only the family instances of one structural material type (the int of a
    /// StructuralMaterialType); -1 filters nothing.
    /// </summary>
    public class FilterElementsConfig
    {
        public int FilterByStructuralMaterialType = -1;

        public bool IsFilterActive()
        {
            return FilterByStructuralMaterialType != -1;
        }

        public bool PassesFilter(Element element)
        {
            return new FamilyInstanceStructuralMaterialFilter((StructuralMaterialType)FilterByStructuralMaterialType).Belongs(element);
        }
    }
}
