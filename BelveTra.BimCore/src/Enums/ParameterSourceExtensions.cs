/*
 * Adds an extension test telling whether a ParameterSource is one of the shared kinds.
 */
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;

namespace BelveTra.BimCore.Enums
{
    public static class ParameterSourceExtensions
    {
        public static bool IsShared(this ParameterSource enu)
        {
            // True only for the six Shared members; NotDefined, Calculated and every unshared
            // instance, type or family source, host or not, give false.
            return enu == ParameterSource.TypeShared || enu == ParameterSource.InstanceShared ||
                   enu == ParameterSource.HostTypeShared || enu == ParameterSource.HostFamilyShared ||
                   enu == ParameterSource.HostInstanceShared || enu == ParameterSource.FamilyShared;
        }
	}
}
