using BelveTra.ElementUtils;
using BelveTra.Repository.Utilities;
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.FrmOutputLog.Views;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport
{
  /// <summary>
  /// Static collector shared by every assembly run. Each Log overload stamps the entry with
  /// Assembly and MainElement as they are at that moment, so call InitCurrent before logging for a
  /// new assembly.
  /// </summary>
  public static class AssemblyErrorLoger
  {
    /// <summary>
    /// Init and PrepareForReport replace this list instead of clearing it, so a reference held from
    /// before those calls goes stale.
    /// </summary>
    public static List<AssemblyErrorLogItem> LogItems = new List<AssemblyErrorLogItem>();

    public static string SDCName = "-Various-";

    public static List<string> SDCNames = new List<string>();

    public static System.Windows.Media.ImageSource Icon = null;

    public static Element MainElement;
    public static AssemblyInstance Assembly;

    /// <summary>
    /// Starts a new batch by resetting the entries and the SDC names. Assembly and MainElement keep
    /// their last values.
    /// </summary>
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

    /// <summary>
    /// SDCNames keeps every name passed in, duplicates included, while SDCName holds only the
    /// latest.
    /// </summary>
    public static void InitCurrentSDCName(string sdcName)
    {
      SDCName = sdcName;
      SDCNames.Add(sdcName);
    }

    public static void ShowReportIfHasAnyItems()
    {
      // A batch holding only AssemblyCreated entries counts as nothing to report, so no window
      // opens.
      if (LogItems.Count > 0 && !LogItems.All(x => x.TypeOfLogItem == ReportItemType.AssemblyCreated))
      {
        PrepareForReport();


        AssemblyReport report = new AssemblyReport("");
        report.Title = Ac.Mui.Localization.GetString("captionAssemblyCreateUpdateReport", "Assembly Create/Update Report");
        report.groupboxInfo.Visibility = System.Windows.Visibility.Collapsed;
        if (Icon != null)
          report.Icon = Icon;

        BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(report, "ReportWindowSettings.xml");
        BelveTra.Common.UI.RevitOwnerWindowHandler.SetOwner(report);
        report.ShowDialog();
      }
    }

    public static void ShowReport()
    {
      PrepareForReport();

      AssemblyReport report = new AssemblyReport("");
      report.Title = Ac.Mui.Localization.GetString("captionAssemblyCreateUpdateReport", "Assembly Create/Update Report");
      if (Icon != null)
        report.Icon = Icon;

      BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(report, "ReportWindowSettings.xml");
      BelveTra.Common.UI.RevitOwnerWindowHandler.SetOwner(report);
      // In these configurations the window is also bound to a second settings file, after the
      // shared one.
      if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation())
        BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(report, "AssemblyErrorLoger.xml");
      report.ShowDialog();
    }
    public static void ShowReportFraming()
    {
      PrepareForReport();

      AssemblyReport report = new AssemblyReport("");
      report.Title = Ac.Mui.Localization.GetString("captionAssemblyCreateUpdateReport", "Assembly Create/Update Report");
      BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(report, "ReportWindowSettings.xml");
      // Replaces the ViewName order set by PrepareForReport with ordering by Message.
      LogItems = LogItems.OrderBy(x => x.Message).ToList();
      BelveTra.Common.UI.RevitOwnerWindowHandler.SetOwner(report);
      // Show rather than ShowDialog, so this call returns while the window stays open.
      report.Show();
    }

    /// <summary>
    /// Removes entries that repeat assembly name, message and view name, then orders by ViewName.
    /// On an exception, LogItems keeps the result of the last step that finished.
    /// </summary>
    private static void PrepareForReport()
    {
      try
      {
        LogItems = LogItems.Distinct(new AssemblyErrorLogItemComparer()).ToList();
        LogItems = LogItems.OrderBy(x => x.ViewName).ToList();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Logging never throws. Any failure while building the entry drops it silently.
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
    /// A newline is added only when both parts are non-blank: "A" and "B" give "A\nB", while "" and
    /// "B" give "B".
    /// </summary>
    private static string GetMessage(ReportItemType typeOfLogItem, string subMessage)
    {
      var msg = GetString(typeOfLogItem);
      if (!string.IsNullOrWhiteSpace(msg) && !string.IsNullOrWhiteSpace(subMessage))
        msg += "\n";
      msg += subMessage;
      return msg;
    }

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
    /// Types without a returning case yield an empty string, so their message is only the
    /// sub-message.
    /// </summary>
    private static string GetString(ReportItemType typeOfLogItem)
    {
      try
      {
        switch (typeOfLogItem)
        {
          case ReportItemType.NoAssemblyRotationTransformSet:
            return SmartAssembliesML.GetString(SmartAssemblies.warnNoAssemblyRotationTransformSet);
          case ReportItemType.AssemblyTypeNameWasNotUnque:
            break;
          case ReportItemType.AssemblyNameAlreadyExisted:
            break;
          case ReportItemType.AssemblyViewCreationNotAllowed:
            return SmartAssembliesML.GetString(SmartAssemblies.warnAssemblyViewCreationNotAllowed);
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
            // This text is fixed English, not looked up through SmartAssembliesML.
            return "Calculate assembly weight warnings.";
          case ReportItemType.MainElementHasNoMaterial:
            return SmartAssembliesML.GetString(SmartAssemblies.warnMainElementHasNoMaterial);
          case ReportItemType.MainElementMaterialDoesNotMatchAnyFaceMaterial:
            return SmartAssembliesML.GetString(SmartAssemblies.warnMainElementMaterialDoesNotMatchAnyFaceMaterial);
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



    /// <summary>
    /// Builds a one-assembly table and logs the localized prefix, then cells 0 and 3 of its first
    /// row joined by a space. An empty table throws, and nothing is logged.
    /// </summary>
    public static void Log(ReportItemType reportItemType, Tuple<Autodesk.Revit.DB.AssemblyInstance, List<Tuple<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.Element, GravityPointManager.GravityPointMissinCommponent, GravityPointManager.GravityPointErroLogItemTextData>>> materialsWarningsForWeight)
    {
      try
      {
        var dt = GravityPointManager.CreateDataTableAssmblies(new List<Tuple<Autodesk.Revit.DB.AssemblyInstance, List<Tuple<Autodesk.Revit.DB.ElementId, Autodesk.Revit.DB.Element, GravityPointManager.GravityPointMissinCommponent, GravityPointManager.GravityPointErroLogItemTextData>>>>() { materialsWarningsForWeight }, "Warning Message");
        var str = SmartAssembliesML.GetString(SmartAssemblies.warnCalculateAssemblyWeightFailed);
        var txt = str + dt.Rows[0][0].ToString() + " " + dt.Rows[0][3].ToString();


        LogItems.Add(new AssemblyErrorLogItem(Assembly, MainElement, txt, reportItemType));
      }
      catch
      {
      }
    }
  }

  /// <summary>
  /// Two entries are equal when assembly name, message and view name all match.
  /// </summary>
  public class AssemblyErrorLogItemComparer : IEqualityComparer<AssemblyErrorLogItem>
  {
    public bool Equals(AssemblyErrorLogItem x, AssemblyErrorLogItem y)
    {
      try
      {
        // A null argument throws here, is caught, and counts as not equal.
        if (x.AssemblyName == y.AssemblyName && x.Message == y.Message && x.ViewName == y.ViewName)
          return true;
      }
      catch
      {

      }
      return false;
    }

    /// <summary>
    /// Every entry hashes to 0, so Distinct compares each pair with Equals. A hash that differs for
    /// entries Equals treats as the same would let duplicates through.
    /// </summary>
    public int GetHashCode(AssemblyErrorLogItem obj)
    {
      return 0;
    }
  }
}
