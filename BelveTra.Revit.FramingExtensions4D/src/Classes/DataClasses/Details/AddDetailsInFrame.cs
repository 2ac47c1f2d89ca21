/*
 * Applies one chosen details configuration to the frames of the given hosts and rebuilds their
 * details while a progress display is shown. AddUpdateDetails walks hosts and frames in list
 * order. For each frame, AssignDetailsConfiguration puts the settings onto the frame's managers,
 * and then the frame's updater deletes the old details, rebuilds them, writes the framing mark and
 * persists. The document, host list and configuration are set at construction and shared by the
 * whole run. The progress window is hidden on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CompoundStructureExtensions;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class AddDetailsInFrame
    {
        private Document _doc;


        private readonly List<WallAndFrames> _frames;
        private FrameDetailsConfiguration _detailsConfiguration;

        /// <summary>
        /// Stores the document, the host-and-frames list and the configuration that
        /// AddUpdateDetails applies to each frame; none of them is checked here.
        /// </summary>
        public AddDetailsInFrame(Document doc, List<WallAndFrames> frames, FrameDetailsConfiguration detailsConfiguration)
        {
            _doc = doc;
            _frames = frames;
            _detailsConfiguration = detailsConfiguration;
        }

        /// <summary>
        /// The flag only picks the progress texts for updating or adding; both paths do the same
        /// work. Returns Succeeded once all frames are done, and Cancelled when an updater reports
        /// that its frame needs replacing or when any exception is thrown, which the empty catch
        /// takes in.
        /// </summary>
        public Result AddUpdateDetails(bool fromModifyDetails)
        {
            try
            {
                string message1 = Localization.GetString("globalMessageAddingDetails");
                string message2 = Localization.GetString("globalMessageAddingDetailsMulti");
                if(fromModifyDetails)
                {
                    message1 = Localization.GetString("globalMessageUpdatingDetails");
                    message2 = Localization.GetString("globalMessageUpdatingDetailsMulti");
                }
                FramingUpdater.StartProgress(true, message1);
                FrameDetailsConfigurationUtils.IsAllTypesValid(_detailsConfiguration, DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, false));
                // This total is used only for the status text and counts only hosts whose Frames
                // list is not null. For example, hosts with 3 and 2 frames give 5, and the first
                // frame is reported as 1 of 5.
                int framesCount = _frames.Where(x => x.Frames != null).Sum(x => x.Frames.Count);
                int allFrameCount = 0;
                foreach (var apt in _frames)
                {
                    foreach (var frame in apt.Frames)
                    {
                        Progress.SetStatus(string.Format(message2, ++allFrameCount, framesCount));
                        // Each frame gets its own CloneXML result rather than the shared
                        // _detailsConfiguration instance. The settings are assigned before the
                        // updater for the frame is fetched.
                        AssignDetailsConfiguration(frame, _detailsConfiguration.CloneXML());
                        FramingUpdater updater = FramingUpdater.GetUpdaterForFrame(apt.FrameHost, frame);

                        FramingUpdater.DeleteAllDetails(frame, _doc);
                        bool needReplaceFrame = updater.UpdateDetails(false);
                        // A frame that needs replacing ends the whole run here, and frames earlier
                        // in the loop have already had PersistChanges called.
                        if (needReplaceFrame)
                        {
                            return Result.Cancelled;
                        }

                        updater.GetFrameMarker().WriteFramingMarkForDetails(updater._frameManager.Frame);

                        updater.PersistChanges();
                    }
                }

                return Result.Succeeded;
            }
            catch
            {
            }
            finally
            {
                if(Progress.IsShown)
                {
                    Progress.Hide();
                }
            }


            return Result.Cancelled;
        }

        /// <summary>
        /// Sets the frame's details identity and pushes the four settings groups onto its managers.
        /// A missing manager is created from its settings, while an existing one keeps its instance
        /// and only has its settings swapped. An exception stops the remaining steps and is not
        /// passed to the caller, so assignments made before it stay in place.
        /// </summary>
        public static void AssignDetailsConfiguration(TotalFrame frame, FrameDetailsConfiguration detailsConfiguration)
        {
            try
            {
                var detailsConfig = detailsConfiguration;

                frame.FrameDetailsId = new FrameDetailsIdentity(detailsConfig);

                if (frame.DetailsOnHorizontalManager == null)
                {
                    frame.DetailsOnHorizontalManager = new VerticalHolesManager(detailsConfig.DetailsOnPlates, true);
                }
                else
                {
                    frame.DetailsOnHorizontalManager.VertHoleSettings = detailsConfig.DetailsOnPlates;
                }

                if (frame.DetailsOnStudsJoistsManager == null)
                {
                    frame.DetailsOnStudsJoistsManager = new VerticalHolesManager(detailsConfig.DetailsOnStud, false, true);
                }
                else
                {
                    frame.DetailsOnStudsJoistsManager.VertHoleSettings = detailsConfig.DetailsOnStud;
                }

                if (frame.VerticalHoleManager == null)
                {
                    frame.VerticalHoleManager = new VerticalHolesManager(detailsConfig.HolesOnPlates);
                }
                else
                {
                    frame.VerticalHoleManager.VertHoleSettings = detailsConfig.HolesOnPlates;
                }

                if (frame.AdditionalDetailsManager == null)
                {
                    frame.AdditionalDetailsManager = new AdditionalDetailsManager(detailsConfig.AdditionalDetails);
                }
                else
                {
                    frame.AdditionalDetailsManager.Settings = detailsConfig.AdditionalDetails;
                }
            }
            catch { }
        }
    }
}
