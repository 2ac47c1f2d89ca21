using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;

namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes
{
    /// <summary>
    /// Groups of wall join types. F: free ends (FS/FE the two ends of a split free end, FL. free L,
    /// FT. free T, FW. window side, FF. free-free), L: corners, T: T-joins, V: vertical joins, the
    /// last letter E/I telling external or internal.
    /// </summary>
    public static class WallJoinTypeUtils
    {
        public static bool IsFJoin(this WallJoinType t) => t.ToString().StartsWith("F");

        public static bool IsAnyKindOfFreeJoin(this WallJoinType t) => t.IsFJoin();

        public static bool IsTotalyFreeEnd(this WallJoinType t) => t == WallJoinType.F;

        public static bool IsFSplittedJoin(this WallJoinType t) => t == WallJoinType.FSplitted || t == WallJoinType.FS || t == WallJoinType.FE;

        /// <summary>
        /// The other end of a split free end; other types are returned as they are.
        /// </summary>
        public static WallJoinType GetOppositeFSplittedJoin(this WallJoinType t) =>
            t == WallJoinType.FS ? WallJoinType.FE : t == WallJoinType.FE ? WallJoinType.FS : t;

        /// <summary>
        /// The same join once the wall is mirrored: the start and end forms of a free end swap.
        /// </summary>
        public static bool IsMirroredEqual(this WallJoinType t, WallJoinType other) =>
            t == other || GetOppositeFSplittedJoin(t) == other ||
            (t == WallJoinType.FWS && other == WallJoinType.FWE) || (t == WallJoinType.FWE && other == WallJoinType.FWS) ||
            (t == WallJoinType.FFS && other == WallJoinType.FFE) || (t == WallJoinType.FFE && other == WallJoinType.FFS);

        public static bool IsFreeLJoin(this WallJoinType t) => t == WallJoinType.FLE || t == WallJoinType.FLI;

        public static bool IsFVJoin(this WallJoinType t) => t == WallJoinType.VFE || t == WallJoinType.VFI;

        public static bool IsTButt(this WallJoinType t) => t == WallJoinType.FTS || t == WallJoinType.FTI;

        public static bool IsLJoin(this WallJoinType t) => t == WallJoinType.L || t == WallJoinType.LI;

        public static bool IsTJoin(this WallJoinType t) => t == WallJoinType.T;

        public static bool IsVJoin(this WallJoinType t) => t == WallJoinType.V || t == WallJoinType.VI || t.IsFVJoin();

        /// <summary>
        /// Corner-like joins: L joins and the V joins between two frames.
        /// </summary>
        public static bool IsLVJoin(this WallJoinType t) => t.IsLJoin() || t == WallJoinType.V || t == WallJoinType.VI;

        public static bool IsVLJoin(this WallJoinType t) => t.IsLVJoin();

        public static bool IsInternalLJoins(this WallJoinType t) => t == WallJoinType.LI || t == WallJoinType.FLI;

        public static bool IsInternalVJoins(this WallJoinType t) => t == WallJoinType.VI || t == WallJoinType.VFI;

        /// <summary>
        /// "I" for internal and "E" for external L, V and free L joins; empty for the others.
        /// </summary>
        public static string GetInternalExternalSymbol(this WallJoinType t)
        {
            if (t.IsInternalLJoins() || t.IsInternalVJoins() || t == WallJoinType.FTI) return "I";
            if (t == WallJoinType.L || t == WallJoinType.V || t == WallJoinType.FLE || t == WallJoinType.VFE) return "E";
            return string.Empty;
        }

        /// <summary>
        /// The group letter (F, L, T, V) the join belongs to; empty for the others.
        /// </summary>
        public static string GetJoinGroupString(this WallJoinType t)
        {
            if (t.IsVJoin()) return "V";
            if (t.IsFJoin()) return "F";
            if (t.IsLJoin()) return "L";
            if (t.IsTJoin()) return "T";
            return string.Empty;
        }

        /// <summary>
        /// The module code written to the members of a frame end of this join.
        /// </summary>
        public static string GetFmModule(this WallJoinType t) => t.GetJoinGroupString();

        public static string GetFreeJoinCaption(this WallJoinType t) => MultilangEnumerationConv.GetMultilanguageString(t);

        public static string GetVJoinCaption(this WallJoinType t) => MultilangEnumerationConv.GetMultilanguageString(t);
    }
}
