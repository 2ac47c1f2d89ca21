/*
 * Opens the assembly create/update report over the Revit window, after PrepareForReport has run.
 * The three entry points differ. ShowReportIfHasAnyItems opens a modal window only when some
 * logged item is not AssemblyCreated, and it hides the info group box. ShowReport always opens a
 * modal window. ShowReportFraming orders LogItems by message and opens a window that does not
 * block.
 */
using BelveTra.Utilities.AppDomainUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport
{
  // Piece of AssemblyErrorLoger split off (unchanged behaviour): the report window. The logging itself builds without it.
  public static partial class AssemblyErrorLoger
  {
    public static void ShowReportIfHasAnyItems()
    {
      // An empty log opens nothing, and so does a log that holds only AssemblyCreated items.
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
      // In the wood framing, CLT or smart documentation domains, the window's settings are bound a
      // second time, to AssemblyErrorLoger.xml, after ReportWindowSettings.xml.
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
      // LogItems is replaced here by a new list ordered by message, after the report window is
      // built.
      LogItems = LogItems.OrderBy(x => x.Message).ToList();
      BelveTra.Common.UI.RevitOwnerWindowHandler.SetOwner(report);
      // Show returns at once, unlike ShowDialog, so the caller goes on while the report stays
      // open.
      report.Show();
    }

  }
}
