/*
 * Reads T join types by parsing their enum names: a leading T, then groups such as "2YE" (two
 * beams in Y, external first) and "1XSA" (one beam in X, with side letters after the X). Each
 * reader takes the name with Enum.GetName, matches a regular expression and returns the digit of
 * the first match, or 0 when nothing matches or anything throws. GetTotalBeamCount and
 * GetConfigLength build on those counts. The remaining checks test a type against fixed lists, per
 * material or for centred beams.
 */
namespace BelveTra.Revit.FramingExtensions4D.FramingJoins
{
    public static class TJoinTypeUtilities
    {
        public static bool IsConfigurationAllowed(JoinTypes.TJoinType joinType,
             Autodesk.Revit.DB.Structure.StructuralMaterialType woodOrMetal)
        {
            // Only the listed TJoinType members are allowed per material; every other value,
            // including unlisted metal variants for timber, returns false.
            if (woodOrMetal == Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel)
            {
                if (joinType == JoinTypes.TJoinType.T0Y0X0ZMetal ||
                    joinType == JoinTypes.TJoinType.T2YE0X0Y0ZMetal ||
                    joinType == JoinTypes.TJoinType.T2YE1XSAMetal ||
                    joinType == JoinTypes.TJoinType.T2YS0X0Z0Metal ||
                    joinType == JoinTypes.TJoinType.T2YEC0X0Y0ZMetal ||
                    joinType == JoinTypes.TJoinType.T2YSDB1XSAMetal ||
                    joinType == JoinTypes.TJoinType.T2YSDB0XSAMetal ||
                    joinType == JoinTypes.TJoinType.T1YELC1XSA0ZMetal ||
                    joinType == JoinTypes.TJoinType.T1YERC1XSA0ZMetal ||
                    joinType == JoinTypes.TJoinType._CustomJoin)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Every material other than Steel, not only wood, is checked against this list;
                // _CustomJoin is allowed in both lists.
                if (joinType == JoinTypes.TJoinType.T2YE1XSA ||
                    joinType == JoinTypes.TJoinType.T2YSD1XSA ||
                    joinType == JoinTypes.TJoinType.T2YSD1XSAB ||
                    joinType == JoinTypes.TJoinType.T2YP0X1ZB ||
                    joinType == JoinTypes.TJoinType.T0Y0X0Z ||
                    joinType == JoinTypes.TJoinType.T2YE0X0Y0Z ||
                    joinType == JoinTypes.TJoinType.T1YC0X0Z ||
                    joinType == JoinTypes.TJoinType.T1YEL1XSA ||
                    joinType == JoinTypes.TJoinType.T1YER1XSA ||
                    joinType == JoinTypes.TJoinType.T2YELR1XSA ||
                    joinType == JoinTypes.TJoinType.T0Y1XSA ||
                    joinType == JoinTypes.TJoinType.T2YAT1XSA ||
                    joinType == JoinTypes.TJoinType._CustomJoin)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Requires the leading "T" before the digit, so only the first Y group is read; e.g.
        /// T2YE1XSA gives 2.
        /// </summary>
        public static int GetCountInYDirectionFirst(JoinTypes.TJoinType type)
        {
            try
            {
                // The regex is rebuilt on every call. \d takes a single digit, so a count of 10 or
                // more would not match and gives 0.
                var r = new System.Text.RegularExpressions.Regex(@"T(?<YCount>\d)Y");
                // Enum.GetName returns null for a value with no name, e.g. a cast integer, and
                // Matches then throws; the empty catch turns that into 0.
                var m = r.Matches(System.Enum.GetName(typeof(JoinTypes.TJoinType), type));
                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var ycount = match.Groups["YCount"].Value;
                    // Returns inside the loop, so only the first match counts.
                    return int.Parse(ycount);
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// A T join whose first group is not external (e.g. T2YSD1XSA) gives 0 here.
        /// </summary>
        public static int GetCountInYDirectionExternalFirst(JoinTypes.TJoinType type)
        {
            try
            {
                // E must follow Y directly, e.g. T1YELC1XSA0ZMetal gives 1.
                var r = new System.Text.RegularExpressions.Regex(@"T(?<YCount>\d)YE");
                var m = r.Matches(System.Enum.GetName(typeof(JoinTypes.TJoinType), type));
                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var ycount = match.Groups["YCount"].Value;
                    return int.Parse(ycount);
                }
            }
            catch { }
            return 0;
        }

        public static int GetCountInYDirectionInternalFirst(JoinTypes.TJoinType type)
        {
            try
            {
                var r = new System.Text.RegularExpressions.Regex(@"T(?<YCount>\d)YI");
                var m = r.Matches(System.Enum.GetName(typeof(JoinTypes.TJoinType), type));
                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var ycount = match.Groups["YCount"].Value;
                    return int.Parse(ycount);
                }
            }
            catch { }
            return 0;
        }

        public static int GetCountInXDirectionSidedAutomatic(JoinTypes.TJoinType type)
        {
            try
            {
                // Counts only X groups tagged "SA"; T2YP0X1ZB gives 0.
                var r = new System.Text.RegularExpressions.Regex(@"(?<XCount>\d)XSA");
                var m = r.Matches(System.Enum.GetName(typeof(JoinTypes.TJoinType), type));
                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var xcount = match.Groups["XCount"].Value;
                    // Returns the digit just before the first "XSA", e.g. T2YSD1XSA gives 1.
                    return int.Parse(xcount);
                }
            }
            catch { }
            return 0;
        }

        public static int GetCountAndSindeInXDirection(JoinTypes.TJoinType type, out Frame.FrameSide side)
        {
            var nx = 0;
            // side is set before the try, so the out value is Undefined whenever no X group is
            // found or the parse throws.
            side = Frame.FrameSide.Undefined;

            try
            {
                // Matches the first digit followed by X anywhere in the name, e.g. both
                // T0Y0X0ZMetal and T2YP0X1ZB give 0.
                var r = new System.Text.RegularExpressions.Regex(@"(?<XCount>\d)X");
                var m = r.Matches(System.Enum.GetName(typeof(JoinTypes.TJoinType), type));

                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var xcount = match.Groups["XCount"].Value;
                    nx = int.Parse(xcount);

                    // Unlike the end-type version, the side here is the single character after
                    // "X".
                    var r1 = new System.Text.RegularExpressions.Regex(@"\dX(?<XSide>.)");
                    var m1 = r1.Matches(System.Enum.GetName(typeof(JoinTypes.TJoinType), type));
                    // Each match overwrites side, so with several X groups the last one wins. An X
                    // at the very end of the name has no character after it and leaves side
                    // Undefined.
                    foreach (System.Text.RegularExpressions.Match match1 in m1)
                    {
                        var sideString = match1.Groups["XSide"].Value;
                        side = Frame.FrameSideUtilities.GetSide(sideString);
                    }

                    return nx;
                }
            }
            catch { }

            return nx;
        }

