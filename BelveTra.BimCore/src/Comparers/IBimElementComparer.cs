/*
 * Treats two IBimElement values as equal when their UGUID strings match, so two nulls are equal; a
 * null element or UGUID hashes as "-1".
 */
using BelveTra.BimCore.Models.BimElement;
using System.Collections.Generic;

namespace BelveTra.BimCore.Comparers
{
    public class IBimElementComparer : IEqualityComparer<IBimElement>
    {
        public bool Equals(IBimElement x, IBimElement y)
        {
            return x?.UGUID == y?.UGUID;
        }

        public int GetHashCode(IBimElement obj)
        {
            return (obj?.UGUID ?? "-1").GetHashCode();
        }
    }
}
