/*
 * Collects problems found before framing, grouped by error kind, and turns them into one dialog
 * that decides whether framing goes on. Callers record each problem with AddValidationError, then
 * call Validate, which either defers to the global resolution handler or builds text with
 * CreateMessage and asks the user. Recorded items stay after Validate until Clear empties them, so
 * a reused instance reports old problems again. Exceptions while recording, validating or building
 * the text are swallowed, and a Validate that throws reports that framing should proceed.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Brite.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public class PreFrameValidationInfo
    {
        #region Fields and public methods

        /// <summary>
        /// Holds one item per distinct PreFrameValidationError, in the order each kind was first
        /// reported; each item gathers the hosts and layer configurations that hit that error.
        /// </summary>
        readonly List<PreFrameValidationInfoItem> _items = new List<PreFrameValidationInfoItem>();

        /// <summary>
        /// Groups by error kind: for example, three calls reporting LayerFramingIsDisabled for
        /// three walls leave one item holding three hosts, so the dialog shows that heading once
        /// followed by three bullets.
        /// </summary>
        public void AddValidationError(PreFrameValidationError preFrameValidationError, FramingHost frameHost,
            HostObjectLayerConfigVM layerConfig, string configurationName = "")
        {
            // Any exception here is discarded, so a failed add silently leaves that host out of
            // the report.
            try
            {
                PreFrameValidationInfoItem item = _items.Find(x => x.PreFrameValidationError == preFrameValidationError);
                if (item != null)
                    item.AddFrameHost(frameHost, layerConfig);
                else
                {
                    // The configuration name is fixed when the item is created, so a later call
                    // with the same error but another name adds its host yet keeps the first name.
                    item = new PreFrameValidationInfoItem(preFrameValidationError, configurationName);
                    item.AddFrameHost(frameHost, layerConfig);
                    _items.Add(item);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Returns true if Framing shoud proceed.
        /// </summary>
        public bool Validate(bool postFrame = false, bool byTypes = false)
        {
            try
            {
                // With nothing recorded, the method skips all prompting and returns true.
                if (_items != null && _items.Count > 0)
                {
                    // When the global resolver already has answers, its result decides the outcome
                    // directly and no message text or dialog is produced.
                    if (GLOBAL_SETTINGS.ResolveFramingQuestions.HasResolutions())
                        return GLOBAL_SETTINGS.ResolveFramingQuestions.ResolveMissingData();
                    else
                    {
                        string message = CreateMessage(byTypes);
                        List<MessageBoxExButton> buttons = new List<MessageBoxExButton>();
                        // Before framing the user may continue or cancel; after framing only OK is
                        // offered, so that path cannot return false.
                        if (!postFrame)
                        {
                            buttons.Add(new MessageBoxExButton("Continue", "_Continue"));
                            buttons.Add(new MessageBoxExButton("Cancel", "_Cancel"));
                        }
                        else
                            buttons.Add(new MessageBoxExButton("OK", "_OK"));

                        // The progress bar is hidden while the modal dialog is open and shown
                        // again once it returns.
                        Ac.ProgressBar.Progress.Hide(false);
                        string btn = MessageBoxEx.Show(message, "Question", buttons, MessageBoxExIcons.Question);
                        // A blank or whitespace result from the dialog is treated the same as
                        // Cancel.
                        if (string.IsNullOrWhiteSpace(btn))
                            btn = "Cancel";
                        Ac.ProgressBar.Progress.Show(false);

                        // Only Cancel stops framing; every other answer falls through to the final
                        // return true.
                        if (btn == "Cancel")
                            return false;
                    }
                }
            }
            catch
            {
            }

            // Also reached when anything in the try block throws, so an error during validation
            // lets framing proceed.
            return true;
        }

        /// <summary>
        /// Builds one section per item in insertion order, each a localized heading followed by
        /// bullets, and ends with a closing question. With byType each bullet is a name from the
        /// item's FrameHostTypes; otherwise each recorded host adds its parent host's type name, so
        /// two walls of the same type give two identical bullets.
        /// </summary>
        string CreateMessage(bool byType = false)
        {
            string message = "";
            try
            {
                // No items yields an empty string, and the closing question is left out as well.
                if (_items != null && _items.Count > 0)
                {
                    foreach (PreFrameValidationInfoItem item in _items)
                    {
                        // Error kinds without a case here add neither a heading nor bullets,
                        // though the closing question is still appended.
                        switch (item.PreFrameValidationError)
                        {
                            // This is the only heading used as a format string, filled with the
                            // configuration name stored when the item was created.
                            case PreFrameValidationError.ConfigurationNameFromParameterIsInvalid:
                                message += string.Format(
                                    FramingLocalizationUtils.GetString("globalMessageConfigurationNameFromPatrameterIsInvalid",
                                        ""), item.ConfigurationName);
                                // The byType flag passed from Validate picks between listing
                                // collected types and listing one line per host.
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        * " + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                            // This and the following heading-only cases differ only in the
                            // localization key; each falls back to an empty heading when the key
                            // yields the empty default.
                            case PreFrameValidationError.LayerFramingIsDisabled:
                                message += FramingLocalizationUtils.GetString("globalMessageLayerFramingIsDisabled", "");
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        * " + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                            case PreFrameValidationError.PartFramingIsDisabled:
                                message += FramingLocalizationUtils.GetString("globalMessagePartFramingIsDisabled", "");
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        * " + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                            case PreFrameValidationError.ConfigurationNoLongerExists:
                                message += FramingLocalizationUtils.GetString("globalMessageConfigurationNoLongerExists",
                                    "");
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        * " + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                            case PreFrameValidationError.LayerHasNoConfigurationAssigned:
                                message += FramingLocalizationUtils.GetString("globalMessageLayerHasNoConfigurationAssigned",
                                    "");
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        * " + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                            // The heading comes from the error's own report string rather than a
                            // localization key, built from the first layer configuration of the
                            // first recorded host, or from null when none exist.
                            case PreFrameValidationError.LayerHasNoMaterialAssigned:
                                // The layer number is the first host's, as the configuration
                                // name above is the first call's.
                                message += item.PreFrameValidationError.GetReportValidationString(
                                    item.FrameHosts.FirstOrDefault()?.LayerConfigs.FirstOrDefault(), null, null);
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        * " + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                            case PreFrameValidationError.NoLayerTypeInWallType:
                                message += FramingLocalizationUtils.GetString("globalMessageNoLayerTypeInWallType", "");
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        *" + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                            case PreFrameValidationError.NoWallTypeInConfig:
                                message += FramingLocalizationUtils.GetString("globalMessageNoTypeInConfig", "");
                                if (byType)
                                    item.FrameHostTypes.ForEach(x => { message += "\n        * " + x.Name; });
                                else
                                    item.FrameHosts.ForEach(x =>
                                    {
                                        message +=
                                            "\n        * " + x.FrameHost.ParentHost.GetHostObjectType().Name;
                                    });
                                break;
                        }
                    }

                    // Appended once after all sections, so the question is shown even in the
                    // OK-only post-framing dialog.
                    message += "\n\nHow do You want to proceed?";
                }
            }
            catch
            {
            }

            // If a step above throws, the text built up to that point is returned as it stands.
            return message;
        }

        /// <summary>
        /// After Clear, Validate returns true without prompting until new errors are added.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        #endregion
    }
}