        /// <summary>
        /// Sums the first Y group and the first X group only; Z groups and later Y groups are not
        /// counted. E.g. T2YE1XSA gives 2 + 1 = 3.
        /// </summary>
        public static int GetTotalBeamCount(JoinTypes.TJoinType type)
        {
            int nh = 0;

            try
            {
                nh = nh + GetCountInYDirectionFirst(type);

                Frame.FrameSide side = Frame.FrameSide.Undefined;
                // The side comes back through the out parameter but is not used; only the X count
                // is added.
                nh = nh + GetCountAndSindeInXDirection(type, out side);
            }
            catch { }

            return nh;
        }

        /// <summary>
        /// Length = first-group count × b, plus h once if any X stud exists. E.g. T2YE1XSA with b =
        /// 0.05 and h = 0.15 gives 2 × 0.05 + 0.15 = 0.25.
        /// </summary>
        public static double GetConfigLength(JoinTypes.TJoinType type, double b, double h)
        {
            double length = 0;

            try
            {
                var nh = GetCountInYDirectionFirst(type);

                Frame.FrameSide side = Frame.FrameSide.Undefined;
                var nv = GetCountAndSindeInXDirection(type, out side);

                length = nh * b;
                // h is added once however many X studs there are. T0Y0X0Z has no Y or X beams and
                // gives 0.
                if (nv > 0)
                {
                    length += h;
                }
            }
            catch { }

            return length;
        }

        /// <summary>
        /// String overload must list the same names as the enum overload below; the two are kept in
        /// step by hand.
        /// </summary>
        internal static bool IsAllBeamInCenterConfigurationType(string configurationString)
        {
            // The strings are compared exactly, so case and spelling must match the enum names.
            return configurationString == "T1YEL1XSA" ||
                    configurationString == "T1YER1XSA" ||
                    configurationString == "T2YELR1XSA" ||
                    configurationString == "T0Y1XSA";
        }

        internal static bool IsAllBeamInCenterConfigurationType(JoinTypes.TJoinType join)
        {
            return join == JoinTypes.TJoinType.T1YEL1XSA ||
                    join == JoinTypes.TJoinType.T1YER1XSA ||
                    join == JoinTypes.TJoinType.T2YELR1XSA ||
                    join == JoinTypes.TJoinType.T0Y1XSA;
        }

        /// <summary>
        /// T2YELR1XSA counts as both left and right.
        /// </summary>
        internal static bool IsBeamInCenterConfigurationTypeAndLeft(JoinTypes.TJoinType join)
        {
            return join == JoinTypes.TJoinType.T1YEL1XSA ||
                    join == JoinTypes.TJoinType.T2YELR1XSA;
        }

        /// <summary>
        /// Mirrors the left check: T1YER1XSA and the two-sided T2YELR1XSA count as right.
        /// </summary>
        internal static bool IsBeamInCenterConfigurationTypeAndRight(JoinTypes.TJoinType join)
        {
            return join == JoinTypes.TJoinType.T1YER1XSA ||
                    join == JoinTypes.TJoinType.T2YELR1XSA;
        }
    }
}
