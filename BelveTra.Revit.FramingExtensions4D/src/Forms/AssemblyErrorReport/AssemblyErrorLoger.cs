/*
 * Collects assembly warnings into a shared static list for later display. Init clears the list and
 * the SDC name state, InitCurrent sets the assembly and main element that each Log call attaches
 * to its item, and the Log overloads build a message and append an item. A message joins a
 * localized text, chosen by item type, with a sub-message from the caller. All callers share this
 * one static state, so Init and InitCurrent must run before logging for an assembly; otherwise
 * items carry the previous assembly's context. Every Log overload swallows exceptions, so an entry
 * that fails is dropped silently.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport
{
  public static partial class AssemblyErrorLoger
  {
    /// <summary>
    /// Shared by every Log overload; Init replaces it with a new empty list rather than clearing
    /// the existing one.
    /// </summary>
    public static List<AssemblyErrorLogItem> LogItems = new List<AssemblyErrorLogItem>();

    /// <summary>
    /// Holds the name from the latest InitCurrentSDCName call; Init resets it to "-Various-".
    /// </summary>
    public static string SDCName = "-Various-";

    /// <summary>
    /// Duplicates are kept, because each InitCurrentSDCName call appends even when the name is
    /// already present.
    /// </summary>
    public static List<string> SDCNames = new List<string>();

    public static System.Windows.Media.ImageSource Icon = null;

    /// <summary>
    /// Both fields are read when each Log call runs, so items logged after a new InitCurrent get
    /// the new assembly and element.
    /// </summary>
    public static Element MainElement;
    public static AssemblyInstance Assembly;

    public static void Init()
    {
      LogItems = new List<AssemblyErrorLogItem>();

      SDCName = "-Various-";

      SDCNames = new List<string>();
    }

    public static void InitCurrent(AssemblyInstance assembly, Element mainElement)
    {
      Assembly = assembly;
      MainElement = mainElement;
    }

    public static void InitCurrentSDCName(string sdcName)
    {
      SDCName = sdcName;
      SDCNames.Add(sdcName);
    }

    private static void PrepareForReport()
    {
      try
      {
        // The comparer's hash is always 0, so Distinct checks every item against the others with
        // Equals. Items with equal assembly name, message and view name collapse into the first
        // one, and the sort by view name follows. If either step throws, the list keeps whatever
        // was assigned before that step.
        LogItems = LogItems.Distinct(new AssemblyErrorLogItemComparer()).ToList();
        LogItems = LogItems.OrderBy(x => x.ViewName).ToList();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Logs with no view and an empty sub-message, so the message is only the type's text, which
    /// can itself be empty.
    /// </summary>
    public static void Log(ReportItemType typeOfLogItem)
    {
      try
      {
        var msg = GetMessage(typeOfLogItem, "");
        LogItems.Add(new AssemblyErrorLogItem(Assembly, MainElement, msg, typeOfLogItem));
      }
      catch
      {
      }
    }


    public static void Log(ReportItemType typeOfLogItem, View v, string subMessage)
    {
      try
      {
        var msg = GetMessage(typeOfLogItem, subMessage);
        LogItems.Add(new AssemblyErrorLogItem(Assembly, MainElement, msg, v, typeOfLogItem));
      }
      catch
      {
      }
    }
    public static void Log(ReportItemType typeOfLogItem, string subMessage)
    {
      try
      {
        var msg = GetMessage(typeOfLogItem, subMessage);

        LogItems.Add(new AssemblyErrorLogItem(Assembly, MainElement, msg, typeOfLogItem));
      }
      catch
      {
      }
    }

    /// <summary>
    /// For example, type text "A" with sub-message "B" gives "A\nB". No newline is added when
    /// either part is blank, so "" with "B" gives "B".
    /// </summary>
    private static string GetMessage(ReportItemType typeOfLogItem, string subMessage)
    {
      var msg = GetString(typeOfLogItem);
      if (!string.IsNullOrWhiteSpace(msg) && !string.IsNullOrWhiteSpace(subMessage))
        msg += "\n";
      msg += subMessage;
      return msg;
    }

    /// <summary>
    /// A null v throws when ViewName is read, and the catch drops the entry.
    /// </summary>
    public static void Log(ReportItemType typeOfLogItem, IViewConfigItem v, string subMessage)
    {
      try
      {
        var msg = GetMessage(typeOfLogItem, subMessage);
        LogItems.Add(new AssemblyErrorLogItem(Assembly, MainElement, msg, v.ViewName, typeOfLogItem));
      }
      catch
      {
      }
    }

    /// <summary>
    /// Only six types return text. Every other type breaks out of the switch and reaches the final
    /// empty return, as does any exception from the resource lookup.
    /// </summary>
    private static string GetString(ReportItemType typeOfLogItem)
    {
      try
      {
        switch (typeOfLogItem)
        {
          case ReportItemType.NoAssemblyRotationTransformSet:
            return SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnNoAssemblyRotationTransformSet);
          case ReportItemType.AssemblyTypeNameWasNotUnque:
            break;
          case ReportItemType.AssemblyNameAlreadyExisted:
            break;
          case ReportItemType.AssemblyViewCreationNotAllowed:
            return SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnAssemblyViewCreationNotAllowed);
          case ReportItemType.SettingAssemblyViewNameFailed:
            break;
          case ReportItemType.ViewTemplateIsInvalidForView:
            break;
          case ReportItemType.TitleBlockNotFoundInCurentProject:
            break;
          case ReportItemType.SheetNumberWasNotUnique:
            break;
          case ReportItemType.CannotFindViewConfigurationInAssemblyConfig:
            break;
          case ReportItemType.ViewTemplateNotFoundInCurrentProject:
            break;
          case ReportItemType.SheetTemplatesContainsSameView:
            break;
          case ReportItemType.CalculateAssemblyWeightFailed:
            // Unlike the other cases, this text is a fixed string and is not looked up in the
            // resources.
            return "Calculate assembly weight warnings.";
          case ReportItemType.MainElementHasNoMaterial:
            return SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnMainElementHasNoMaterial);
          case ReportItemType.MainElementMaterialDoesNotMatchAnyFaceMaterial:
            return SmartAssembliesML.GetString(Resources.ML.SmartAssemblies.warnMainElementMaterialDoesNotMatchAnyFaceMaterial);
          case ReportItemType.DimensonTypeNotFoundnCurrentProject:
            break;
          case ReportItemType.TextNoteTypeNotFoundInCurrentProject:
            break;
          case ReportItemType.TagElementsFailed:
            break;
        }
      }
      catch
      {
      }
      return "";
    }



  }

  /// <summary>
  /// Two items match when their assembly name, message and view name are equal. A null item throws
  /// on property access, which is caught and treated as not equal.
  /// </summary>
  public class AssemblyErrorLogItemComparer : IEqualityComparer<AssemblyErrorLogItem>
  {
    public bool Equals(AssemblyErrorLogItem x, AssemblyErrorLogItem y)
    {
      try
      {
        if (x.AssemblyName == y.AssemblyName && x.Message == y.Message && x.ViewName == y.ViewName)
          return true;
      }
      catch
      {

      }
      return false;
    }

    public int GetHashCode(AssemblyErrorLogItem obj)
    {
      // A constant hash puts every item in the same bucket, so hashed operations fall back to
      // Equals for each pair of items.
      return 0;
    }
  }
}
