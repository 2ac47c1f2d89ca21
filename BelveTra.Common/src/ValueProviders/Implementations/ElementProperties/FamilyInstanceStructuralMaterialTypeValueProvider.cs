/*
 * Reads an element's structural material type as text. It first uses a parameter provider that
 * defaults to the family's STRUCTURAL_MATERIAL_TYPE_PARAM. When that parameter is missing or
 * blank, it falls back to FamilyInstance.StructuralMaterialType. Exceptions, and elements that are
 * not instances and lack the parameter, give an empty string; SetValue always reports false.
 */
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Common.ValueProviders.Implementations.ElementProperties
{
    public class FamilyInstanceStructuralMaterialTypeValueProvider : IValueGeterAndSetter<Element, Parameter, object>
    {
        /// <summary>
        /// Settable, so callers can swap in another parameter lookup in place of this built-in one.
        /// </summary>
        public IValueProvider<Element, Parameter> ParameterProvider { get; set; } = new ParameterByFamilyBuiltInProvider(BuiltInParameter.STRUCTURAL_MATERIAL_TYPE_PARAM);
        public object Provide(Element item)
        {
            try
            {
                var p = ParameterProvider.Provide(item);
                if (p != null)
                {
                    string val = p.GetParameterValueAsValueStringNotNullable("");
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        if (item is FamilyInstance)
                        {
                            // The fallback text is the enum member's name from ToString, not the
                            // parameter's formatted value string.
                            val = (item as FamilyInstance).StructuralMaterialType.ToString();
                        }
                    }
                    return val;
                }
                else
                {
                    if (item is FamilyInstance)
                    {
                        return (item as FamilyInstance).StructuralMaterialType.ToString();
                    }
                }
            }
            catch
            { }
            return "";
        }

        public bool SetValue(Element item, object value)
        {
            return false;
        }
    }
}
