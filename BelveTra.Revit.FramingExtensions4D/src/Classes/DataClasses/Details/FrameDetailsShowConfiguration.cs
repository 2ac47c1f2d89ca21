/*
 * Opens the configuration window in details mode and hands back the configuration the user
 * confirmed. The public overload builds the global beam type cache and a local one, and stops with
 * Failed when the beam check reports none. When no repository or last-used name provider is given,
 * it uses the defaults. Show then initializes the window, adapts it for details (size, hidden
 * configuration type and material class, visible update checkbox), and reads the selection only
 * when the dialog is confirmed. Neither method returns Cancelled: cancelling, an early close and
 * any exception all give Succeeded with a null configuration.
 */
using System;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public static class FrameDetailsShowConfiguration
    {
        public static Result ShowConfigurationWindow(Document doc, string title)
        {
            return ShowConfigurationWindow(doc, title, out FrameDetailsConfiguration tmp);
        }

        public static Result ShowConfigurationWindow(Document doc, string title, out FrameDetailsConfiguration currentlySelectedConfiguration,
            FrameDetailsConfigurationRepository repository = null, Func<string> getLastUsedConfigurationName = null)
        {
            currentlySelectedConfiguration = null;
            //init types
            GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(doc, true, true);
            BeamTypesCahce localCache = DefaultSettingsUtilities.InitMaterialClassTypes(doc, true, false);
            // The local cache is passed by reference, so the check may replace it before it
            // reaches the window.
            if (!GLOBAL_SETTINGS.IsAnyBeamPresentIfNoPromptToLoadAlsoInitDetails(doc, ref localCache))
            {
                return Result.Failed;
            }

            if (repository == null)
            {
                repository = FrameDetailsConfigurationRepository.GetRepository();
            }

            if (getLastUsedConfigurationName == null)
            {
                // The default reads the name stored in the frame-details configuration folder.
                getLastUsedConfigurationName = FrameDetailsConfigurationRepository.GetLastUsedConfigurationName;
            }
            
            return Show(GLOBAL_SETTINGS.GlobalBeamsCache, localCache, doc, title, repository, getLastUsedConfigurationName,
                out currentlySelectedConfiguration);
        }

        private static Result Show(BeamTypesCahce beamCache, BeamTypesCahce globalDetails, Document doc, string title, FrameDetailsConfigurationRepository repository, Func<string> getLastUsedConfigurationName, out FrameDetailsConfiguration currentlySelectedConfiguration)
        {
            currentlySelectedConfiguration = null;
            try
            {
                GLOBAL_SETTINGS.GlobalBeamsCache = beamCache;

                MainWindow formWindow = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);

                var missingTypes =
                    new DefaultConfig.Validation.FrameCongihurationMissingTypesValidator(formWindow, doc, null);

                // The selection handler is detached before Init and is not reattached here.
                formWindow.cbConfigs.SelectionChanged -= formWindow.cbConfigs_SelectionChanged;
                formWindow.Init(doc, beamCache, globalDetails, true, repository, getLastUsedConfigurationName);

                // Init can close the window through the missing-types report; that path returns
                // Succeeded with no configuration.
                if (formWindow.FromWasClosedByMissingTypesReport)
                {
                    return Result.Succeeded;
                }

                //Setup
                formWindow.SetTitle(title, null, null, null);
                formWindow.Width = 1110;
                formWindow.Height = 750;
                formWindow.labelConfigType.Visibility = System.Windows.Visibility.Collapsed;
                formWindow.cbConfigType.Visibility = System.Windows.Visibility.Collapsed;
                formWindow.cbUpdateDetailsWithFrameUpdate.Visibility = System.Windows.Visibility.Visible;
                formWindow.HideMaterialClass();
                //!!!!END setup

                if (repository is FrameDetailsConfigurationRepositoryModifyInstance)
                {
                    formWindow.buttonOk.Content = Localization.GetString("buttonOK");
                    formWindow.buttonOk.Click -= formWindow.buttonOK_Click;
                }

                ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(formWindow, "FramingConfigurationWindowSettings.xml");
                // ShowDialog gives a nullable bool; only true leads to reading the selection.
                if (formWindow.ShowDialog().Value) // after init
                {
                    currentlySelectedConfiguration = formWindow.GetCurrentlySelectedConfiguration();
                    return Result.Succeeded;
                    //ok             
                }

                // Reached only when the dialog was not confirmed.
                formWindow = null;
                missingTypes = null;
                beamCache = null;
                globalDetails = null;
            }
            catch
            {
            }

            return Result.Succeeded;
        }
    }
}
