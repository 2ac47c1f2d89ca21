/*
 * Runs the document's default numbering setup on a single wall frame, and only when that frame's
 * tool settings enable sort-numbering with the frame command. The work goes through the same
 * SortFrameElementsBySortMarkConfig pipeline used for the whole project. It is limited to one
 * frame by passing a NumberingSetupSingleFrame as the element cache, together with the metric or
 * imperial component library path.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Utilities.AppDomainUtils;
using Ac.Mui;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    public class SortMarkSingleFrameByNumberingSetup
    {
        private readonly NumberingSetupConfiguration _config;
        private readonly WallFramingManager _frameManager;

        public static Result ProcessSingleFrameByNumberingSetup(WallFramingManager frameManager)
        {
            // When the setting is off, the frame is left untouched and Succeeded is returned, so
            // callers need no separate check.
            if (frameManager.Frame.CommonWallFrameInfo.ToolsSettings.SortNumberElementsWithFrameCommand)
                return new SortMarkSingleFrameByNumberingSetup(frameManager).
                    SortMark(Ac.Mui.Localization.GetString("cMarkAllFramesByNumberingSetup"));
            return Result.Succeeded;
        }

        private SortMarkSingleFrameByNumberingSetup(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
            _config = NumberingSetupRepository.GetRepository(frameManager.FrameHost.Document).GetDefaultConfigItem();
        }

        private Result SortMark(string progressCaption)
        {
                return new SortFrameElementsBySortMarkConfig(_config, _frameManager.FrameHost.Document, ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial(),
            progressCaption, new NumberingSetupSingleFrame(_frameManager)).ProccessAllFrames();
        }
    }
}
