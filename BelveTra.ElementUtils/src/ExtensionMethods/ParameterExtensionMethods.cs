/*
 * Resolves a parameter's built-in id: INVALID when the definition is not an InternalDefinition, or
 * when reading it throws, as it does for a null parameter.
 */
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.ExtensionMethods
{
    public static class ParameterExtensionMethods
    {
        public static BuiltInParameter GetBuiltInParameter(this Parameter p)
        {
            BuiltInParameter builtInParameter;
            try
            {
                builtInParameter = ((p.Definition as
                                InternalDefinition)?.BuiltInParameter
                                ?? BuiltInParameter.INVALID);
            }
            catch
            {
                return BuiltInParameter.INVALID;
            }

            return builtInParameter;
        }
    }
}
