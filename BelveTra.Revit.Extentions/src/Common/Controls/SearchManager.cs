/*
 * Filters a set of Revit element ids by name against the user's search settings and returns the
 * ids that match. Search reads the search type to choose between testing family names or the names
 * of each family's types. It passes every name to CompareType with the chosen condition. Matches
 * go into two sets that live on the instance, and the family set wins over the type set when the
 * result is picked.
 */
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTra.Revit.Extentions.Common.Controls {
    /// <summary>
    /// Each instance is bound to one document and one set of search settings, both fixed in the
    /// constructor.
    /// </summary>
    public class SearchManager {
        #region Fields

        private UIApplication _uiApp = null;
        /// <summary>
        /// Read once in the constructor and used to turn each id back into an element.
        /// </summary>
        private Document doc = null;
        #endregion

        #region Properties

        /// <summary>
        /// Ids of candidate families; null entries are skipped during the search.
        /// </summary>
        HashSet<ElementId> Families { get; set; }
        SearchRequestManager SearchSettings { get; set; }
        /// <summary>
        /// Created only in the constructor and never cleared, so a second call to Search adds to
        /// the hits from the first call.
        /// </summary>
        HashSet<ElementId> FoundFamilies { get; set; }
        HashSet<ElementId> FoundTypes { get; set; }
        #endregion

        public SearchManager(HashSet<ElementId> families, SearchRequestManager searchSettings, UIApplication uiApp) {
            FoundFamilies = new HashSet<ElementId>();
            FoundTypes = new HashSet<ElementId>();
            Families = families;
            SearchSettings = searchSettings;
            _uiApp = uiApp;
            // This dereferences ActiveUIDocument, so a document must be active when the manager is
            // built.
            doc = _uiApp.ActiveUIDocument.Document;
        }
        /// <summary>
        /// The mode is chosen by comparing SearchType with localized combo box labels. If it
        /// matches neither label, nothing is collected and the method returns null.
        /// </summary>
        public HashSet<ElementId> Search() {
            foreach (var item in Families) {
                if (item != null) {
                    // Both sides are text from the same localization source, so the check holds
                    // whatever the UI language is.
                    if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyName")) {
                        Element elem = CollectorUtils.GetElement(doc, item);
                        if (elem != null && elem is Family) {
                            var fam = elem as Family;
                            // For example, text "Door" with the contains condition matches a
                            // family named "Single Door".
                            if (CompareType(SearchSettings.SearchText, fam.Name, false, SearchSettings.SearchCondition)) {
                                FoundFamilies.Add(item);
                            }
                        }
                    } else if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName")) {
                        Element elem = CollectorUtils.GetElement(doc, item);
                        if (elem != null && elem is Family) {
                            var fam = elem as Family;
                            // In this mode the ids of the matching types are collected, not the id
                            // of their family.
                            foreach (var symb in fam.Symbols()) {
                                if (CompareType(SearchSettings.SearchText, symb.Name, false, SearchSettings.SearchCondition)) {
                                    FoundTypes.Add(symb.Id);
                                }
                            }
                        }
                    }
                }
            }

            // Family hits take precedence over type hits. A null return means nothing matched, so
            // callers must check for null before use.
            if (FoundFamilies.Count > 0) {
                return FoundFamilies;
            } else
                if (FoundTypes.Count > 0) {
                return FoundTypes;
            } else
                return null;
        }
        /// <summary>
        /// Each condition label is tested in turn, and each one can only set result to true. A
        /// condition that matches no label leaves result false. Search passes false for isDouble,
        /// so its matches go through the string branches.
        /// </summary>
        private bool CompareType(string searchS, string fromS, bool isDouble, string condition) {
            bool result = false;
            double searchD = 0;
            bool froomStringHasDouble = false;
            double fromD = 0;
            if (isDouble) {
                if (searchS.Contains('.')) {
                    searchS.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                } else if (searchS.Contains(',')) {
                    searchS.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
                if (fromS.Contains('.')) {
                    fromS.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                } else {
                    fromS.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
            }
            if (isDouble) {
                if (double.TryParse(searchS, out searchD)) {
                    froomStringHasDouble = true;
                }
                if (double.TryParse(fromS, out fromD)) {
                    if (froomStringHasDouble) {
                        froomStringHasDouble = true;
                    }
                }
            }

            if (condition == Localization.GetString("comboBoxItemSearchEquals")) {
                if (!isDouble ) {
                    // Equals and DoesNotEqual compare strings exactly, with case, while the other
                    // conditions lowercase both sides first.
                    if (fromS == searchS) {
                        result = true;
                    }
                } else {
                    // A tolerance of 0.001 absorbs rounding: 2.0005 against 2.0 gives a difference
                    // of 0.0005, which counts as equal.
                    if (Math.Abs(fromD - searchD) <= 0.001) {
                        result = true;
                    }
                }
                
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotEqual")) {
                if (!isDouble) {
                    if (fromS != searchS) {
                        result = true;
                    }
                } else {
                    if (fromD != searchD) {
                        result = true;
                    }
                }
                
            }
            if (condition == Localization.GetString("comboBoxItemSearchContains")) {
                if (!isDouble) {
                    // Empty search text is contained in every string, so with this condition every
                    // name matches.
                    if (fromS.ToLower().Contains(searchS.ToLower())) {
                        result = true;
                    }
                } 
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotContain")) {
                if (!isDouble) {
                    if (!fromS.ToLower().Contains(searchS.ToLower())) {
                        result = true;
                    }
                } 
            }
            if (condition == Localization.GetString("comboBoxItemSearchBeginsWith")) {
                if (!isDouble) {
                    // For example, "door" begins "Door Single" once both are lowercased, but does
                    // not begin "Single Door".
                    if (fromS.ToLower().StartsWith(searchS.ToLower())) {
                        result = true;
                    }
                } 
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotBeginWith")) {
                if (!isDouble) {
                    if (!fromS.ToLower().StartsWith(searchS.ToLower())) {
                        result = true;
                    }
                }
                
            }
            if (condition == Localization.GetString("comboBoxItemSearchEndsWith")) {
                if (!isDouble) {
                    if (fromS.ToLower().EndsWith(searchS.ToLower())) {
                        result = true;
                    }
                } 
            }
            if (condition == Localization.GetString("comboBoxItemSearchDoesNotEndWith")) {
                if (!isDouble) {
                    if (!fromS.ToLower().EndsWith(searchS.ToLower())) {
                        result = true;
                    }
                }
                
            }

            return result;
        }
    }
}
