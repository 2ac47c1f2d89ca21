using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration
{
    /// <summary>
    /// Which settings a join layout has, read from its name as the other join type utilities do:
    /// "B" is blocking, "SD" a side stud distance ("SDD" a second one), a trailing "V" a V join.
    /// </summary>
    public static class TJoinConfigurationBase
    {
        public static JoinTypeInfo IsBlockingAndDistance(TJoinType joinType)
        {
            return FromName(System.Enum.GetName(typeof(TJoinType), joinType));
        }

        public static JoinTypeInfo IsBlockingAndDistance(FrameEndType endType)
        {
            var info = FromName(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));
            info.IsDistance = endType.IsSideToSideStudOffset();
            return info;
        }

        private static JoinTypeInfo FromName(string name)
        {
            name = (name ?? "").Replace("Metal", "");
            bool isBlocking = name.Contains("B");
            return new JoinTypeInfo
            {
                IsBlocking = isBlocking,
                IsBlockingLength = isBlocking,
                IsBlockingOffset = isBlocking,
                IsDistance = name.Contains("SD"),
                IsDistanceSecond = name.Contains("SDD"),
                IsVJoin = name.EndsWith("V")
            };
        }
    }
}
