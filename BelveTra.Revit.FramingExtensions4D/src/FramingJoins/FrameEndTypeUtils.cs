/*
 * Interprets FrameEndType values mostly by reading their member names: each name, with "Metal"
 * removed, is scanned by regular expressions for single-digit-plus-letter groups that give stud
 * counts in the Y and X directions and a following side code. GetTotalBeamCount adds those counts
 * up, or takes fixed values for a few layouts. Other members classify end types by fixed sets,
 * such as which layouts a wall join type, configuration type and material allow, and build a
 * semicolon-separated tag from a join type and its metal flag. The parsing methods catch their own
 * exceptions and fall back to 0, an empty string or FrameSide.Undefined.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.FramingJoins
{
    public static class FrameEndTypeUtils
    {
        /// <summary>
        /// Only to be used for parsing
        /// </summary>
        public static string GetFrameEndTypeNameForParsing(FrameEndType endType)
        {
            // Enum.GetName returns null for a value not defined in FrameEndType, so the Replace
            // below then throws; every parsing caller catches that and returns 0.
            var endTypeString = System.Enum.GetName(typeof(FrameEndType), endType);
            // Removing "Metal" lets a metal layout parse like its wood counterpart: _2YSD0XMetal
            // becomes "_2YSD0X", and _2YS0YMetal becomes "_2YS0Y", where "0Y" now ends the word.
            endTypeString = endTypeString.Replace("Metal", "");

            return endTypeString;
        }

        /// <summary>
        /// True for every member whose name contains "SD" and also for _CustomJoin; any other
        /// value, including one not defined in the enum, gives false.
        /// </summary>
        public static bool IsSideToSideStudOffset(this FrameEndType enu)
        {
            return enu == FrameEndType._2YSD0X ||
                enu == FrameEndType._3YSD0X ||
                enu == FrameEndType._2YSD0XMetal ||
                enu == FrameEndType._CustomJoin ||
                enu == FrameEndType._3YSDD0X ||
                enu == FrameEndType._4YSDD0X ||
                enu == FrameEndType._1YSD0X ||
                enu == FrameEndType._2YSD0XSpecial ||
                enu == FrameEndType._2YSDD0XSpecial ||
                enu == FrameEndType._2YSDDD0XSpecial ||
                enu == FrameEndType._2YSD1XEA;
        }

        /// <summary>
        /// Returns every FrameEndType value, not only L-join ones, ordered by
        /// TJoinTypeUtils.GetPriority; Enum.GetValues yields declaration order here and OrderBy is
        /// a stable sort, so values of equal priority keep that order.
        /// </summary>
        public static List<FrameEndType> GetSortedLJoinEnumValues()
        {
            List<FrameEndType> values = new List<FrameEndType>();
            foreach (var item in System.Enum.GetValues(typeof(FrameEndType)))
            {
                values.Add((FrameEndType)item);
            }
            values = values.OrderBy(x => JoinTypes.TJoinTypeUtils.GetPriority(x)).ToList();

            return values;
        }

        /// <summary>
        /// Unlike the public FrameEndType overload, this one has no try/catch, so an exception from
        /// the join-type lookups reaches the caller.
        /// </summary>
        internal static string GenereateFrameEndTag(JoinTypes.TJoinType endType, JoinTypes.WallJoinType jt)
        {
            var metalTag = FrameEndTypeUtils.IsMetal(endType);
            string returnString = GenerateFrameendTag(jt, metalTag);

            return returnString;
        }

        public static string GenereateFrameEndTag(FrameEndType endType, JoinTypes.WallJoinType jt)
        {
            // Any exception while building the tag turns into an empty string instead of
            // propagating.
            try
            {
                var metalTag = IsMetal(endType);
                string returnString = GenerateFrameendTag(jt, metalTag);

                return returnString;
            }
            catch 
            { 
                return "";
            }
        }

        private static string GenerateFrameendTag(JoinTypes.WallJoinType jt, string metalTag)
        {
            var jtt = Classes.DataClasses.Opening.OpeningHeaderTypeUtils.GetDescription(jt);
            string jttGroupName = JoinTypes.WallJoinTypeUtils.GetJoinGroupString(jt);

            string subPath = "Connections";
            if (!string.IsNullOrWhiteSpace(metalTag))
            {
                subPath += "/Metal-Connections";
            }

            // The image path is built only when both the description and the group string are
            // non-blank; otherwise the tag is just the header code.
            string imageFileName = string.Empty;
            if (!string.IsNullOrWhiteSpace(jtt) && !string.IsNullOrWhiteSpace(jttGroupName))
            {
                imageFileName = subPath + "/" + jttGroupName + "/" + jtt + "/";
            }

            // With an empty metalTag the header still ends in a separator, "FRAMING_JOIN;", and a
            // V-join appends ";V" after that.
            var headerCode = @"FRAMING_JOIN" + ";" + metalTag;
            if (JoinTypes.WallJoinTypeUtils.IsVJoin(jt))
            {
                headerCode += ";" + "V";
            }

            string returnString;
            // Example: description "D", group "G" and metalTag "Metal" give
            // "RES_IMG_SUBPATHConnections/Metal-Connections/G/D/;FRAMING_JOIN;Metal", with the
            // path ending in "/" right before the separator.
            if (!string.IsNullOrWhiteSpace(imageFileName))
            {
                returnString = @"RES_IMG_SUBPATH" + imageFileName + ";" + headerCode;
            }
            else
            {
                returnString = headerCode;
            }

            return returnString;
        }

        /// <summary>
        /// Returns the text "Metal" rather than a bool so it can go straight into a tag; a name
        /// without "Metal", including the number string of an undefined value, yields an empty
        /// string.
        /// </summary>
        public static string IsMetal(FrameEndType endType)
        {
            try
            {
                if (endType.ToString().Contains("Metal"))
                {
                    return "Metal";
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Same test on TJoinType names: T2YE1XSAMetal gives "Metal" and T2YE1XSA gives an empty
        /// string.
        /// </summary>
        public static string IsMetal(JoinTypes.TJoinType endType)
        {
            try
            {
                if (endType.ToString().Contains("Metal"))
                {
                    return "Metal";
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Checks in order: custom join, then the F-join rules, then the L-join rules or else the
        /// V-join rules, returning true at the first accepted case. Any material other than Steel
        /// takes the non-steel branches, and within the F and L blocks Siding and VerticalSiding
        /// accept only the 0Y0X and 1Y0X layouts or their Metal variants.
        /// </summary>
        public static bool IsConfigurationAllowed(FrameEndType endType, JoinTypes.WallJoinType joinType,
             Classes.DataClasses.DefaultConfig.Config.ConfigurationType ct,
             Autodesk.Revit.DB.Structure.StructuralMaterialType woodOrMetal)
        {
            if (IsCustomJoin(endType))
                return true; //Custom Joins are allowed for all joins

            if (JoinTypes.WallJoinTypeUtils.IsFJoin(joinType))
            {
                switch (ct)
                {
                    case Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Siding:
                    case Classes.DataClasses.DefaultConfig.Config.ConfigurationType.VerticalSiding:

                        if (woodOrMetal == Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel)
                        {
                            if (endType == FrameEndType._0Y0XMetal ||
                                endType == FrameEndType._1Y0XMetal)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (endType == FrameEndType._0Y0X ||
                                endType == FrameEndType._1Y0X)
                            {
                                return true;
                            }
                        }

                        // break does not return false: control goes on to the L-join and V-join
                        // checks below, and false comes only if they accept nothing either.
                        break;
                    default:
                        if (woodOrMetal == Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel)
                        {
                            if (endType == FrameEndType._1Y0XMetal ||
                                endType == FrameEndType._0Y0XMetal ||
                                endType == FrameEndType._2YSD0XMetal ||
                                endType == FrameEndType._CustomJoin)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (endType == FrameEndType._1Y0X ||
                                endType == FrameEndType._2Y0X ||
                                endType == FrameEndType._0Y0X ||
                                endType == FrameEndType._2YSD0X ||
                                endType == FrameEndType._3YSD0X)
                            {
                                return true;
                            }

                            if (JoinTypes.WallJoinTypeUtils.IsFJoin(joinType))
                            {
                                if (endType == FrameEndType._1YSD0X)
                                {
                                    return true;
                                }
                            }

                            // Example: a non-steel _1Y1XR end is accepted for FLI and FLE but for
                            // no other F-join type.
                            if (endType == FrameEndType._1Y1XR && (joinType == JoinTypes.WallJoinType.FLI || joinType == JoinTypes.WallJoinType.FLE))
                            {
                                return true;
                            }

                            // _4YSDD0X needs FLI or FLE, whereas _3YSDD0X is also accepted by the
                            // next check for any F-join.
                            if ((endType == FrameEndType._3YSDD0X || endType == FrameEndType._4YSDD0X) && (joinType == JoinTypes.WallJoinType.FLI || joinType == JoinTypes.WallJoinType.FLE))
                            {
                                return true;
                            }

                            if (endType == FrameEndType._3YSDD0X && JoinTypes.WallJoinTypeUtils.IsFJoin(joinType))
                            {
                                return true;
                            }
                        }

                        break;
                }
            }

            if (JoinTypes.WallJoinTypeUtils.IsLJoin(joinType))
            {
                switch (ct)
                {
                    case Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Siding:
                    case Classes.DataClasses.DefaultConfig.Config.ConfigurationType.VerticalSiding:
                        if (woodOrMetal == Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel)
                        {
                            if (endType == FrameEndType._0Y0XMetal ||
                                endType == FrameEndType._1Y0XMetal)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (endType == FrameEndType._0Y0X ||
                                endType == FrameEndType._1Y0X)
                            {
                                return true;
                            }
                        }

                        break;
                    default:
                        if (woodOrMetal == Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel)
                        {
                            if (endType == FrameEndType._0Y0XMetal ||
                                endType == FrameEndType._1Y0XMetal ||
                                endType == FrameEndType._1Y1YEMetal ||
                                endType == FrameEndType._1Y1XAMetal ||
                                endType == FrameEndType._1Y2XSMetal ||
                                endType == FrameEndType._2YS0YMetal ||
                                endType == FrameEndType._2YS1YEMetal ||
                                endType == FrameEndType._1Y1YECMetal ||
                                endType == FrameEndType._2YSD0XMetal ||
                                endType == FrameEndType._1Y1XAHECMetal)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (endType == FrameEndType._0Y0X ||
                                endType == FrameEndType._1Y0X ||
                                endType == FrameEndType._1Y2XS ||
                                endType == FrameEndType._1Y1XA ||
                                endType == FrameEndType._1Y1YB1Y0X ||
                                endType == FrameEndType._1Y1XEA ||
                                endType == FrameEndType._2YSD0X ||
                                endType == FrameEndType._2YSD1XEA ||
                                endType == FrameEndType._1Y1XA1Y ||
                                endType == FrameEndType._2Y1XA)
                            {
                                return true;
                            }

                            if (endType == FrameEndType._3YSDD0X && JoinTypes.WallJoinTypeUtils.IsLJoin(joinType))
                            {
                                return true;
                            }
                        }

                        break;
                }
            }
            else if (JoinTypes.WallJoinTypeUtils.IsVJoin(joinType))
            {
                // Reached only when the join is not an L-join; the V-join rules ignore the
                // configuration type, and with Steel accept only _1Y0XMetal.
                if (woodOrMetal == Autodesk.Revit.DB.Structure.StructuralMaterialType.Steel)
                {
                    if (endType == FrameEndType._1Y0XMetal)
                    {
                        return true;
                    }
                }
                else
                {
                    if (endType == FrameEndType._1Y0X ||
                        endType == FrameEndType._1Y0XV ||
                        endType == FrameEndType._0Y0X ||
                        endType == FrameEndType._1YSD0X ||
                        endType == FrameEndType._2YSD0X ||
                        endType == FrameEndType._2YSDD0XSpecial ||
                        endType == FrameEndType._2YSDDD0XSpecial)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool IsCustomJoinsAllowed()
        { 
            return true;
        }

        public static bool IsCustomJoin(this FrameEndType endType)
        {
            return endType == FrameEndType._CustomJoin;
        }

        /// <summary>
        /// Reads the digit between the leading underscore and a Y, so "_2YSD0X" gives 2 and "_0Y0X"
        /// gives 0; the loop returns on the first match, and _CustomJoin, with no match, gives 0,
        /// as does any exception.
        /// </summary>
        public static int GetCountInYDirectionFirst(FrameEndType endType)
        {
            try
            {
                var r = new System.Text.RegularExpressions.Regex(@"_(?<YCount>\d)Y");
                var m = r.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));
                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var ycount = match.Groups["YCount"].Value;
                    return int.Parse(ycount);
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Matches a digit and Y only where the Y ends the word, so the name must end in digit plus
        /// Y once "Metal" is removed: _1Y1XA1Y gives 1 and _2YS0YMetal gives 0, while names ending
        /// in X or another letter give 0.
        /// </summary>
        public static int GetCountInYDirectionLast(FrameEndType endType)
        {
            try
            {
                var r = new System.Text.RegularExpressions.Regex(@"(?<YCount>\d)Y\b");
                var m = r.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));

                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var ycount = match.Groups["YCount"].Value;
                    return int.Parse(ycount);
                }
            }
            catch { }
            return 0;
        }

        public static int GetCountInYDirectionFirstSided(FrameEndType endType)
        {
            Frame.FrameSide side;
            return GetCountInYDirectionFirstSided(endType, out side);
        }

        /// <summary>
        /// Counts only groups of the form "_nYS": _2YSD0X gives 2 and passes the character "D" to
        /// FrameSideUtilities.GetSide, and _2YS0YMetal gives 2 with "0"; without "YS" after the
        /// first count, as in _1Y0X, the result is 0 and side stays Undefined.
        /// </summary>
        public static int GetCountInYDirectionFirstSided(FrameEndType endType, out Frame.FrameSide side)
        {
            side = Frame.FrameSide.Undefined;
            try
            {
                var r = new System.Text.RegularExpressions.Regex(@"_(?<YCount>\d)YS");
                var m = r.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));

                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var ycount = match.Groups["YCount"].Value;
                    int n = int.Parse(ycount);
                    try
                    {
                        var r1 = new System.Text.RegularExpressions.Regex(@"_\dYS(?<YSide>.)");
                        var m1 = r1.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));
                        foreach (System.Text.RegularExpressions.Match match1 in m1)
                        {
                            var sideString = match1.Groups["YSide"].Value;
                            side = Frame.FrameSideUtilities.GetSide(sideString);
                        }
                    }
                    catch { }
                    // A failure while reading the side still returns the count, with side left as
                    // last assigned.
                    return n;
                }
            }
            catch { }
            return 0;
        }

        public static int GetCountInYDirectionFirstExternal(FrameEndType endType)
        {
            Frame.FrameSide side;
            return GetCountInYDirectionFirstExternal(endType, out side);
        }

        /// <summary>
        /// Takes the first digit followed by "YE": _1Y1YEMetal parses as "_1Y1YE" and gives 1, but
        /// nothing follows the E, so the side pattern finds no match and side stays Undefined;
        /// _1Y1YECMetal gives 1 with side character "C".
        /// </summary>
        public static int GetCountInYDirectionFirstExternal(FrameEndType endType, out Frame.FrameSide side)
        {
            side = Frame.FrameSide.Undefined;
            try
            {
                var r = new System.Text.RegularExpressions.Regex(@"(?<YCount>\d)YE");
                var m = r.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));

                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var ycount = match.Groups["YCount"].Value;

                    int n = int.Parse(ycount);
                    try
                    {
                        var r1 = new System.Text.RegularExpressions.Regex(@"\dYE(?<YSide>.)");
                        var m1 = r1.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));
                        foreach (System.Text.RegularExpressions.Match match1 in m1)
                        {
                            var sideString = match1.Groups["YSide"].Value;
                            side = Frame.FrameSideUtilities.GetSide(sideString);
                        }
                    }
                    catch { }
                    return n;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Uses the first digit followed by X as the count and passes all non-digit characters
        /// after it to GetSide: _1Y2XS gives 2 with "S", _1Y1XAHECMetal gives 1 with "AHEC", and
        /// _2YSD0X gives 0 with an empty string. A name with no such group, like _CustomJoin, gives
        /// 0 and Undefined.
        /// </summary>
        public static int GetCountAndSindeInXDirection(FrameEndType endType, out Frame.FrameSide side)
        {
            var nx = 0;
            side = Frame.FrameSide.Undefined;

            try
            {
                var r = new System.Text.RegularExpressions.Regex(@"(?<XCount>\d)X");
                var m = r.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));

                foreach (System.Text.RegularExpressions.Match match in m)
                {
                    var xcount = match.Groups["XCount"].Value;
                    
                    // There is no inner try here, so an exception from GetSide reaches the outer
                    // catch after nx is set, and the count is still returned with side left
                    // Undefined.
                    nx = int.Parse(xcount);

                    var r1 = new System.Text.RegularExpressions.Regex(@"\dX(?<XSide>\D*)");
                    var m1 = r1.Matches(FrameEndTypeUtils.GetFrameEndTypeNameForParsing(endType));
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
        /// A custom join takes its count from its own definition; any exception, such as a null
        /// link in the ConnectionConfig chain, gives 0.
        /// </summary>
        public static int GetTotalBeamCount(Classes.DataClasses.EndFrameSegment wallEndSegment)
        {
            try
            {
                if (wallEndSegment.EndType.IsCustomJoin())
                {
                    return wallEndSegment.ConnectionConfig.CustomConnection.Definition.GetTotalBeamCount();
                }
                else
                {
                    return GetTotalBeamCount(wallEndSegment.EndType);
                }
            }
            catch {}
            return 0;
        }

        /// <summary>
        /// Adds the parsed groups: the sided Y count (or, when that is 0, the plain first Y count),
        /// the external Y count, the X count and the trailing Y count. Example: _1Y1XA1Y gives 1 +
        /// 0 + 1 + 1 = 3, and _2YS1YEMetal gives 2 + 1 + 0 + 0 = 3.
        /// </summary>
        private static int GetTotalBeamCount(FrameEndType endType)
        {
            int nh = 0;

            try
            {
                // These three layouts get fixed counts instead of parsed ones; parsing _1YSD0X
                // would give only 1.
                if (endType == FrameEndType._1YSD0X)
                {
                    return 2;
                }

                if (endType == FrameEndType._2YSD0XSpecial ||
                    endType == FrameEndType._2YSDD0XSpecial)
                {
                    return 3;
                }

                nh = nh + GetCountInYDirectionFirstSided(endType);

                // The fallback keeps the first Y group from being counted twice, since a name like
                // "_2YS" also matches the plain first-Y pattern.
                if (nh == 0)
                {
                    nh += GetCountInYDirectionFirst(endType);
                }

                nh = nh + GetCountInYDirectionFirstExternal(endType);

                Frame.FrameSide side = Frame.FrameSide.Undefined;
                nh = nh + GetCountAndSindeInXDirection(endType, out side);
                nh = nh + GetCountInYDirectionLast(endType);
            }
            catch { }

            return nh;
        }

        /// <summary>
        /// True only for _2YSD0X, its Metal variant, _2YSDDD0XSpecial and _CustomJoin; _3YSD0X and
        /// the other SD layouts give false.
        /// </summary>
        internal static bool IsSecondYOtherType(FrameEndType frameEndType)
        {
            return frameEndType == FrameEndType._2YSD0X ||
            frameEndType == FrameEndType._2YSD0XMetal ||
            frameEndType == FrameEndType._CustomJoin ||
            frameEndType == FrameEndType._2YSDDD0XSpecial;
        }

        /// <summary>
        /// The same three layouts that GetTotalBeamCount gives fixed counts instead of parsed ones.
        /// </summary>
        internal static bool IsFirstVirtualBeam(this FrameEndType endType)
        {
            return endType == FrameEndType._1YSD0X ||
                endType == FrameEndType._2YSD0XSpecial ||
                endType == FrameEndType._2YSDD0XSpecial;
        }
    }
}
