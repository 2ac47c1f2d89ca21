/*
 * Builds a key from an element's category Id and the family name read from its type element.
 */
using BelveTra.Common.ValueProviders.Implementations.ElementUniqueIds;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.ExtensionMethods;
using Autodesk.Revit.DB;

namespace BelveTra.BimCore.Services.ElementIdProviders {
    public class CategoryFamilyGuidProvider: IElementUniqueGuidProvider {
        public string Provide(Element item) {
            Element familySymbol = item?.Document.GetElement(item?.GetTypeId());
            string familyName = ParameterUtilsAc.GetParameterValueAsStringNotNullable(
                ParameterUtilsAc.GetParameter(familySymbol, BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM), "");

            // For example, category Id 42 and family name Desk give the key "42-Desk". A family
            // name read as empty gives "42-".
            return $"{item?.Category?.Id.IntegerValue}-{familyName}";
        }
    }
}
