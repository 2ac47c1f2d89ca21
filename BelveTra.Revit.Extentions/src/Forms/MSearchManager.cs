/*
 * Finds families or family types whose names match a search request, starting from a set of
 * element ids. The constructor stores the ids, the request, the UI application and the document,
 * and creates two empty result sets. Search resolves each id in the document. It then checks
 * either the family name or each family symbol's name against the request text through CompareType
 * and records the matches. Both the search type and the condition are chosen by comparing them
 * with localized strings, so the request must carry text from the same Localization source. The
 * result sets live on the instance, so calling Search a second time adds to the earlier matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelveTra.Revit.Extentions.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit;
using BelveTra.ElementUtils;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Forms
{
    public class MSearchManager
    {
        UIApplication _uiApp = null;
        
        /// <summary>
        /// Document in which the ids are resolved to elements.
        /// </summary>
        Document doc = null;

        private HashSet<ElementId> Families { get; set; } = null;

        private MSearchRequestManager SearchSettings { get; set; } = null;

        /// <summary>
        /// Ids of families whose own name matched; filled only in family name mode.
        /// </summary>
        private HashSet<ElementId> FoundFamilies { get; set; } = null;

        /// <summary>
        /// Ids of family symbols whose name matched; filled only in type name mode, and holding
        /// symbol ids rather than family ids.
        /// </summary>
        private HashSet<ElementId> FoundTypes { get; set; } = null;

        public MSearchManager(HashSet<ElementId> families,
                              MSearchRequestManager searchSettings,
                              UIApplication uiApp,
                              Document document)
        {
            FoundFamilies = new HashSet<ElementId>();
            FoundTypes = new HashSet<ElementId>();
            Families = families;
            SearchSettings = searchSettings;
            _uiApp = uiApp;
            doc = document;
        }

        /// <summary>
        /// Returns the family matches if there are any, otherwise the type matches if there are
        /// any, otherwise null, so callers must check for null rather than for an empty set.
        /// Example: in type name mode with Contains and text "1", two families with symbols "A-1"
        /// and "B-2" give a set holding only the id of "A-1".
        /// </summary>
        public HashSet<ElementId> Search()
        {
            foreach (ElementId eId in Families)
            {
                // Null ids in the set are skipped.
                if (eId != null)
                {
                    // The search type is matched against the localized combo box text, so text
                    // from another language matches neither branch and nothing is found.
                    if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyName"))
                    {
                        var element = CollectorUtils.GetElement(doc, eId);
                        // Ids that do not resolve to a Family, such as symbols or other elements,
                        // are ignored.
                        if (element != null && element is Family)
                        {
                            Family family = element as Family;
                            // Names are always compared as text here, because isDouble is passed
                            // as false.
                            if (CompareType(SearchSettings.SearchText, family.Name, false, SearchSettings.SearchCondition))
                            {
                                FoundFamilies.Add(eId);
                            }
                        }
                    }
                    else if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"))
                    {
                        var element = CollectorUtils.GetElement(doc, eId);
                        if (element != null && element is Family)
                        {
                            Family family = element as Family;

                            // Each type of the family is tested by its own name.
                            foreach (var familySymbol in family.Symbols())
                            {
                                if (CompareType(SearchSettings.SearchText, familySymbol.Name, false, SearchSettings.SearchCondition))
                                {
                                    FoundTypes.Add(familySymbol.Id);
                                }
                            }
                        }
                    }
                }
            }

            if (FoundFamilies.Count > 0)
            {
                return FoundFamilies;
            }
            else if (FoundTypes.Count > 0)
            {
                return FoundTypes;
            }
            else
            {
                return null;
            }


        }

        /// <summary>
        /// Returns whether fromS matches searchS under the localized condition; a condition that
        /// matches none of the branches leaves the result false. With isDouble false only the
        /// string checks apply. Equality is case-sensitive, while the contains, begins-with and
        /// ends-with checks lower-case both sides first. Example: searchS "door" and fromS "Single
        /// Door" give true for Contains and false for Equals.
        /// </summary>
        private bool CompareType(string searchS, string fromS, bool isDouble, string condition)
        {
            bool res = false;
            double searchD = 0;
            bool isSearchDouble = false;
            double fromD = 0;

            if (isDouble)
            {
                if (searchS.Contains('.'))
                {

                    searchS.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
                else if (searchS.Contains(','))
                {
                    searchS.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }

                if (fromS.Contains('.'))
                {
                    fromS.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
                else
                {
                    fromS.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }

            }

            // In numeric mode both strings are parsed with the current culture, and a string that
            // fails to parse leaves its value at 0.
            if (isDouble)
            {
                if (Double.TryParse(searchS, out searchD))
                {
                    isSearchDouble = true;
                }

                if (Double.TryParse(fromS, out fromD))
                {
                    if (isSearchDouble)
                    {
                        isSearchDouble = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchEquals"))
            {
                if (!isDouble)
                {
                    if (fromS == searchS)
                    {
                        res = true;
                    }
                }
                else
                {
                    // Numeric equality allows a tolerance of 0.001, so 2.0004 counts as equal to
                    // 2.0.
                    if (Math.Abs(fromD - searchD) <= 0.001)
                    {
                        res = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchDoesNotEqual"))
            {
                if (!isDouble)
                {
                    if (fromS != searchS)
                    {
                        res = true;
                    }
                }
                else
                {
                    // Numeric inequality is exact and does not use the tolerance that equality
                    // uses.
                    if (fromD != searchD)
                    {
                        res = true;
                    }
                }
            }

            // The text-only conditions have no numeric branch, so in numeric mode they return
            // false. An empty searchS makes the contains, begins-with and ends-with checks true
            // and their negated forms false.
            if (condition == Localization.GetString("comboBoxItemSearchContains"))
            {
                if (!isDouble)
                {
                    if (fromS.ToLower().Contains(searchS.ToLower()))
                    {
                        res = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchDoesNotContain"))
            {
                if (!isDouble)
                {
                    if (!fromS.ToLower().Contains(searchS.ToLower()))
                    {
                        res = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchBeginsWith"))
            {
                if (!isDouble)
                {
                    if (fromS.ToLower().StartsWith(searchS.ToLower()))
                    {
                        res = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchDoesNotBeginWith"))
            {
                if (!isDouble)
                {
                    if (!fromS.ToLower().StartsWith(searchS.ToLower()))
                    {
                        res = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchEndsWith"))
            {
                if (!isDouble)
                {
                    if (fromS.ToLower().EndsWith(searchS.ToLower()))
                    {
                        res = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchDoesNotEndWith"))
            {
                if (!isDouble)
                {
                    if (!fromS.ToLower().EndsWith(searchS.ToLower()))
                    {
                        res = true;
                    }
                }
            }

            return res;

        }
    }
}
