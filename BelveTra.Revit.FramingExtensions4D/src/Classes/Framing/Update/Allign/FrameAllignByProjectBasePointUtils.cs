using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Allign
{
    /// <summary>
    /// Puts the studs of a frame on the grid of its stud spacing that starts at the project base
    /// point, so the studs of neighbouring frames line up.
    /// </summary>
    public static class FrameAllignByProjectBasePointUtils
    {
        /// <summary>
        /// The first spacing from the left side becomes the distance to the next grid line (a
        /// full spacing when the side lies on one) and the last spacing takes what is left of the
        /// width; both are then kept as set (SpacingType.FreeBoth).
        /// </summary>
        public static void UpdateStudAllignemenByProjectBasePoint(WallFramingManager frameManager)
        {
            var frame = frameManager?.Frame;
            var info = frame?.CommonWallFrameInfo;
            var left = frame?.GetLeftEndFrameSegment();
            var right = frame?.GetRightEndFrameSegment();
            if (info?.FrameV == null || left == null || right == null || info.SPLM <= 1e-9) return;

            var direction = info.FrameV.LeftToRight.Normalize();
            var basePoint = new FilteredElementCollector(frameManager.FrameHost.Document).OfClass(typeof(BasePoint)).Cast<BasePoint>()
                .FirstOrDefault(x => !x.IsShared)?.Position ?? XYZ.Zero;
            var leftPoint = left.ProfileCurve.GetStartPoint();
            double leftOffset = frame.GetSideOffset(FrameSide.Left);
            double rightOffset = frame.GetSideOffset(FrameSide.Right);

            double fromBase = (leftPoint - basePoint).DotProduct(direction) + leftOffset;
            double firstSpacing = (-fromBase) % info.SPLM;
            if (firstSpacing < 0) firstSpacing += info.SPLM;
            if (firstSpacing < 1e-9) firstSpacing = info.SPLM;

            double width = (right.ProfileCurve.GetStartPoint() - leftPoint).DotProduct(direction);
            info.DGL1 = firstSpacing;
            info.DGR1 = CommonFrameInfo.RecalculateDglrFromSpacing(width - leftOffset - rightOffset - firstSpacing, info.SPLM, true,
                info.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing);
            info.StudSpacingType = DataClasses.DefaultConfig.Config.SpacingType.FreeBoth;
        }
    }
}
