/*
 * Watches the framing, opening and details configurations selected on the main window. When one is
 * marked invalid, it takes the logged missing-type entries for that configuration's GUID and tags
 * each with the tree tab and provider that hold its type. It then shows a report form. The
 * report's two buttons pass that filtered list, kept in _currentConfigurationLogItems, either to a
 * library family loader or to a type builder, then close the window. Each report's refresh
 * callback clears the configuration's entries and revalidates it. A valid result closes the report
 * and re-runs the window's selection handler; otherwise the matching changed handler runs again
 * and shows a new report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelveTra.ElementUtils.ReflectionUtils;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Validation
{
  /// <summary>
  /// The constructor assigns, rather than adds, the window's ConfigurationChanged and
  /// OpenningConfigurationChanged delegates, so the instance built last for a window is the one
  /// that receives those notifications.
  /// </summary>
  public class FrameCongihurationMissingTypesValidator
  {
    private readonly MainWindow _form;
    /// <summary>
    /// Built on first access, so the loader captures the document and the value of
    /// GlobalTransaction.Transaction at the moment Load is first clicked, not at construction time.
    /// </summary>
    private readonly Lazy<LoadMissingTypesFromLibraryService> _familyLoader;
    private readonly BuildMissingTypesService _typesBuilder;
    /// <summary>
    /// Optional; when null, the report buttons close only the main window.
    /// </summary>
    private readonly WeakAction _closeParentForm;

    /// <summary>
    /// The list the report buttons act on. Each shown report replaces it, so it holds the entries
    /// of the most recently reported configuration.
    /// </summary>
    public List<AssemblyErrorLogItemFraming> _currentConfigurationLogItems =
      new List<AssemblyErrorLogItemFraming>();

    public FrameCongihurationMissingTypesValidator(MainWindow form, Document doc, WeakAction closeParentForm = null)
    {
      _closeParentForm = closeParentForm;
      _form = form;
      _form.ConfigurationChanged = FrameConfigurationChanged;
      _form.OpenningConfigurationChanged = OpeningConfigurationChanged;

      _familyLoader = new Lazy<LoadMissingTypesFromLibraryService>(() =>
        new LoadMissingTypesFromLibraryService(doc, GlobalTransaction.Transaction));

      _typesBuilder = new BuildMissingTypesService(doc);
    }

    /// <summary>
    /// Handles a framing configuration change. A null or valid configuration only closes the
    /// framing report; an invalid one is reported entry by entry.
    /// </summary>
    private void FrameConfigurationChanged(FrameConfigurationInfo config)
    {
      try
      {
        if (config != null && !config.IsValid)
        {
          FrameConfigurationInfo _c = config;
          // A new list of this configuration's non-null entries, matched by FramingUid against the
          // configuration GUID, so edits to the global log further down do not change it.
          List<AssemblyErrorLogItemFraming> logItsTmp = FramingMissingTypesErrorLoger.LogItems
            .Where(x => x != null)
            .Where(x =>
              x.FramingUid == _c.GUID)
            .ToList();

          int logItsTmpCount = logItsTmp.Count;

          int removeCouns = logItsTmp.Count;
          // With no logged entries the configuration is treated as valid: the report closes, the
          // flag is set, matching entries are cleared and the window's selection handler is re-run
          // so the window reflects the change.
          if (removeCouns == 0)
          {
            FramingMissingTypesErrorLoger.CloseForm();
            config.IsValid = true;
            FramingMissingTypesErrorLoger.LogItems.RemoveAll(x => x != null
                                                                  && x.FramingUid == _c.GUID
            );

            _form.cbConfigs_SelectionChanged(new ComboBox(), null);
          }
          else
          {
            // Walks every tab and every provider under it, using reflection to collect the
            // provider's type-info properties. Each entry whose type is found gets LocationOnForm
            // as "tab -> provider"; for example, tab "Walls" with provider "Studs" gives "Walls ->
            // Studs". Later matches overwrite earlier ones.
            foreach (NameIRuleParameterProviderExtended name in _form.WPF.TreeTabs)
            {
              foreach (IRuleParameterExtendedProvider ruleParamProvider in name.RuleParamProvider)
              {
                List<CommonTypeInfoBase> listCti =
                  ReflectionUtils.FindPropertiesOfTypeFramingMissingTypesReport<CommonTypeInfoBase>(
                    ruleParamProvider);

                List<SerializedType> listSt =
                  ReflectionUtils.FindPropertiesOfTypeFramingMissingTypesReport<SerializedType>(ruleParamProvider);

                if (listCti.Count > 0)
                {
                  foreach (AssemblyErrorLogItemFraming logItem in logItsTmp)
                  {
                    if (logItem.TypeInfo != null)
                    {
                      // Both lookups must find an item before the location is written.
                      CommonTypeInfoBase cti = listCti.Find(x => x.Equals(logItem.TypeInfo));
                      CommonTypeInfoBase cti2 = listCti.Find(x => x == logItem.TypeInfo);
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }

                    if (logItem.TypeInfo2 != null)
                    {
                      CommonTypeInfoBase cti = listCti.Find(x => x.Equals(logItem.TypeInfo2));
                      // ReferenceEquals requires the provider to hold the very same instance as
                      // the entry, not merely an equal one.
                      CommonTypeInfoBase cti2 = listCti.Find(x => ReferenceEquals(x, logItem.TypeInfo2));
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }
                  }
                }

                // The same matching, repeated for SerializedType properties of the provider.
                if (listSt.Count > 0)
                {
                  foreach (AssemblyErrorLogItemFraming logItem in logItsTmp)
                  {
                    if (logItem.TypeInfo != null)
                    {
                      SerializedType cti = listSt.Find(x => x.Equals(logItem.TypeInfo));
                      SerializedType cti2 = listSt.Find(x => ReferenceEquals(x, logItem.TypeInfo));
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }

                    if (logItem.TypeInfo2 != null)
                    {
                      SerializedType cti = listSt.Find(x => x.Equals(logItem.TypeInfo2));
                      SerializedType cti2 = listSt.Find(x => ReferenceEquals(x, logItem.TypeInfo2));
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }
                  }
                }
              }
            }

            // The global log is swapped for the filtered list while the report is built and shown,
            // so the form sees only this configuration's entries; the previous list is put back
            // afterwards.
            List<AssemblyErrorLogItemFraming> headetOld = FramingMissingTypesErrorLoger.LogItems;
            FramingMissingTypesErrorLoger.LogItems = logItsTmp;
            _currentConfigurationLogItems = logItsTmp;

            // The details path passes true as this last argument.
            FramingMissingTypesReport report = FramingMissingTypesErrorLoger.GetForm(
              config.ConfigurationName,
              _form,
              false);

            // The handlers are attached to the report instance returned by this call.
            report.buttonLoadFamilies.Click += ButtonLoadFamiliesOnClick;
            report.buttonBuildTypes.Click += ButtonBuildTypesOnClick;

            // The callback captures this configuration, so refreshing the report revalidates the
            // same object.
            FramingMissingTypesErrorLoger.ShowReportFraming(
              _form,
              config.ConfigurationName,
              () => Refresh(config),
              report
            );

            FramingMissingTypesErrorLoger.LogItems = headetOld;
          }
        }
        else
        {
          FramingMissingTypesErrorLoger.CloseForm();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Clears this GUID's entries first, so whatever FrameConfigurationChanged finds afterwards was
    /// logged after this point. Then it revalidates against the document, beams cache and details
    /// held in global settings.
    /// </summary>
    public void Refresh(FrameConfigurationInfo config)
    {
      try
      {
        FramingMissingTypesErrorLoger.LogItems
          .RemoveAll(x => x.FramingUid == config.GUID);

        config.IsValid =
          config.IsAllTypesValid(
            GLOBAL_SETTINGS.DocumentStatic,
            GLOBAL_SETTINGS.GlobalBeamsCache,
            GLOBAL_SETTINGS.GlobalDetailsStatic);


        // A valid result closes the report and re-runs the selection handler. An invalid one goes
        // back through FrameConfigurationChanged, which either finds no entries and marks the
        // configuration valid, or shows a new report.
        if (config.IsValid)
        {
          FramingMissingTypesErrorLoger.CloseForm();
          _form.cbConfigs_SelectionChanged(new ComboBox(), null);
        }
        else
        {
          FrameConfigurationChanged(config);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Loads library families for the entries of the last reported configuration, then closes the
    /// main window and runs the parent close action if one was given.
    /// </summary>
    private void ButtonLoadFamiliesOnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        _familyLoader.Value.Load(_currentConfigurationLogItems);

        _form.Close();
        _closeParentForm?.Execute();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Builds the types listed in the entries of the last reported configuration, then closes the
    /// main window and runs the parent close action if one was given.
    /// </summary>
    private void ButtonBuildTypesOnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        _typesBuilder.Build(_currentConfigurationLogItems);

        _form.Close();
        _closeParentForm?.Execute();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Handles an opening configuration change. Only FrameInfoOpeningConfig and JoinedOpeningConfig
    /// are handled; any other type leaves openingConfig null, so nothing happens, not even closing
    /// the report.
    /// </summary>
    public void OpeningConfigurationChanged(IXmlConfigurationBase configBase, FrameConfigurationData openingConfData)
    {
      try
      {
        IXmlConfigurationBase openingConfig = null;

        if (configBase is FrameInfoOpeningConfig || configBase is JoinedOpeningConfig)
        {
          openingConfig = configBase;
        }


        // Reporting also requires a non-blank configuration name; a valid or unnamed opening
        // configuration only closes the opening report.
        if (openingConfig != null && !openingConfig.IsValid && string.IsNullOrWhiteSpace(openingConfig.ConfigurationName) == false)
        {
          List<AssemblyErrorLogItemFraming> logItsTmp =
            FramingMissingTypesErrorLoger.LogItems.Where(x => x != null)
              .Where(x => x.FramingUid == openingConfig.GUID)
              .ToList();

          int logItsTmpCount = logItsTmp.Count;

          int removeCouns = logItsTmp.Count;
          // With no logged entries the opening configuration is marked valid, its report closes
          // and the window selection is re-run, as in the framing path.
          if (removeCouns == 0)
          {
            FramingMissingTypesErrorLoger.CloseFormOpeningConfigurations();
            openingConfig.IsValid = true;
            FramingMissingTypesErrorLoger.LogItems.RemoveAll(x => x != null
                                                                  && x.FramingUid == openingConfig.GUID
            );

            _form.cbConfigs_SelectionChanged(new ComboBox(), null);
          }
          else
          {
            // The same tab and provider walk as the framing handler, except that
            // CommonTypeInfoBase matches also cover TypeInfo3.
            foreach (NameIRuleParameterProviderExtended name in _form.WPF.TreeTabs)
            {
              foreach (IRuleParameterExtendedProvider ruleParamProvider in name.RuleParamProvider)
              {
                List<CommonTypeInfoBase> listCti =
                  ReflectionUtils.FindPropertiesOfTypeFramingMissingTypesReport<CommonTypeInfoBase>(ruleParamProvider);

                List<SerializedType> listSt =
                  ReflectionUtils.FindPropertiesOfTypeFramingMissingTypesReport<SerializedType>(ruleParamProvider);

                if (listCti.Count > 0)
                {
                  foreach (AssemblyErrorLogItemFraming logItem in logItsTmp)
                  {
                    if (logItem.TypeInfo != null)
                    {
                      CommonTypeInfoBase cti = listCti.Find(x => x.Equals(logItem.TypeInfo));
                      CommonTypeInfoBase cti2 = listCti.Find(x => x == logItem.TypeInfo);
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }

                    if (logItem.TypeInfo2 != null)
                    {
                      CommonTypeInfoBase cti = listCti.Find(x => x.Equals(logItem.TypeInfo2));
                      CommonTypeInfoBase cti2 = listCti.Find(x => ReferenceEquals(x, logItem.TypeInfo2));
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }

                    // TypeInfo3 is checked only against CommonTypeInfoBase properties, not
                    // SerializedType ones.
                    if (logItem.TypeInfo3 != null)
                    {
                      CommonTypeInfoBase cti = listCti.Find(x => x.Equals(logItem.TypeInfo3));
                      CommonTypeInfoBase cti2 = listCti.Find(x => ReferenceEquals(x, logItem.TypeInfo3));
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }
                  }
                }

                if (listSt.Count > 0)
                {
                  foreach (AssemblyErrorLogItemFraming logItem in logItsTmp)
                  {
                    if (logItem.TypeInfo != null)
                    {
                      SerializedType cti = listSt.Find(x => x.Equals(logItem.TypeInfo));
                      SerializedType cti2 = listSt.Find(x => ReferenceEquals(x, logItem.TypeInfo));
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }

                    if (logItem.TypeInfo2 != null)
                    {
                      SerializedType cti = listSt.Find(x => x.Equals(logItem.TypeInfo2));
                      SerializedType cti2 = listSt.Find(x => ReferenceEquals(x, logItem.TypeInfo2));
                      if (cti != null && cti2 != null)
                      {
                        logItem.LocationOnForm = name.Name + " -> " + ruleParamProvider.DisplayName;
                      }
                    }
                  }
                }
              }
            }

            // Same swap as the framing path: the report sees only this configuration's entries,
            // and the previous global list is restored afterwards.
            List<AssemblyErrorLogItemFraming> headetOld = FramingMissingTypesErrorLoger.LogItems;
            FramingMissingTypesErrorLoger.LogItems = logItsTmp;
            _currentConfigurationLogItems = logItsTmp;

            // Uses the opening-specific form getter. The refresh callback passes openingConfData
            // along, because revalidating a FrameInfoOpeningConfig needs its full path.
            FramingMissingTypesReport report = FramingMissingTypesErrorLoger.GetFormOpeningConfigurations(
              openingConfig.ConfigurationName,
              _form);

            report.buttonLoadFamilies.Click += ButtonLoadFamiliesOnClick;
            report.buttonBuildTypes.Click += ButtonBuildTypesOnClick;

            FramingMissingTypesErrorLoger.ShowReportFraming(
              _form,
              openingConfig.ConfigurationName,
              () => Refresh(openingConfig, openingConfData),
              report
            );

            FramingMissingTypesErrorLoger.LogItems = headetOld;
          }
        }
        else if (openingConfig != null)
        {
          FramingMissingTypesErrorLoger.CloseFormOpeningConfigurations();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Revalidates an opening configuration according to its concrete type; for any other type,
    /// IsValid keeps its current value.
    /// </summary>
    public void Refresh(IXmlConfigurationBase config, FrameConfigurationData openingConfData)
    {
      try
      {
        FramingMissingTypesErrorLoger.LogItems
          .RemoveAll(x => x.FramingUid == config.GUID);

        // The path of a single opening configuration is resolved from openingConfData.
        if (config is FrameInfoOpeningConfig opening)
        {
          config.IsValid = opening.IsAllOpeningTypesValid(
            GLOBAL_STATE.GetCurrentStructuralMaterialType(),
            GLOBAL_SETTINGS.GlobalBeamsCache,
            opening.GetFullPath(openingConfData));
        }

        // A joined configuration uses the beams cache's LastSeenTypesFilter instead, which is null
        // when the cache is null.
        if (config is JoinedOpeningConfig jOpening)
        {
          config.IsValid = jOpening.IsAllOpeningTypesValid(
            GLOBAL_STATE.GetCurrentStructuralMaterialType(),
            GLOBAL_SETTINGS.GlobalBeamsCache,
            GLOBAL_SETTINGS.GlobalBeamsCache?.LastSeenTypesFilter);
        }

        if (config.IsValid)
        {
          FramingMissingTypesErrorLoger.CloseFormOpeningConfigurations();
          _form.cbConfigs_SelectionChanged(new ComboBox(), null);
        }
        else
        {
          // Re-entering the change handler either marks the configuration valid, when nothing is
          // logged, or shows a new opening report.
          OpeningConfigurationChanged(config, openingConfData);
        }
      }
      catch
      {
      }
    }

    #region Details

    /// <summary>
    /// Details variant of the change handler. It drops entries the user has already resolved, shows
    /// a confirmation once everything is resolved, and matches only CommonTypeInfoBase properties
    /// when locating entries.
    /// </summary>
    public void DetailsConfigurationChanged(IXmlConfigurationBase config)
    {
      try
      {
        if (!config.IsValid)
        {
          IXmlConfigurationBase _c = config;
          if (_c != null)
          {
            List<AssemblyErrorLogItemFraming> logItsTmp =
              FramingMissingTypesErrorLoger.LogItems
                .Where(x => x != null)
                .Where(x => x.FramingUid == config.GUID)
                .ToList();

            // The count before filtering decides whether the "All missing types fixed." message
            // appears.
            int logItsTmpCount = logItsTmp.Count;
            int removeCouns = logItsTmp.Count;
            // Entries whose TypeInfo or TypeInfo2 carries a FixedByUserSelection are removed from
            // this snapshot only; the global log still holds them.
            logItsTmp.RemoveAll(x => x.TypeInfo != null && x.TypeInfo.FixedByUserSelection != null);
            logItsTmp.RemoveAll(x => x.TypeInfo2 != null && x.TypeInfo2.FixedByUserSelection != null);


            int removeCouns2 = logItsTmp.Count;
            // For example, with 3 logged entries all fixed by the user, 3 remain before filtering
            // and 0 after, so the configuration is marked valid and the message is shown. With 0
            // logged entries it is marked valid without a message.
            if (removeCouns2 == 0)
            {
              FramingMissingTypesErrorLoger.CloseForm();
              config.IsValid = true;
              FramingMissingTypesErrorLoger.LogItems.RemoveAll(x => x != null
                                                                    && x.FramingUid == config.GUID
              );

              if (logItsTmpCount > 0)
              {
                MessageBoxUtilities.ShowMessage1("All missing types fixed.", System.Windows.Forms.MessageBoxIcon.Exclamation, true, false);
              }

              _form.cbConfigs_SelectionChanged(new ComboBox(), null);
            }
            else
            {
              foreach (NameIRuleParameterProviderExtended nameorname in _form.WPF.TreeTabs)
              {
                foreach (IRuleParameterExtendedProvider ruleParamProvider in nameorname.RuleParamProvider)
                {
                  List<CommonTypeInfoBase> listCti =
                    ReflectionUtils.FindPropertiesOfTypeFramingMissingTypesReport<CommonTypeInfoBase>(ruleParamProvider);

                  if (listCti.Count > 0)
                  {
                    foreach (AssemblyErrorLogItemFraming logItem in logItsTmp)
                    {
                      if (logItem.TypeInfo != null)
                      {
                        CommonTypeInfoBase cti = listCti.Find(x => x.Equals(logItem.TypeInfo));
                        CommonTypeInfoBase cti2 = listCti.Find(x => x == logItem.TypeInfo);
                        if (cti != null && cti2 != null)
                        {
                          logItem.LocationOnForm = nameorname.Name + " -> " + ruleParamProvider.DisplayName;
                        }
                      }

                      if (logItem.TypeInfo2 != null)
                      {
                        CommonTypeInfoBase cti = listCti.Find(x => x.Equals(logItem.TypeInfo2));
                        CommonTypeInfoBase cti2 = listCti.Find(x => ReferenceEquals(x, logItem.TypeInfo2));
                        if (cti != null && cti2 != null)
                        {
                          logItem.LocationOnForm = nameorname.Name + " -> " + ruleParamProvider.DisplayName;
                        }
                      }
                    }
                  }
                }
              }

              // Same log swap as the other handlers: the report sees only this configuration's
              // remaining entries, and the previous global list is put back afterwards.
              List<AssemblyErrorLogItemFraming> headetOld = FramingMissingTypesErrorLoger.LogItems;
              FramingMissingTypesErrorLoger.LogItems = logItsTmp;
              _currentConfigurationLogItems = logItsTmp;

              FramingMissingTypesReport report = FramingMissingTypesErrorLoger.GetForm(
                config.ConfigurationName,
                _form,
                true);

              report.buttonLoadFamilies.Click += ButtonLoadFamiliesOnClick;
              report.buttonBuildTypes.Click += ButtonBuildTypesOnClick;

              FramingMissingTypesErrorLoger.ShowReportFraming(
                _form,
                config.ConfigurationName,
                () => RefreshDetails(config),
                report
              );

              FramingMissingTypesErrorLoger.LogItems = headetOld;
            }
          }
        }
        else
        {
          FramingMissingTypesErrorLoger.CloseForm();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Acts only on FrameDetailsConfiguration. It clears that GUID's entries, revalidates against
    /// the global details, and always calls DetailsConfigurationChanged, which closes the report
    /// when the configuration is valid.
    /// </summary>
    public void RefreshDetails(IXmlConfigurationBase config)
    {
      if (config is FrameDetailsConfiguration detail)
      {
        FramingMissingTypesErrorLoger.LogItems
          .RemoveAll(x => x.FramingUid == config.GUID);

        detail.IsValid =
          detail.IsAllTypesValid(
            GLOBAL_SETTINGS.GlobalDetailsStatic);

        DetailsConfigurationChanged(config);
      }
    }

    #endregion
  }
}
