/*
 * Lets the user pick a stud, takes the first frame of its host and reopens the details window for
 * that frame's own configuration. Modify builds the configuration from the frame, marks it as a
 * modify-instance configuration, validates its types, and shows it next to the saved ones with its
 * name given as the last used. It adds or updates the details only when a valid configuration
 * comes back. The progress display is hidden on every exit.
 */
using System;
using System.Collections.Generic;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class ModifyDetailsInFrame
    {
        private readonly Document _doc;
        private readonly WallAndFrames _hostAndFrames;
        private readonly TotalFrame _frame;

        private ModifyDetailsInFrame(Document doc, WallAndFrames hostAndFrames)
        {
            _doc = doc;
            _hostAndFrames = hostAndFrames;
            // Only the first frame is used, so the list must hold at least one.
            _frame = hostAndFrames.Frames[0];
        }

        Result Modify()
        {
            try
            {
                FrameDetailsConfiguration configuration =  FrameDetailsConfigurationUtils.GetDetailsConfigurationFromFrameConfiguration(_frame);
                if (configuration != null)
                {
                    configuration.IsModifyInstanceConfiguration = true;
                    configuration.IsValid =
                        FrameDetailsConfigurationUtils.IsAllTypesValid(configuration,
                            DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, false));
                    
                    var repo = FrameDetailsConfigurationRepositoryModifyInstance.GetRepository(configuration);
                    // The window never returns Cancelled, so this test passes and the null and
                    // IsValid checks below decide.
                    if (FrameDetailsShowConfiguration.ShowConfigurationWindow(_doc, "", out var newConfiguration, repo,
                            () => configuration.ConfigurationName) != Result.Cancelled)
                    {
                        // The instance configuration carries the IsValid computed above; a saved
                        // configuration carries the value stored in its file.
                        if (newConfiguration != null && newConfiguration.IsValid)
                        {
                            return new AddDetailsInFrame(_doc, new List<WallAndFrames>() { _hostAndFrames }, newConfiguration).AddUpdateDetails(true);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }

            // Reached when the window closes without a choice, when the choice is invalid, or on
            // any exception.
            return Result.Cancelled;
        }

        public static Result PromptToModifyDetails(Document doc)
        {
            WallAndFrames frames = WallStudSelectionManager.GetSingleFrameFromStud(new UIDocument(doc), false, false);
            if (frames != null)
            {
                return new ModifyDetailsInFrame(doc, frames).Modify();
            }

            return Result.Cancelled;
        }
    }
}
