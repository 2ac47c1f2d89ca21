/*
 * Splits the vertical segments found in a frame into shorter studs using the frame's tool
 * settings, and can then run the frame updater. One StudSplitter is built per instance from the
 * frame and the host's document. Split collects the segments through SearchInFrameUtils and hands
 * each one to that splitter with freshly built settings. The result is the updater's result when
 * updating is enabled, otherwise false.
 */
using System.Collections.Generic;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
    public class AllFrameStudSplitter
    {
        private readonly StudSplitter _splitter;
        private readonly TotalFrame _frame;
        private readonly FramingHost _frameHost;
        private readonly bool _updateFrameAfterSplit;

        /// <summary>
        /// splittedHorSegmentsOnly: the frame is updated after the splits are added (the stud split
        /// commands pass it by this name, the framing passes it by position).
        /// </summary>
        public AllFrameStudSplitter(TotalFrame frame, FramingHost frameHost, bool splittedHorSegmentsOnly)
        {
            // The constructor parameter name does not match its use: the flag only decides whether
            // Split runs the updater afterwards.
            _updateFrameAfterSplit = splittedHorSegmentsOnly;
            _frameHost = frameHost;
            _frame = frame;
            _splitter = new StudSplitter(frame, _frameHost.Document);
        }

        public bool Split()
        {
            foreach (var stud in GetStudsToSplit())
                _splitter.AddStudToSplitedStuds(stud, GetSplitSettings());

            if (_updateFrameAfterSplit)
                return UpdaterAfterAddingSplits();
            else
                return false;
        }

        private bool UpdaterAfterAddingSplits()
        {
            return FramingUpdater.GetUpdaterForFrame(_frameHost, _frame).UpdateFrame(_frame, true, null, false, null, false);
        }

        private IEnumerable<VerticalFrameSegment> GetStudsToSplit()
        {
            return SearchInFrameUtils.GetSegments(_frame, _frameHost.Document, true, true, true);
        }

        private StudSplitSettings GetSplitSettings()
        {
            // Offset and Spacing both take the maximum timber length, so the first split and each
            // later one are that same distance apart, counted from the bottom.
            var userSettings = new StudSplitSettings()
            {
                ArrayDirection = ArrayFromTopBottom.FromBottom,
                MinimalDistanceOfLastSplit = _frame.CommonWallFrameInfo.ToolsSettings.MinimumLegthOfTimberSplit,
                Number = 200,
                Offset = _frame.CommonWallFrameInfo.ToolsSettings.MaximumLegthOfTimber.Value,
                OffsetFromSelectedElement = 0.00,
                Spacing = _frame.CommonWallFrameInfo.ToolsSettings.MaximumLegthOfTimber.Value,
                Gap = _frame.CommonWallFrameInfo.ToolsSettings.SplitStudGap,
                SplitBySlope = false
            };

            return userSettings;
        }
    }
}
