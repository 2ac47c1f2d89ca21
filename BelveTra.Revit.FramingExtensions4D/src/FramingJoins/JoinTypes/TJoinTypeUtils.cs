using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes
{
    /// <summary>
    /// Order of the join types offered in the configuration lists: the custom join comes first, as
    /// the custom header does in OpeningHeaderTypeUtils.GetOpeningHeaderTypes; the others keep
    /// their declared order.
    /// </summary>
    public static class TJoinTypeUtils
    {
        public static bool IsCustomJoin(this TJoinType type) => type == TJoinType._CustomJoin;

        public static int GetPriority(TJoinType type) => IsCustomJoin(type) ? 0 : 1;

        public static int GetPriority(FrameEndType type) => type.IsCustomJoin() ? 0 : 1;

        public static List<TJoinType> GetSortedEnumValues()
        {
            return Enum.GetValues(typeof(TJoinType)).Cast<TJoinType>().OrderBy(x => GetPriority(x)).ToList();
        }
    }
}
