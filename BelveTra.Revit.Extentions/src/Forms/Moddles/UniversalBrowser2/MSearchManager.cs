/*
 * Searches a set of Revit family ids for families or family types whose name or selected type
 * parameter matches a text under a chosen condition. The constructor stores the family ids, the
 * search settings and the document. Search then resolves each id to a Family and picks one of
 * three modes from the localized SearchType string: family name, type name, or a type parameter
 * value obtained through GetSearchFrom. Every candidate string goes through CompareType with the
 * settings' text and condition. The matches build up in two instance-level sets, and Search
 * returns one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{

  public class MSearchManager
  {
    /// <summary>
    /// Ids to scan; null entries are skipped and ids that do not resolve to a Family are ignored.
    /// </summary>
    private HashSet<ElementId> Families { get; set; }
    private MSearchRequestManager SearchSettings { get; set; }

    /// <summary>
    /// Created once in the constructor and never cleared, so calling Search twice on one instance
    /// adds the second run's matches to the first run's.
    /// </summary>
    private HashSet<ElementId> FoundFamilies { get; set; }
    private HashSet<ElementId> FoundTypes { get; set; }

    private UIApplication _uiApp = null;
    private Document doc = null;

    /// <summary>
    /// GetSearchFrom matches SearchType against this text joined to a localized parameter label, so
    /// the settings must hold the combined string.
    /// </summary>
    public static string _prefix = "Type Parameter. ";


    public MSearchManager(HashSet<ElementId> families, MSearchRequestManager searchSettings, UIApplication uiApp, Document document)
    {
      FoundFamilies = new HashSet<ElementId>();
      FoundTypes = new HashSet<ElementId>();

      Families = families;
      SearchSettings = searchSettings;
      _uiApp = uiApp;
      doc = document;
    }

    /// <summary>
    /// Returns the matched family ids in family-name mode and the matched FamilySymbol ids in the
    /// other modes, or null when nothing matched rather than an empty set.
    /// </summary>
    public HashSet<ElementId> Search()
    {
      foreach (ElementId elementId in Families)
      {
        if (elementId != null)
        {
          // The mode is chosen by comparing with localized combo box text, so SearchType must
          // equal the UI string for the current language exactly or the parameter branch below
          // runs.
          if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyName"))
          {
            Element element = CollectorUtils.GetElement(doc, elementId);
            if (element != null && element is Family)
            {
              Family family = element as Family;
              if (CompareType(SearchSettings.SearchText, family.Name, false, SearchSettings.SearchCondition))
              {
                FoundFamilies.Add(elementId);
              }
            }
          }
          else
          if (SearchSettings.SearchType == Localization.GetString("comboBoxItemSearchControlSearchFamilyTypeName"))
          {
            // Type-name mode adds the ids of the matching FamilySymbols, not the id of the family
            // that owns them.
            Element element = CollectorUtils.GetElement(doc, elementId);
            if (element != null && element is Family)
            {
              Family family = element as Family;

              IEnumerable<FamilySymbol> famSymbols = ElementInfoUtils.Symbols(family);

              foreach (FamilySymbol famSymbol in famSymbols)
              {
                if (CompareType(SearchSettings.SearchText, famSymbol.Name, false, SearchSettings.SearchCondition))
                {
                  FoundTypes.Add(famSymbol.Id);
                }
              }
            }
          }
          else
          {
            // Any SearchType that names neither mode is treated as a type-parameter search, and
            // the value to compare is read through GetSearchFrom.
            Element element = CollectorUtils.GetElement(doc, elementId);
            if (element != null && element is Family)
            {
              Family family = element as Family;

              IEnumerable<FamilySymbol> famSymbols = ElementInfoUtils.Symbols(family);
              foreach (FamilySymbol fs in famSymbols)
              {
                if (CompareType(SearchSettings.SearchText, GetSearchFrom(fs), false, SearchSettings.SearchCondition))
                {
                  FoundTypes.Add(fs.Id);
                }
              }
            }
          }


        }
      }

      // Only family-name mode fills FoundFamilies, so this check in practice returns whichever set
      // the chosen mode filled.
      if (FoundFamilies.Count > 0) return FoundFamilies;
      else if (FoundTypes.Count > 0) return FoundTypes;

      return null;
    }


    /// <summary>
    /// Maps SearchType to one of eleven built-in type parameters and returns that parameter's value
    /// on the symbol as a string.
    /// </summary>
    public string GetSearchFrom(FamilySymbol fs)
    {
      try
      {


        string stringValue = "";
        // For example, if the label for type mark were "Type Mark", SearchType would have to be
        // "Type Parameter. Type Mark" to select this branch.
        if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_TYPE_MARK))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_TYPE_MARK);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.KEYNOTE_PARAM))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.KEYNOTE_PARAM);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_MODEL))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_MODEL);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_MANUFACTURER))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_MANUFACTURER);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_URL))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_URL);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.UNIFORMAT_DESCRIPTION))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.UNIFORMAT_DESCRIPTION);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.UNIFORMAT_CODE))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.UNIFORMAT_CODE);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_DESCRIPTION))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_DESCRIPTION);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.ALL_MODEL_COST))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.ALL_MODEL_COST);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.OMNICLASS_CODE))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.OMNICLASS_CODE);
        }
        else if (SearchSettings.SearchType == _prefix + LabelUtils.GetLabelFor(BuiltInParameter.OMNICLASS_DESCRIPTION))
        {
          stringValue = ParameterUtilsAc.GetParameterValueString(fs, BuiltInParameter.OMNICLASS_DESCRIPTION);
        }

        // An unmatched SearchType leaves the value as "", so the symbol is compared against an
        // empty string; a "does not contain" search for "abc" then matches every type.
        return stringValue;
      }
      catch 
      { 
      }

      // Any exception during the lookup also yields "", with the same effect as an unmatched
      // parameter.
      return "";
    }


    /// <summary>
    /// Returns true when fromS meets the condition relative to searchS; each condition is a
    /// separate localized string check, and an unrecognized condition leaves the result false.
    /// </summary>
    private bool CompareType( string searchS, string fromS, bool isDouble, string condition)
    {
      bool result = false;
      double searchD = 0;
      bool bSearchD = false;
      double fromD = 0;
      // Every call in Search passes false for isDouble, so only the string comparisons below run
      // there.
      if (isDouble)
      {
        //сепаратор чисел
        if (searchS.Contains('.'))
        {
          searchS.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }
        else if (searchS.Contains(','))
        {
          searchS.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }

        //сепаратор чисел
        if (fromS.Contains('.'))
        {
          fromS.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }
        else
        {
          fromS.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        }
      }

      if (isDouble)
      {
        if (Double.TryParse(searchS, out searchD))
        {
          bSearchD = true;
        }

        if (Double.TryParse(fromS, out fromD))
        {
          if (bSearchD) bSearchD = true;
        }
      }


      //равно
      if (condition == Localization.GetString("comboBoxItemSearchEquals"))
      {
        // Equals and does-not-equal compare strings exactly and case-sensitively, so "Door" does
        // not equal "door"; in numeric mode equality allows a 0.001 gap, so 2.0004 equals 2.
        if (!isDouble)
        {
          if (fromS == searchS) result = true;
        }
        else
        {
          if (Math.Abs(fromD - searchD) <= 0.001) result = true;
        }
      }

      //не равно
      if (condition == Localization.GetString("comboBoxItemSearchDoesNotEqual"))
      {
        if (!isDouble)
        {
          if (fromS != searchS) result = true;
        }
        else
        {
          if (fromD != searchD) result = true;
        }
      }

      //содержит
      if (condition == Localization.GetString("comboBoxItemSearchContains"))
      {
        if (!isDouble)
        {
          // The remaining conditions lower-case both strings first, so "Single Door" contains
          // "door"; in numeric mode these conditions always return false.
          if (fromS.ToLower().Contains(searchS.ToLower())) result = true;
        }
      }

      //не содержит
      if (condition == Localization.GetString("comboBoxItemSearchDoesNotContain"))
      {
        if (!isDouble)
        {
          if (!fromS.ToLower().Contains(searchS.ToLower())) result = true;
        }
      }

      //начинается со
      if (condition == Localization.GetString("comboBoxItemSearchBeginsWith"))
      {
        if (!isDouble)
        {
          // An empty search text matches every name under begins-with, because every string starts
          // with "".
          if (fromS.ToLower().StartsWith(searchS.ToLower())) result = true;
        }
      }

      //не начинается с
      if (condition == Localization.GetString("comboBoxItemSearchDoesNotBeginWith"))
      {
        if (!isDouble)
        {
          if (!fromS.ToLower().StartsWith(searchS.ToLower())) result = true;
        }
      }

      //заканчивается на
      if (condition == Localization.GetString("comboBoxItemSearchEndsWith"))
      {
        if (!isDouble)
        {
          if (fromS.ToLower().EndsWith(searchS.ToLower())) result = true;
        }
      }

      //не заканчивается на
      if (condition == Localization.GetString("comboBoxItemSearchDoesNotEndWith"))
      {
        if (!isDouble)
        {
          if (!fromS.ToLower().EndsWith(searchS.ToLower())) result = true;
        }
      }


      // The result is only ever set to true, so it stays false unless the branch for the given
      // condition succeeds.
      return result;

    }
  }

}
