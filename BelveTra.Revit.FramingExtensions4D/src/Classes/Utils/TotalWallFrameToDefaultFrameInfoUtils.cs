/*
 * Turns a live TotalFrame back into a FrameConfigurationInfo and saves it as a named configuration
 * in the repository. ConvertToXml gathers the settings, mostly from the frame's DefaultFrameInfo,
 * but reads nogging, bracing, offset, stud and end-connection values from the frame itself.
 * Convert then asks the user for a name, checks the repository for the original and target
 * configurations, copies the original's folder and persists the new object. SaveAsXml is the entry
 * point for a selection and goes ahead only when exactly one frame is chosen. Every method catches
 * its own exceptions, so failures show up as a null result or as no action.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using System.Windows.Forms;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using System.IO;
using Ac.Mui;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class TotalWallFrameToDefaultFrameInfoUtils
    {
        /// <summary>
        /// Builds the configuration without touching disk or UI. Its ConfigurationName comes from
        /// the frame's initial configuration name, which Convert relies on to find the source
        /// folder.
        /// </summary>
        public static FrameConfigurationInfo ConvertToXml(TotalFrame frame)
        {
            FrameConfigurationInfo outputConfiguration = new FrameConfigurationInfo();

            // The common framing settings are taken from DefaultFrameInfo and have
            // TurnOffUseCommonType called on them before they are stored.
            outputConfiguration.DefaultCommonFramingSettings = frame.DefaultFrameInfo.DefaultCommonFramingSettings;
            outputConfiguration.DefaultCommonFramingSettings.TurnOffUseCommonType();

            // Each nogging list is rebuilt from the Settings of the frame's current managers, in
            // manager order. An empty manager list therefore gives an empty nogging list.
            outputConfiguration.CutOpeningsConfiguration.Noggings =
                frame.CutOpeningNoggingManagers.Managers.Select(x => x.Settings).ToList();
            outputConfiguration.NoggingsConfiguration.Noggings =
                frame.NoggingManagers.Managers.Select(x => x.Settings).ToList();
            outputConfiguration.VerticalNoggingsConfiguration.Noggings =
                frame.VerticalNoggingManagers.Managers.Select(x => x.Settings).ToList();
            // The vertical free noggings always get a one-item list that holds the single
            // manager's settings.
            outputConfiguration.VerticalFreeNoggingsConfiguration.Noggings = new List<Classes.DataClasses.DefaultConfig.ViewModel.Noggings.NoggingSettings>()
            {
                frame.VerticalFreeNoggingManager.Settings
            };

            // For bracing, corner bracing and bracing groups, the frame's manager wins when both
            // the manager and its settings are non-null. Otherwise the default from
            // DefaultFrameInfo is used.
            if ((frame.BracingManager?.BracingSettings != null))
            {
                outputConfiguration.DefaultBracingInfo = frame.BracingManager.BracingSettings;
            }
            else
            {
                outputConfiguration.DefaultBracingInfo = frame.DefaultFrameInfo.DefaultBracingInfo;
            }
            if ((frame.BracingManager?.CornerBracingSettings != null))
            {
                outputConfiguration.DefaultCornerBracingInfo = frame.BracingManager.CornerBracingSettings;
            }
            else
            {
                outputConfiguration.DefaultCornerBracingInfo = frame.DefaultFrameInfo.DefaultCornerBracingInfo;
            }

            if ((frame.BracingGroupManager?.Settings != null))
            {
                outputConfiguration.DefaultBracingGroupSettings = frame.BracingGroupManager.Settings;
            }
            else
            {
                outputConfiguration.DefaultBracingGroupSettings = frame.DefaultFrameInfo.DefaultBracingGroupSettings;
            }

            outputConfiguration.DefaultWallCommonInfo = frame.DefaultFrameInfo.DefaultWallCommonInfo;
            outputConfiguration.RidgeSettings = frame.DefaultFrameInfo.RidgeSettings;
            // Offsets are read through the frame's getters rather than copied from
            // DefaultFrameInfo, so the saved values are the ones the frame reports. The
            // IsNotOnFramePlane flags come from CommonWallFrameInfo.
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.LeftOffset =
                frame.GetSideOffset(FrameSide.Left);
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.RightOffset =
                frame.GetSideOffset(FrameSide.Right);
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.BottomOffset =
                frame.GetBottomOffset(false);
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.BottomSlopedOffset =
                frame.GetBottomSlopedOffset();
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.TopOffset =
                frame.GetTopOffset(false);
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.TopSlopedOffset =
                frame.GetTopSlopedOffset();
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.BottomOffsetIsNotOnFramePlane =
                frame.CommonWallFrameInfo.BottomOffsetIsNotOnFramePlane;
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.TopOffsetIsNotOnFramePlane =
               frame.CommonWallFrameInfo.TopOffsetIsNotOnFramePlane;
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.BottomSlopedOffsetIsNotOnFramePlane =
                frame.CommonWallFrameInfo.BottomSlopedOffsetIsNotOnFramePlane;
            outputConfiguration.DefaultWallOffsetsInfo.Offsets.TopSlopedOffsetIsNotOnFramePlane =
               frame.CommonWallFrameInfo.TopSlopedOffsetIsNotOnFramePlane;

            // The default stud settings are stored first. DGL1, DGR1, the same start/end offset
            // flag, the spacing type and the spacing are then overwritten with the frame's own
            // values.
            outputConfiguration.DefaultVerticalStudsInfo = frame.DefaultFrameInfo.DefaultVerticalStudsInfo;
            outputConfiguration.DefaultVerticalStudsInfo.DGL1 = frame.CommonWallFrameInfo.DGL1;
            outputConfiguration.DefaultVerticalStudsInfo.DGR1 = frame.CommonWallFrameInfo.DGR1;
            outputConfiguration.DefaultVerticalStudsInfo.SameStartEndOffset = frame.CommonWallFrameInfo.SameStartEndOffset;
            outputConfiguration.DefaultVerticalStudsInfo.StudSpacingType = frame.CommonWallFrameInfo.StudSpacingType;
            outputConfiguration.DefaultVerticalStudsInfo.Spacing = frame.CommonWallFrameInfo.Spacing;

            outputConfiguration.BottomPlateSettings = frame.DefaultFrameInfo.BottomPlateSettings; 
            outputConfiguration.SlopedBottomPlateSettings = frame.DefaultFrameInfo.SlopedBottomPlateSettings; 
            outputConfiguration.SlopedTopPlateSettings = frame.DefaultFrameInfo.SlopedTopPlateSettings;
            outputConfiguration.SlopedAndNonSlopedBottomPlateAreSymmetrical = frame.DefaultFrameInfo.SlopedAndNonSlopedBottomPlateAreSymmetrical;
            outputConfiguration.BottomPadSettings = frame.DefaultFrameInfo.BottomPadSettings;
            outputConfiguration.SlopedBottomPadSettings = frame.DefaultFrameInfo.SlopedBottomPadSettings; 
            outputConfiguration.TopCoverSettings = frame.DefaultFrameInfo.TopCoverSettings; 
            outputConfiguration.TopPlateSettings = frame.DefaultFrameInfo.TopPlateSettings;
            outputConfiguration.SlopedTopPlateSettings = frame.DefaultFrameInfo.SlopedTopPlateSettings;
            outputConfiguration.SlopedAndNonSlopedTopPlateAreSymmetrical = frame.DefaultFrameInfo.SlopedAndNonSlopedTopPlateAreSymmetrical; 

            // DefaultWallFrame must be assigned before the end-connection block below, because
            // that block picks its connection configs out of outputConfiguration.DefaultWallFrame.
            outputConfiguration.DefaultWallFrame = frame.DefaultFrameInfo.DefaultWallFrame;
            outputConfiguration.WindowOpeningsRanges = frame.DefaultFrameInfo.WindowOpeningsRanges;
            outputConfiguration.DoorOpeningsRanges = frame.DefaultFrameInfo.DoorOpeningsRanges;
            outputConfiguration.SystemOpeningsRanges = frame.DefaultFrameInfo.SystemOpeningsRanges;
            outputConfiguration.WindowWindowJoinRanges = frame.DefaultFrameInfo.WindowWindowJoinRanges;
            outputConfiguration.DoorWindowJoinRanges = frame.DefaultFrameInfo.DoorWindowJoinRanges;

            outputConfiguration.ConfigurationName = frame.CommonWallFrameInfo.InitialConfigurationName;

            // For each end, the config matching that end's JoinType is picked from
            // DefaultWallFrame. It receives the end segment's current connection settings through
            // CopySettings and takes the segment's EndType as its join type. Any exception here is
            // swallowed, so the configuration is still returned, only without these end overrides.
            try
            {
                var leftConnection = frame.GetLeftEndFrameSegment().ConnectionConfig;
                var rightConnection = frame.GetRightEndFrameSegment().ConnectionConfig;

                var leftConnectionConfig = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.EndFrameSegment.PickConnectionConfigFromDefaultConfiguration(outputConfiguration.DefaultWallFrame, frame.GetLeftEndFrameSegment().JoinType);
                var rightConnectionConfig = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.EndFrameSegment.PickConnectionConfigFromDefaultConfiguration(outputConfiguration.DefaultWallFrame, frame.GetRightEndFrameSegment().JoinType);
                leftConnectionConfig.CopySettings(leftConnection);
                rightConnectionConfig.CopySettings(rightConnection);
                leftConnectionConfig.ConnectionJoinType = frame.GetLeftEndFrameSegment().EndType;
                rightConnectionConfig.ConnectionJoinType = frame.GetRightEndFrameSegment().EndType;

            }
            catch
            {

            }

            return outputConfiguration;
        }

        /// <summary>
        /// Returns the saved configuration. Returns null when the dialog is cancelled, the name is
        /// invalid, the user declines an overwrite, the original configuration is missing, or any
        /// step throws.
        /// </summary>
        public static FrameConfigurationInfo Convert(TotalFrame totalWallFrame)
        {
            try
            {
                FrameConfigurationInfo outputConfiguration = ConvertToXml(totalWallFrame);

                if (null != outputConfiguration)
                {
                    // The name dialog is prefilled with the source configuration name and widened
                    // by 200, on both the form and its text box.
                    Extentions.Common.Controls.FormGetValue form = new FormGetValue(Localization.GetString("globalCaptionSave"), typeof(string), Localization.GetString("messageEnterConfigurationName"));
                    form.SetDefaultValueString(outputConfiguration.ConfigurationName);
                    form.Width = form.Width + 200;
                    form.TexBoxValue.Width = form.TexBoxValue.Width + 200;
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        string newName = form.ReturnValue;

                        if (FileNameUtils.IsFileNameValid(newName, true))
                        {
                            string reposPath = WallPlusConfigRepository.GetConfigurationsRepositoryPath(true);
                            // willBeReplaced checks for newName plus ".xml" in the repository.
                            // configExists needs both the original's folder and its .xml file, so
                            // a repository holding Walls.xml but no Walls folder counts as
                            // missing.
                            bool willBeReplaced = File.Exists(Path.Combine(reposPath, newName + ".xml"));
                            bool configExists = Directory.Exists(Path.Combine(reposPath, outputConfiguration.ConfigurationName)) &&
                                File.Exists(Path.Combine(reposPath, outputConfiguration.ConfigurationName + ".xml"));
                            // The overwrite question comes before the existence check. A user can
                            // therefore confirm an overwrite and still be stopped by a missing
                            // original.
                            if (willBeReplaced)
                            {
                                if (MessageBoxUtilities.ShowMessageYesNo("Configuration with such name already exists. Do You want to overwrite it?") != DialogResult.Yes)
                                {
                                    return null;
                                }
                            }
                            if (!configExists)
                            {
                                MessageBoxUtilities.ShowMessage1("Failed to save cofiguration, because original configuration used to create this frame no longer exists.",
                                    MessageBoxIcon.Warning, true, false);
                                return null;
                            }

                            // The original's folder is copied to a folder named after the new
                            // configuration, passing true and the *.xml pattern to the copy
                            // helper, before the new object is persisted.
                            InputOutputUtilities.CopyDirectoryAndSubDirectories(Path.Combine(reposPath, outputConfiguration.ConfigurationName),
                                Path.Combine(reposPath, newName),
                                true, "*.xml");


                            // A fresh GUID replaces any GUID the object held. The object is then
                            // persisted under newName and returned.
                            outputConfiguration.GUID = Guid.NewGuid().ToString();
                            WallPlusConfigRepository.GetCachedConfigurationsRepository(true).Persist(outputConfiguration, null, newName);
                            return outputConfiguration;
                        }
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Acts only when the list has exactly one entry that holds exactly one frame, and it
        /// discards Convert's result. More than one entry, or more than one frame, shows the
        /// single-frame warning. An empty list or an entry with no frames does nothing.
        /// </summary>
        public static void SaveAsXml(List<BelveTra.Revit.FramingExtensions4D.Classes.Selection.WallAndFrames> selectedFrames)
        {
            try
            {
                if(selectedFrames.Count == 1)
                {
                    if(selectedFrames[0].Frames.Count == 1)
                    {
                        Convert(selectedFrames[0].Frames[0]);
                    }
                    else if(selectedFrames[0].Frames.Count > 1)
                    {
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectSingleFrame"), MessageBoxIcon.Warning, true, false);
                    }
                }
                else if(selectedFrames.Count > 1)
                {
                    MessageBoxUtilities.ShowMessage1(Localization.GetString("messageSelectSingleFrame"), MessageBoxIcon.Warning, true, false);
                }
            }
            catch
            {

            }
        }
    }
}
