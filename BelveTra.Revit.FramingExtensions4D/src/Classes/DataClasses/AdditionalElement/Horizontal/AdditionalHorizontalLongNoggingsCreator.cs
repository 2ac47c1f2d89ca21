using System.Collections.Generic;
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal
{
    /// <summary>
    /// Places an additional horizontal element as one long piece from its start member to its end
    /// member (the short creator places one piece per bay instead).
    /// </summary>
    public class AdditionalHorizontalLongNoggingsCreator
    {
        private readonly TotalFrame _frame;
        private readonly FramingHost _frameHost;
        private readonly WallFramingManager _frameManager;
        private readonly List<OrientedXYZBox> _openingBoxes;

        public AdditionalHorizontalLongNoggingsCreator(TotalFrame frame, FramingHost frameHost, WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes)
        {
            _frame = frame;
            _frameHost = frameHost;
            _frameManager = frameManager;
            _openingBoxes = openingBoxes;
        }

        public void CreateUpdate(AdditionalElementCreateData currentSegment, AdditionalElementCreateData mainSegment, int number)
        {
            CreateUpdate(currentSegment, mainSegment, number, _frameManager);
        }

        public void CreateUpdate(AdditionalElementCreateData currentSegment, AdditionalElementCreateData mainSegment, int number, WallFramingManager frameManager)
        {
            try
            {
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return;
                }
                var insertLine = GetHorizontalAdditionalInsertLine(mainSegment, currentSegment, frameManager);
                if (insertLine == null)
                {
                    return;
                }
                var doc = _frameHost.Document;
                HorizontalAdditionalNoggingCustomUpdater.InitAdditionalIfEmpty(currentSegment, insertLine, frameManager.Frame);
                UtilsWallPlus.RemoveAddSegmentFramingBeams(currentSegment.CreatedSegment.ProfileCurve, mainSegment.NoggingSettings.Block.Block.Definition.GetTotalBeamCount(), doc);
                var level = LevelUtils.GetLevel(currentSegment.StartSegment.SegmentBeam, false);
                new HorizontalAdditionalNoggingCustomUpdater(frameManager, doc, mainSegment.NoggingSettings, level, _openingBoxes,
                        currentSegment.EndSegment.SegmentBeam, currentSegment.StartSegment.SegmentBeam)
                    .CreateUpdate(currentSegment, mainSegment, insertLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// As GetInsertLine; a copy in a group that has no member to measure from takes the one of
        /// the group's main element.
        /// </summary>
        public static Line GetHorizontalAdditionalInsertLine(AdditionalElementCreateData mainGroupSegment, AdditionalElementCreateData currentSegment, WallFramingManager frameManager)
        {
            if (currentSegment != null && currentSegment.MeasureFromSegment == null)
            {
                currentSegment.MeasureFromSegment = mainGroupSegment?.MeasureFromSegment;
            }
            return GetInsertLine(currentSegment, frameManager);
        }

        /// <summary>
        /// The line between the start and the end member, parallel to the member measured from and
        /// at the element's distance from it (upward, or downward for arrays counted from the top).
        /// Null when a member is missing or the lines do not cross.
        /// </summary>
        public static Line GetInsertLine(AdditionalElementCreateData currentSegment, WallFramingManager frameManager)
        {
            try
            {
                var startLine = currentSegment?.StartSegment?.SegmentLine;
                var endLine = currentSegment?.EndSegment?.SegmentLine;
                var measureLine = currentSegment?.MeasureFromSegment?.SegmentLine;
                if (startLine == null || endLine == null || measureLine == null)
                {
                    return null;
                }
                var frame = frameManager.Frame;
                var up = frame.CommonWallFrameInfo.FrameV.BottomToTop;
                if (ArrayFromTopBottomUtils.IsFromTop(currentSegment.NoggingSettings.Settings.Array1.ArrayDirection))
                {
                    up = up.Negate();
                }
                double distance = currentSegment.GetDistanceFromMeasureSegment(frame.CommonWallFrameInfo.FrameHostSlope, frame.GetCurrentLayerWidth(), currentSegment.DistanceFromMeasureSegment);
                var origin = measureLine.GetEndPoint(0) + up * distance;
                var direction = measureLine.Direction;
                var p0 = Cross(origin, direction, startLine);
                var p1 = Cross(origin, direction, endLine);
                return p0 == null || p1 == null || p0.IsAlmostEqualTo(p1) ? null : Line.CreateBound(p0, p1);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Where the line through origin along direction crosses the (unbounded) member line, both
        /// lying in one plane.
        /// </summary>
        private static XYZ Cross(XYZ origin, XYZ direction, Line member)
        {
            var q = member.GetEndPoint(0);
            var v = member.Direction;
            var n = direction.CrossProduct(v);
            double nn = n.DotProduct(n);
            if (nn < 1e-12)
            {
                return null;
            }
            double t = (q - origin).CrossProduct(v).DotProduct(n) / nn;
            return origin + direction * t;
        }
    }
}
