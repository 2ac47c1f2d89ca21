/*
 * Extension methods that find RuleParameterExtended items by name inside an ObservableCollectionEx
 * and then read or change them. Each search walks the list in order and descends into
 * RuleParameterGroup children and both columns of a RuleParametersTwoColumnsGroup, so a caller can
 * reach a parameter without knowing which group holds it. The Set, Get and Update methods are thin
 * wrappers over FindParameter: an unknown name changes nothing and yields an empty string or the
 * caller's default instead of an exception. The StartingWith and Containing searches return flat
 * lists built in the same depth-first order.
 */
using System.Linq;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Forms.RP
{
    public static class ObservableCollectionExOfRuleParameterExtendedExtensions
    {
        /// <summary>
        /// FindParameter stops at the first match, so when a name occurs more than once only the
        /// earliest one in depth-first order is changed.
        /// </summary>
        public static void SetValueStringForParameter(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, string valueString)
        {
            var param = parameters.FindParameter(name);
            if (param != null)
            {
                param.ValueString = valueString;
            }
        }

        /// <summary>
        /// As with the other setters, a null collection or an unknown name is a silent no-op,
        /// because FindParameter returns null for both.
        /// </summary>
        public static void SetReadOnlyForParameter(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, bool readOnly)
        {
            var param = parameters.FindParameter(name);
            if (param != null)
            {
                param.ReadOnly = readOnly;
            }
        }

        public static void SetVisibilityForParameter(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, bool isVisible)
        {
            var param = parameters.FindParameter(name);
            if (param != null)
            {
                param.IsVisible = isVisible;
            }
        }

        public static void SetCaptionForParameter(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, string caption)
        {
            var param = parameters.FindParameter(name);
            if (param != null)
            {
                param.Caption = caption;
            }
        }

        /// <summary>
        /// Every item whose name starts with the prefix is changed, a matching group and its
        /// matching children alike. Hiding a group this way does not touch children whose names do
        /// not match.
        /// </summary>
        public static void SetVisibilityForParametersStartingWith(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, bool isVisible)
        {
            parameters.FindParameterStartingWith(name).ForEach(rp => rp.IsVisible = isVisible);
        }

        /// <summary>
        /// Same as the prefix version but with a substring match, so "Stud" affects both
        /// "StudSpacing" and "TopStud".
        /// </summary>
        public static void SetVisibilityForParametersContaining(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, bool isVisible)
        {
            parameters.FindParameterContaining(name).ForEach(rp => rp.IsVisible = isVisible);

        }

        /// <summary>
        /// string.Empty is returned only when no parameter is found. A found parameter's
        /// ValueString comes back as it is, unlike UpdateText, which takes a default from the
        /// caller.
        /// </summary>
        public static string GetValueStringForParameter(this ObservableCollectionEx<RuleParameterExtended> parameters, string name)
        {
            var param = parameters.FindParameter(name);
            return param != null ? param.ValueString : string.Empty;
        }



        /// <summary>
        /// Depth-first search. For each non-null item it compares the item's own name first, then
        /// searches group children, then both columns, then a parameter collection held in
        /// ValueObject, and it returns the first hit at once. Items with a null, empty or
        /// whitespace name are never matched, so searching for such a name returns null. A null
        /// collection also returns null, which lets the two-column branch pass
        /// ColumnOne?.GroupParameters when a column is missing. Example: for [A,
        /// RuleParameterGroup{B, C}] and "C", A fails, the group's own name fails, and the
        /// recursion into the group returns C.
        /// </summary>
        public static RuleParameterExtended FindParameter(this ObservableCollectionEx<RuleParameterExtended> parameters, string name)
        {
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(parameters[i].Name) && parameters[i].Name == name)
                        {
                            return parameters[i];

                        }

                        // если группа
                        if (parameters[i] is RuleParameterGroup ruleParameterGroup)
                        {
                            var param = FindParameter(ruleParameterGroup.GroupParameters, name);
                            if (param != null)
                            {
                                return param;
                            }
                        }

                        // если группа двухстрочная
                        if (parameters[i] is RuleParametersTwoColumnsGroup twoColumns)
                        {
                            var param = FindParameter(twoColumns.ColumnOne?.GroupParameters, name);
                            if (param != null)
                            {
                                return param;
                            }
                            param = FindParameter(twoColumns.ColumnTwo?.GroupParameters, name);
                            if (param != null)
                            {
                                return param;
                            }
                        }

                        // рекурсия
                        if (parameters[i].ValueObject is ObservableCollectionEx<RuleParameterExtended> ovm)
                        {
                            // Only this search descends into ValueObject collections.
                            // GetIndexOfParameter does not do so for its top-level items, and the
                            // StartingWith and Containing searches never do.
                            var param = FindParameter(ovm, name);
                            if (param != null)
                            {
                                return param;
                            }
                        }
                    }
                    
                }
            }

            return null;

        }

        /// <summary>
        /// Returns the position in this top-level collection of the item that is, or contains, the
        /// match, not the match's own index. Example: for [A, RuleParameterGroup{B, C}] and "C",
        /// FindParameter finds C inside the group at position 1, so 1 is returned. Returns -1 when
        /// nothing matches or the collection is null.
        /// </summary>
        public static int GetIndexOfParameter(this ObservableCollectionEx<RuleParameterExtended> parameters, string name)
        {
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(parameters[i].Name) && parameters[i].Name == name)
                        {
                            return i;

                        }

                        // если группа
                        if (parameters[i] is RuleParameterGroup ruleParameterGroup)
                        {
                            var param = FindParameter(ruleParameterGroup.GroupParameters, name);
                            if (param != null)
                            {
                                return i;
                            }
                        }

                        // если группа двухстрочная
                        if (parameters[i] is RuleParametersTwoColumnsGroup twoColumns)
                        {
                            var param = FindParameter(twoColumns.ColumnOne?.GroupParameters, name);
                            if (param != null)
                            {
                                return i;
                            }
                            param = FindParameter(twoColumns.ColumnTwo?.GroupParameters, name);
                            if (param != null)
                            {
                                return i;
                            }
                        }
                    }

                }
            }

            return -1;

        }

        /// <summary>
        /// Collects every item whose name begins with the prefix, walking groups and both columns
        /// recursively; a matching group is listed before its matching children. The result is
        /// never null, and a null collection gives an empty list. string.StartsWith(string) is
        /// case-sensitive and uses the current culture. An empty prefix matches every named item,
        /// and a null prefix throws ArgumentNullException as soon as a named item is tested.
        /// </summary>
        public static System.Collections.Generic.List<RuleParameterExtended> FindParameterStartingWith(this ObservableCollectionEx<RuleParameterExtended> parameters, string name)
        {
            var lst = new System.Collections.Generic.List<RuleParameterExtended>();
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(parameters[i].Name) && parameters[i].Name.StartsWith(name))
                        {
                            lst.Add(parameters[i]);

                        }

                        // если группа
                        if (parameters[i] is RuleParameterGroup ruleParameterGroup)
                        {
                            var param = FindParameterStartingWith(ruleParameterGroup.GroupParameters, name);
                            if (param != null)
                            {
                                lst.AddRange(param);
                            }
                        }

                        // если группа двухстрочная
                        if (parameters[i] is RuleParametersTwoColumnsGroup twoColumns)
                        {
                            var param = FindParameterStartingWith(twoColumns.ColumnOne?.GroupParameters, name);
                            if (param != null)
                            {
                                lst.AddRange(param);
                            }
                            param = FindParameterStartingWith(twoColumns.ColumnTwo?.GroupParameters, name);
                            if (param != null)
                            {
                                lst.AddRange(param);
                            }
                        }
                    }

                }
            }

            return lst;
        }

        /// <summary>
        /// Builds the full prefix list and returns its first element in depth-first order, or null
        /// when nothing matches.
        /// </summary>
        public static RuleParameterExtended FindParameterStartingWithFirst(this ObservableCollectionEx<RuleParameterExtended> parameters, string name)
        {
            var lst = parameters.FindParameterStartingWith(name);
            if (lst.Any())
            {
                return lst.First();
            }

            return null;
        }

        /// <summary>
        /// FirstOrDefault gives null when no name contains the text.
        /// </summary>
        public static RuleParameterExtended FindParameterContainingFirst(this ObservableCollectionEx<RuleParameterExtended> parameters, string name)
        {
            var lst = parameters.FindParameterContaining(name);

            return lst.FirstOrDefault();
        }

        /// <summary>
        /// string.Contains(string) compares ordinally and case-sensitively, so "stud" does not
        /// match "Stud". An empty search string matches every named item.
        /// </summary>
        public static System.Collections.Generic.List<RuleParameterExtended> FindParameterContaining(this ObservableCollectionEx<RuleParameterExtended> parameters, string name)
        {
            var lst = new System.Collections.Generic.List<RuleParameterExtended>();
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    if (parameters[i] != null)
                    {
                        if (!string.IsNullOrWhiteSpace(parameters[i].Name) && parameters[i].Name.Contains(name))
                        {
                            lst.Add(parameters[i]);

                        }

                        // если группа
                        if (parameters[i] is RuleParameterGroup ruleParameterGroup)
                        {
                            var param = FindParameterContaining(ruleParameterGroup.GroupParameters, name);
                            if (param != null)
                            {
                                lst.AddRange(param);
                            }
                        }

                        // если группа двухстрочная
                        if (parameters[i] is RuleParametersTwoColumnsGroup twoColumns)
                        {
                            var param = FindParameterContaining(twoColumns.ColumnOne?.GroupParameters, name);
                            if (param != null)
                            {
                                lst.AddRange(param);
                            }
                            param = FindParameterContaining(twoColumns.ColumnTwo?.GroupParameters, name);
                            if (param != null)
                            {
                                lst.AddRange(param);
                            }
                        }
                    }

                }
            }

            return lst;
        }

        #region Update values

        /// <summary>
        /// Each Update reader returns the named parameter's value, or the supplied default when the
        /// collection is null or the name is not found. How a found value is converted is left to
        /// the parameter's own Get methods.
        /// </summary>
        public static bool UpdateBoolean(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, bool defaulValue = false)
        {
            var param = parameters?.FindParameter(name);
            if (param != null)
            {
                return param.GetValueBoolean();
            }

            return defaulValue;
        }

        /// <summary>
        /// The default serves twice: it is the result when the parameter is missing, and it is
        /// passed to GetValueInteger for a parameter that is found.
        /// </summary>
        public static int UpdateInt(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, int defaultValue)
        {
            var param = parameters?.FindParameter(name);
            if (param != null)
            {
                return param.GetValueInteger(defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// doc and defaultValue are passed on to the parameter's length conversion. The default is
        /// returned directly only when the parameter is missing.
        /// </summary>
        public static double UpdateDoubleLength(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, Autodesk.Revit.DB.Document doc, double defaultValue)
        {
            var param = parameters?.FindParameter(name);
            if (param != null)
            {
                return param.GetLenghtValueDoubleFromDoubleOfFractional(doc, defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// The angle counterpart of UpdateDoubleLength, with the same flow.
        /// </summary>
        public static double UpdateDoubleAngle(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, Autodesk.Revit.DB.Document doc, double defaultValue)
        {
            var param = parameters?.FindParameter(name);
            if (param != null)
            {
                return param.GetAngleValueDoubleFromDoubleOfFractional(doc, defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// When T is a struct that is not an enum, the default is returned without any search.
        /// Otherwise Enum.Parse turns the parameter's string into T. It accepts member names
        /// case-sensitively and also numeric text, so "2" gives the value 2 even if no member
        /// defines it. Any parse failure, including a null or unknown string, is swallowed and the
        /// default returned.
        /// </summary>
        public static T UpdateEnum<T>(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, T defaulValue)
            where T : struct
        {
            if (typeof(T).IsEnum)
            {
                var param = parameters.FindParameter(name);
                if (param != null)
                {
                    try
                    {
                        return (T)System.Enum.Parse(typeof(T), param.GetValueString());
                    }
                    catch
                    {
                        // can't parse enum
                    }
                }
            }

            return defaulValue;
        }

        /// <summary>
        /// ValueString is returned even when it is empty or null, so the default applies only when
        /// the parameter is missing.
        /// </summary>
        public static string UpdateText(this ObservableCollectionEx<RuleParameterExtended> parameters, string name, string defaultValue)
        {
            var param = parameters?.FindParameter(name);
            if (param != null)
            {
                return param.ValueString;
            }

            return defaultValue;
        }

        #endregion
    }
}
