/*
 * Pairs one structural material class with a list of its family symbols; both are fixed at
 * construction.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util
{
    /// <summary>
    /// The beam or detail types of one structural material.
    /// </summary>
    public class MaterialClassAndTypes
    {
        public StructuralMaterialType MaterialClass { get; }

        public List<FamilySymbol> MaterialTypes { get; }

        public MaterialClassAndTypes(StructuralMaterialType materialClass, List<FamilySymbol> materialTypes)
        {
            MaterialClass = materialClass;
            // Stores the list reference as given, so later changes to that list show through
            // MaterialTypes.
            MaterialTypes = materialTypes;
        }
    }
}
