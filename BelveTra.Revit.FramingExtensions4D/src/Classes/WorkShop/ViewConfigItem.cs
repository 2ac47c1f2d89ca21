/*
 * Renames a Revit view to a prefixed name and, optionally, writes failures to the assembly error
 * log. SetViewName makes one attempt, or, when retrying is enabled, tries numbered variants of the
 * name. It then confirms the result by reading the view's name back. Failures go to
 * LogSetViewNameFailed, which builds a localized warning containing the attempted name.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
  public class ViewConfigItem
  {
    public bool SetViewName (View view
                            ,string name
                            ,string viewNamePrefix = ""
                            ,bool tryToSetOtherNameIfFailedToSetPassedOne = false
                            ,bool addErrorsToLog = true
                            )
    {
      try
      {
        if (view != null &&
          !string.IsNullOrWhiteSpace (viewNamePrefix + name)
          )
        {
          if (tryToSetOtherNameIfFailedToSetPassedOne)
          {
            string viewName = name;
            // Up to five attempts, with the prefix added each time: with prefix "A-" and name
            // "Plan" the tries are A-Plan, A-Plan1, A-Plan2, A-Plan3 and A-Plan4.
            for (int i = 1; i <= 5; i++)
            {
              try
              {
                view.SetViewName (viewNamePrefix + viewName);
                break; // setting is successful -> break
              }
              catch
              {
                viewName = name + i;
              }
            }
          }
          else
          {
            // An exception here reaches the outer catch, which may log and returns false.
            view.SetViewName (viewNamePrefix + name);
          }
          // Compares, case-sensitively, with prefix plus the original name, not with any numbered
          // variant.
          if (string.Equals (view.GetViewName (), viewNamePrefix + name) == false)
          {
            if (addErrorsToLog)
              LogSetViewNameFailed (view, viewNamePrefix + name);
            return false;
          }
        }
      }
      catch
      {
        if (addErrorsToLog)
          LogSetViewNameFailed (view, viewNamePrefix + name);
        return false;
      }
      // Also reached when view is null or when the combined name is blank.
      return true;
    }

    /// <summary>
    /// Logs the view under SettingAssemblyViewNameFailed, formatting the localized warning around
    /// the full attempted name.
    /// </summary>
    private static void LogSetViewNameFailed (View view
                                             ,string viewName
                                             )
    {
      AssemblyErrorLoger.Log (ReportItemType.SettingAssemblyViewNameFailed
                            ,view
                            ,
                              string.Format (Resources.ML.SmartAssembliesML.GetString (Resources.ML.SmartAssemblies.warnSettingAssemblyViewNameFailed)
                                            ,viewName
                                            )
                            );
    }
  }
}
