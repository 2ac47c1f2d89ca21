/*
 * Equality follows ParamInfo.GetHashCode alone, so distinct objects with equal hashes count as
 * equal; two nulls are equal, and GetHashCode needs a non-null argument.
 */
using BelveTra.BimCore.Models.Parameters;
using System.Collections.Generic;

namespace BelveTra.BimCore.Comparers
{
    public class ParamInfoComaparer : IEqualityComparer<ParamInfo>
    {
        public bool Equals(ParamInfo x, ParamInfo y)
        {
            return x?.GetHashCode() == y?.GetHashCode();
        }

        public int GetHashCode(ParamInfo obj)
        {
            return obj.GetHashCode();
        }
    }
}
