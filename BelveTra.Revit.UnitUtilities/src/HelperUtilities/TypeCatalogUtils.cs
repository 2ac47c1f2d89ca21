/*
 * Maps Revit parameter definitions and family parameters to type catalog strings through
 * UnitUtils. It falls back to "OTHER" for the data type and to null for the unit when no string
 * can be produced.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.UnitUtilities.HelperUtilities
{
    public class TypeCatalogUtils
    {
        public static string ParameterTypeDescription(Definition parameterDefinition)
        {
            try {
                // Any exception, including one from a null definition, ends in the "OTHER"
                // fallback.
                if (MyUnit.HasDisplayUnitType(parameterDefinition.GetDataType()))
                    if (parameterDefinition.GetDataType() != null && !parameterDefinition.GetDataType().Empty())
                        return UnitUtils.GetTypeCatalogStringForSpec(parameterDefinition.GetDataType());
            } catch {
                // no worries
            }

            return "OTHER";
        }

        public static string ParameterUnitsDescription(FamilyParameter fp)
        {
            try {
                if (fp.GetUnitTypeId() != null && !fp.GetUnitTypeId().Empty())
                    return UnitUtils.GetTypeCatalogStringForUnit(fp.GetUnitTypeId());
            } catch {
                // no worries
            }

            // Null when the unit id is null or empty, or when any call throws.
            return null;
        }
    }
}
