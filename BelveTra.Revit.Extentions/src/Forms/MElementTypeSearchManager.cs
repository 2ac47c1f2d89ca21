/*
 * Narrows a set of element ids to those whose element type matches the user's search settings,
 * either on the family name or on the type name. The constructor stores the candidate ids, the
 * settings object and the document. Search resolves each id through CollectorUtils.GetElement,
 * keeps only ElementType elements, and passes the chosen name, the search text and the condition
 * to CompareType. The search mode and the condition are recognised by comparing them with
 * localized strings from Localization.GetString, so the settings must hold text in the same UI
 * language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using Ac.Mui;

using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// Filters a given set of element ids by family name or by type name. Matches are returned
    /// either as families or as types, depending on the search mode chosen in the dialog.
    /// </summary>
    public class MElementTypeSearchManager
    {
        /// <summary>
        /// Candidate ids to test; null entries are skipped by Search.
        /// </summary>
        private HashSet<ElementId> Families { get; set; }
        private MSearchRequestManager SearchSettings { get; set; }
        /// <summary>
        /// Both result sets are created once in the constructor and never cleared, so calling
        /// Search twice on one instance also returns the earlier matches.
        /// </summary>
        private HashSet<ElementId> FoundFamilies { get; set; }
        private HashSet<ElementId> FoundTypes { get; set; }

        private UIApplication _uiApp = null;
        private Document doc = null;

        public MElementTypeSearchManager(HashSet<ElementId> families, MSearchRequestManager searchSettings,
            UIApplication uiApp, Document document)
        {
            FoundFamilies = new HashSet<ElementId>();
            FoundTypes = new HashSet<ElementId>();

            Families = families;
            SearchSettings = searchSettings;
            _uiApp = uiApp;
            doc = document;
        }

        public HashSet<ElementId> Search()
        {
            foreach (var x in Families)
            {
                if (x != null)
                {
                    // The mode is compared with the localized combo-box text for each element. If
                    // the mode matches neither text, nothing is added and Search returns null.
                    if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyName"))
                    {
                        var element = CollectorUtils.GetElement(doc, x);                 
                        // Elements that are missing or are not ElementType are skipped, because
                        // only types carry both FamilyName and Name.
                        if (element != null && element is ElementType)
                        {
                            var type = element as ElementType;
                            if (CompareType(SearchSettings.SearchText, type.FamilyName, false, SearchSettings.SearchCondition))
                            {
                                // The id added is that of the matching type, not of its family, so
                                // several types of one family each add their own id.
                                FoundFamilies.Add(x);
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }                   
                    else if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"))
                    {
                        //другие виды элементов
                        var element = CollectorUtils.GetElement(doc, x);
                        if (element != null && element is ElementType)
                        {
                            var type = element as ElementType;
                            if (CompareType(SearchSettings.SearchText, type.Name, false, SearchSettings.SearchCondition))
                            {
                                // type.Id is the same id as x here, since type is the element
                                // resolved from x.
                                FoundTypes.Add(type.Id);
                            }
                        }
                    }
                }
            }

            // Family-name mode fills only FoundFamilies and type-name mode only FoundTypes, so
            // this picks whichever set the active mode filled. When nothing matched, the result is
            // null rather than an empty set, and callers must check for null.
            if(FoundFamilies.Count > 0)
            {
                return FoundFamilies;
            }
            else if(FoundTypes.Count > 0)
            {
                return FoundTypes;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true when fromS satisfies the localized condition against searchS. Both calls in
        /// Search pass isDouble as false, so they use only the text comparisons. A condition that
        /// matches none of the known strings gives false.
        /// </summary>
        private bool CompareType(string searchS, string fromS, bool isDouble, string condition)
        {
            bool result = false;

            double d1 = 0.0;
            bool isD1 = false;
            double d2 = 0.0;

            if (isDouble)
            {
                // The separator is normalized to the current culture, so "2.5" and "2,5" both
                // parse as 2.5. For searchS, only one separator kind is replaced, with '.' checked
                // first.
                if (searchS.Contains('.'))
                {
                    searchS = searchS.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
                else if (searchS.Contains(','))
                {
                    searchS = searchS.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }

                if (fromS.Contains('.'))
                {
                    fromS = fromS.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
                else
                {
                    fromS = fromS.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
            }

            if (isDouble)
            {
                // When a parse fails, the value stays 0.0, so unparseable text compares as zero in
                // the numeric branches.
                if (double.TryParse(searchS, out d1))
                {
                    isD1 = true;
                }

                if (double.TryParse(fromS, out d2))
                {
                    if (isD1)
                    {
                        isD1 = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchEquals"))
            {
                if (!isDouble)
                {
                    // Text equality is exact and case-sensitive, unlike the conditions below,
                    // which lower-case both sides first.
                    if (fromS == searchS)
                    {
                        result = true;
                    }
                }
                else//Double
                {
                    // Numeric equality allows a tolerance: for example, 2.5 and 2.5004 differ by
                    // 0.0004 ≤ 0.001 and count as equal.
                    double delta = Math.Abs(d2 - d1);
                    if (delta <= 0.001)
                    {
                        result = true;
                    }
                }
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotEqual"))
            {
                if (!isDouble)
                {
                    if (fromS != searchS)
                    {
                        result = true;
                    }
                }
                else//Double
                {
                    if (d2 != d1)
                    {
                        result = true;
                    }
                }
            }
            // For example, searchS "wall" and fromS "Basic Wall" match, since both sides are
            // lower-cased. In numeric mode this and the remaining conditions leave result false.
            if (condition == Localization.GetString("comboBoxItemSearchContains"))
            {
                if (!isDouble)
                {
                    if (fromS.ToLower().Contains(searchS.ToLower()))
                    {
                        result = true;
                    }
                }
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotContain"))
            {
                if (!isDouble)
                {
                    if (!fromS.ToLower().Contains(searchS.ToLower()))
                    {
                        result = true;
                    }
                }
            }
            // "basic" begins "Basic Wall" and matches, but "wall" does not; it would match only
            // EndsWith.
            if (condition == Localization.GetString("comboBoxItemSearchBeginsWith"))
            {
                if (!isDouble)
                {
                    if (fromS.ToLower().StartsWith(searchS.ToLower()))
                    {
                        result = true;
                    }
                }
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotBeginWith"))
            {
                if (!isDouble)
                {
                    if (!fromS.ToLower().StartsWith(searchS.ToLower()))
                    {
                        result = true;
                    }
                }
            }
            if (condition == Localization.GetString("comboBoxItemSearchEndsWith"))
            {
                if (!isDouble)
                {
                    if (fromS.ToLower().EndsWith(searchS.ToLower()))
                    {
                        result = true;
                    }
                }
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotEndWith"))
            {
                if (!isDouble)
                {
                    if (!fromS.ToLower().EndsWith(searchS.ToLower()))
                    {
                        result = true;
                    }
                }
            }

            // The condition checks are independent ifs, so at most the one block matching the
            // condition string can set result.
            return result;
        }
    }
}
