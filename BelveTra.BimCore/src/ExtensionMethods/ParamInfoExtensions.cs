/*
 * Decides whether a ParamInfo comes from a type-level or family-level source, on the element
 * itself or its host.
 */
using BelveTra.BimCore.Enums;
using BelveTra.BimCore.Models.Parameters;
using System;

namespace BelveTra.BimCore.ExtensionMethods
{
    public static class ParamInfoExtensions
    {
        public static bool IsFamilyCommonParameter(this ParamInfo pI)
        {
            try
            {
                // Eight sources qualify: Type, Family, HostType and HostFamily plus their Shared
                // variants; instance, calculated and NotDefined sources, and a null pI, fall
                // through to false.
                if (pI != null && (pI.Source == ParameterSource.Type || pI.Source == ParameterSource.TypeShared ||
                    pI.Source == ParameterSource.Family || pI.Source == ParameterSource.FamilyShared ||
                    pI.Source == ParameterSource.HostType || pI.Source == ParameterSource.HostTypeShared ||
                    pI.Source == ParameterSource.HostFamily || pI.Source == ParameterSource.HostFamilyShared))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
