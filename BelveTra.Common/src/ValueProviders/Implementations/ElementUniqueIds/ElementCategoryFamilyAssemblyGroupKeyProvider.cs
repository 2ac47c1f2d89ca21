/*
 * Builds a grouping key from four parts: an element's category id, a family or type name, and
 * flags for assembly and group membership. Elements that share all four parts get the same key.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.ElementUniqueIds
{
    public class ElementCategoryFamilyAssemblyGroupKeyProvider : IElementUniqueGuidProvider
    {
        public string Provide(Element item)
        {
            string key = item?.GetParameter(BuiltInParameter.ELEM_FAMILY_PARAM)?.GetParameterValueAsValueStringNotNullable("");

            // When the family parameter is blank, the name part falls back in order. It uses the
            // type's ALL_MODEL_TYPE_NAME if a type exists. Otherwise it uses the element's own
            // ALL_MODEL_TYPE_NAME if the element is an ElementType, or its Name in any other case.
            if (string.IsNullOrWhiteSpace(key))
            {
                Element elementType = item?.Document.GetElement(item?.GetTypeId());
                key = item?.Name ?? "";
                if (elementType != null)
                {
                    key = elementType.GetParameter(BuiltInParameter.ALL_MODEL_TYPE_NAME)?.GetParameterValueAsStringNotNullable("") ?? "";
                }
                else
                {
                    if (item is ElementType)
                    {
                        key = item.GetParameter(BuiltInParameter.ALL_MODEL_TYPE_NAME)?.GetParameterValueAsStringNotNullable("") ?? "";
                    }
                    else if (item is Family)
                    {
                        key = item.Name;
                    }
                }
            }


            string isInAssembly = item?.AssemblyInstanceId == ElementId.InvalidElementId ? "" : "A";
            string isInGroup = item?.GroupId == ElementId.InvalidElementId ? "" : "G";
            // Example: category id 12, key "Beam", in a group but not in an assembly gives
            // "12-Beam--G". Empty flags keep their dashes, so each part stays in a fixed position.
            return $"{item?.Category?.Id.IntegerValue}-{key}-{isInAssembly}-{isInGroup}";
        }
    }
}
