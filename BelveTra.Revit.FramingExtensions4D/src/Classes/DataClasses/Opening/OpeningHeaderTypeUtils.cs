/*
 * Answers questions about opening header configurations given as OpeningHeaderType values.
 * IsConfigurationAllowed picks the permitted values from the global tool and host mode and from
 * the header stud type. The counting helpers read digits out of the enum member's name with
 * regular expressions, and GetTotalBeamCount adds up the X and Y counts. A name that cannot be
 * parsed gives 0 instead of an exception. GetOpeningHeaderTypes builds the list of values with the
 * custom header first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    public static class OpeningHeaderTypeUtils
    {
        public static bool IsConfigurationAllowed(this OpeningHeaderType headerType, StudType headerStudType)
        {
            // A custom header passes in every tool, host and stud-type combination.
            if (IsCustomHeader(headerType))
                return true;

            // Steel tool: a top support header stud allows only two base values, plus two more in
            // walls. Any other stud type allows four base values, plus two more in walls.
            if (GLOBAL_STATE.IsSteelTool())
            {
                if (headerStudType == StudType.TopSupportHeaderStud)
                {
                    if (headerType == OpeningHeaderType.L0Y0X0Y1Z ||
                        headerType == OpeningHeaderType.L1Y0X0Y1Z)
                        return true;

                    if (GLOBAL_STATE.IsWall())
                    {
                        if (headerType == OpeningHeaderType.L1Y2XC0Y3Z ||
                            headerType == OpeningHeaderType.L1Y2XS0Y3Z)
                            return true;
                    }
                }
                else
                {
                    if (headerType == OpeningHeaderType.L0Y0X0Y1Z ||
                        headerType == OpeningHeaderType.L1Y0X0Y1Z ||
                        headerType == OpeningHeaderType.L2Y0X0Y1Z ||
                        headerType == OpeningHeaderType.L3Y0X0Y1Z)
                        return true;

                    if (GLOBAL_STATE.IsWall())
                    {
                        if (headerType == OpeningHeaderType.L1Y2XS1Y3Z ||
                            headerType == OpeningHeaderType.L1Y2XC1Y3Z)
                            return true;
                    }
                }
                return false;
            }
            else
            {
                // Non-steel tool: the allowed set depends on whether the host is a floor/roof or
                // anything else. For a stud type other than top support, a wood tool in a wall
                // adds further values below.
                if (headerStudType == StudType.TopSupportHeaderStud)
                {
                    if (GLOBAL_STATE.IsFloorRoof())
                    {
                        if (headerType == OpeningHeaderType.L0Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L1Y0X0Y1Z)
                            return true;
                    }
                    else
                    {
                        if (
                            headerType == OpeningHeaderType.L0Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L0Y2XS0Y3Z ||
                            headerType == OpeningHeaderType.L0Y1XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y2XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y3XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y4XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y1XR0Y3Z ||
                            headerType == OpeningHeaderType.L0Y2XR0Y3Z ||
                            headerType == OpeningHeaderType.L0Y3XR0Y3Z ||
                            headerType == OpeningHeaderType.L0Y4XR0Y3Z
                            )
                            return true;
                    }
                }
                else
                {
                    if (GLOBAL_STATE.IsFloorRoof())
                    {
                        if (headerType == OpeningHeaderType.L0Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L1Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L2Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L3Y0X0Y1Z)
                            return true;
                    }
                    else
                    {
                        if (headerType == OpeningHeaderType.L0Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L1Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L2Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L3Y0X0Y1Z ||
                            headerType == OpeningHeaderType.L1Y1XL0Y0Z ||
                            headerType == OpeningHeaderType.L3XSL1Y0X2Y3Z ||
                            headerType == OpeningHeaderType.L3XSL1Y0X1Y3Z ||
                            headerType == OpeningHeaderType.L3XSL1Y0X0Y3Z ||
                            headerType == OpeningHeaderType.L1Y2XS1Y3Z ||
                            headerType == OpeningHeaderType.L0Y1XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y1XR0Y3Z ||
                            headerType == OpeningHeaderType.L0Y3XS0Y3Z ||
                            headerType == OpeningHeaderType.L0Y2XS0Y3Z ||
                            headerType == OpeningHeaderType.L1Y2XR1Y3Z ||
                            headerType == OpeningHeaderType.L1Y2XL1Y3Z
                            )
                            return true;
                    }
                    // This check also runs in the floor/roof case but only passes for a wall host,
                    // so these types are offered only by the wood tool in walls.
                    if (GLOBAL_STATE.IsWoodTool() && GLOBAL_STATE.IsWall())
                    {
                        if (headerType == OpeningHeaderType.L0Y2XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y3XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y4XL0Y3Z ||
                            headerType == OpeningHeaderType.L0Y2XR0Y3Z ||
                            headerType == OpeningHeaderType.L0Y3XR0Y3Z ||
                            headerType == OpeningHeaderType.L0Y4XR0Y3Z)
                            return true;

                        if (headerType == OpeningHeaderType.L0Y3XS0Y3ZSpecial ||
                            headerType == OpeningHeaderType.L1Y3XS1Y3ZSpecial)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the text of the DescriptionAttribute on the enum member. It returns null when
        /// the value is not a single named member (Enum.GetName gives null) or when the member has
        /// no such attribute.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if (name != null)
            {
                FieldInfo field = type.GetField(name);
                if (field != null)
                {
                    DescriptionAttribute attr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                    if (attr != null)
                    {
                        return attr.Description;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The result is 1 for every header type; the argument is not read.
        /// </summary>
        public static int GetConfigKingStudCount(OpeningHeaderType headerType)
        {
            return 1;
        }

        /// <summary>
        /// Takes the digit between an L and a following Y, from the first match. The pattern is not
        /// anchored, so for L3XSL1Y0X2Y3Z it finds "L1Y" and gives 1; for L1Y2XS1Y3Z it gives 1.
        /// </summary>
        public static int GetCountInYDirectionFirst(OpeningHeaderType headerType)
        {
            try
            {
                Regex regex = new Regex(@"L(?<YCount>\d)Y");
                var name = Enum.GetName(typeof(OpeningHeaderType), headerType);
                MatchCollection matches = regex.Matches(name);
                foreach (Match match in matches)
                {
                    int count = int.Parse(match.Groups["YCount"].Value);
                    return count;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Takes the digit before a "Y&lt;digit&gt;Z" group, e.g. "1Y3Z" in L1Y2XS1Y3Z gives 1. For
        /// L0Y3XS0Y3ZSpecial it finds "0Y3Z" and gives 0.
        /// </summary>
        public static int GetCountInYDirectionSecond(OpeningHeaderType headerType)
        {
            try
            {
                Regex regex = new Regex(@"(?<YCount>\d)Y\dZ");
                var name = Enum.GetName(typeof(OpeningHeaderType), headerType);
                MatchCollection matches = regex.Matches(name);
                foreach (Match match in matches)
                {
                    int count = int.Parse(match.Groups["YCount"].Value);
                    return count;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// The pattern is anchored at the end of the name, so names ending in "Special" do not
        /// match and give 0. For L1Y2XS1Y3Z the result is 3.
        /// </summary>
        public static int GetZ(OpeningHeaderType headerType)
        {
            try
            {
                Regex regex = new Regex(@"(?<ZCount>\d)Z$");
                var name = Enum.GetName(typeof(OpeningHeaderType), headerType);
                MatchCollection matches = regex.Matches(name);
                foreach (Match match in matches)
                {
                    int count = int.Parse(match.Groups["ZCount"].Value);
                    return count;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// The count is the digit before an X with at least two characters ahead of it, e.g. "1Y2X"
        /// in L1Y2XS1Y3Z gives 2. The side is built from the single character after that X ("S"
        /// here). If no X matches, the count is 0 and the side stays Undefined.
        /// </summary>
        public static int GetCountAndSindeInXDirectionSecond(OpeningHeaderType headerType, out Frame.FrameSide side)
        {
            int count = 0;
            side = Frame.FrameSide.Undefined;

            try
            {
                Regex regex = new Regex(@"..(?<XCount>\d)X");
                var name = Enum.GetName(typeof(OpeningHeaderType), headerType);
                MatchCollection matches = regex.Matches(name);
                foreach (Match match in matches)
                {
                    count = int.Parse(match.Groups["XCount"].Value);

                    Regex sideRegex = new Regex(@"..\dX(?<XSide>.)");
                    MatchCollection sideMatches = sideRegex.Matches(name);
                    foreach (Match sideMatch in sideMatches)
                    {
                        string sSide = sideMatch.Groups["XSide"].Value;
                        side = Frame.FrameSideUtilities.GetSide(sSide);
                    }

                    // For the two special fill types the parsed digit is replaced by 5, e.g.
                    // L0Y3XS0Y3ZSpecial parses 3 but returns 5.
                    if (IsSpecialFillConfiguration(headerType))
                        count = 5;

                    return count;
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Only matches an X count right after the leading L, as in L3XSL1Y0X2Y3Z, which gives 3
        /// with side "S". Names such as L1Y2XS1Y3Z do not match and give 0 with side Undefined.
        /// </summary>
        public static int GetCountAndSindeInXDirectionFirst(OpeningHeaderType headerType, out Frame.FrameSide side)
        {
            int count = 0;
            side = Frame.FrameSide.Undefined;

            try
            {
                Regex regex = new Regex(@"^L(?<XCount>\d)X");
                var name = Enum.GetName(typeof(OpeningHeaderType), headerType);
                MatchCollection matches = regex.Matches(name);
                foreach (Match match in matches)
                {
                    count = int.Parse(match.Groups["XCount"].Value);

                    Regex sideRegex = new Regex(@"^L\dX(?<XSide>.)");
                    MatchCollection sideMatches = sideRegex.Matches(name);
                    foreach (Match sideMatch in sideMatches)
                    {
                        string sSide = sideMatch.Groups["XSide"].Value;
                        side = Frame.FrameSideUtilities.GetSide(sSide);
                    }

                    return count;
                }
            }
            catch { }
            return count;
        }

        /// <summary>
        /// Adds the first X count, first Y count, second Y count and second X count; the Z digit is
        /// not included. For example, L1Y2XS1Y3Z gives 0 + 1 + 1 + 2 = 4, L0Y3XS0Y3ZSpecial gives 0
        /// + 0 + 0 + 5 = 5, and L0Y0X0Y1Z gives 0.
        /// </summary>
        public static int GetTotalBeamCount(OpeningHeaderType headerType)
        {
            int count = 0;

            try
            {
                Frame.FrameSide side = Frame.FrameSide.Undefined;
                count += GetCountAndSindeInXDirectionFirst(headerType, out side);
                count += GetCountInYDirectionFirst(headerType);
                count += GetCountInYDirectionSecond(headerType);
                count += GetCountAndSindeInXDirectionSecond(headerType, out side);
            }
            catch { }
            return count;
        }

        internal static bool IsSpecialFillConfiguration(OpeningHeaderType openingHeaderType)
        {
            return openingHeaderType == OpeningHeaderType.L0Y3XS0Y3ZSpecial ||
                openingHeaderType == OpeningHeaderType.L1Y3XS1Y3ZSpecial;
        }

        internal static bool IsCustomHeader(this OpeningHeaderType openingHeaderType)
        {
            return openingHeaderType == OpeningHeaderType.CustomHeaderType;
        }

        /// <summary>
        /// Removing and then inserting places CustomHeaderType exactly once at index 0, wherever it
        /// is declared. All other values follow in the order Enum.GetValues returns them.
        /// </summary>
        public static List<OpeningHeaderType> GetOpeningHeaderTypes()
        {
            var result = new List<OpeningHeaderType>();
            foreach (OpeningHeaderType v in Enum.GetValues(typeof(OpeningHeaderType)))
            {
                result.Add(v);
            }
            result.RemoveAll(x => x == OpeningHeaderType.CustomHeaderType);
            result.Insert(0, OpeningHeaderType.CustomHeaderType);
            return result;
        }
    }
}
