using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    /// <summary>
    /// Places the members of the stud block on the stud lines of a frame: each line is cut
    /// between the bottom and the top plates, each block item is shifted from it, and members
    /// that would cross an opening's members or a gap T-join are not placed.
    /// </summary>
    public class StudCreatorUpdaterBase
    {
        protected readonly WallFramingManager _frameManager;
        protected readonly FrameBoxes _frameBoxes;
        protected readonly TotalFrame _frame;
        protected readonly Document _doc;
        protected readonly CustomConnectionBase _block;
        private readonly RotateBySlopeAndPushToSideReCalculator _reCalculator;

        public StudCreatorUpdaterBase(WallFramingManager frameManager, FrameBoxes frameBoxes)
            : this(frameManager, frameBoxes, frameManager.Frame.GetStudBlock())
        {
        }

        public StudCreatorUpdaterBase(WallFramingManager frameManager, FrameBoxes frameBoxes, CustomConnectionBase block)
        {
            _frameManager = frameManager;
            _frameBoxes = frameBoxes ?? new FrameBoxes();
            _frame = frameManager.Frame;
            _doc = frameManager.FrameHost.Document;
            _block = block;
            _reCalculator = new RotateBySlopeAndPushToSideReCalculator(frameManager);
        }

        /// <summary>
        /// The block's items laid out from the origin along the frame, each with its shift from
        /// the stud line.
        /// </summary>
        protected internal virtual List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
        {
            var fv = _frameManager.FrameHost.Fv;
            var analyzer = new CustomJoinAnalyzer(_block, _frame.GetCurrentLayerWidth(), doc, null, null, _frame.GetIFamilySymbolAndDimensionDataProvider());
            return analyzer.AnalyzeT(XYZ.Zero, fv.LeftToRight, fv.Normal, fv.Normal, 0);
        }

        protected internal Line GetSegmentCenterLine(VerticalFrameSegment segment)
        {
            return segment.ProfileCurve.GetLine();
        }

        /// <summary>
        /// The line from the centre line of the bottom plates' last connectable member to that of
        /// the top plates (the family cuts the stud back by half their flanges), and the plate
        /// segments it joins (by the segment's uids, else the plates it meets). Null when
        /// nothing is left between them.
        /// </summary>
        protected internal virtual Line GetInsertLine(VerticalFrameSegment segment, Line line, out ProfileSegment startProfileSegment, out ProfileSegment endProfileSegment)
        {
            var up = _frame.CommonWallFrameInfo.FrameV.BottomToTop;
            startProfileSegment = _frame.SearchBottomProfileSegment(segment.BottomUID) ?? FindPlate(_frame.GetBottomPlateSegments(false), line);
            endProfileSegment = (ProfileSegment)_frame.SearchTopProfileSegment(segment.TopUID) ?? FindPlate(_frame.GetTopPlateSegments(), line);

            var start = PointOnPlate(line, startProfileSegment, line.GetEndPoint(0)) + up * (startProfileSegment?.ProfileCurve == null ? 0 : BottomProfileInsertLineCalculator.GetBlockHeight(_frame, _doc, startProfileSegment) - BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, startProfileSegment) / 2);
            var end = PointOnPlate(line, endProfileSegment, line.GetEndPoint(1)) - up * (endProfileSegment?.ProfileCurve == null ? 0 : TopProfileInsertLineCalculator.GetBlockHeight(_frame, _doc, endProfileSegment) - TopProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, endProfileSegment) / 2);
            if ((end - start).DotProduct(up) <= _doc.Application.ShortCurveTolerance) return null;
            return Line.CreateBound(start, end);
        }

        internal static ProfileSegment FindPlate(List<ProfileSegment> plates, Line line)
        {
            return plates?.FirstOrDefault(x => x?.ProfileCurve != null && Intersect(line, x) != null);
        }

        /// <summary>
        /// Where the stud's vertical meets the plate segment's line inside the segment.
        /// </summary>
        private static XYZ Intersect(Line line, ProfileSegment plate)
        {
            var plateCurve = plate.ProfileCurve.GetCurve();
            var points = IntersectionUtils.GetIntersectPointsReal(LineUtils.NewLineUnbound(line.GetEndPoint(0), line.Direction), plateCurve);
            return points?.FirstOrDefault();
        }

        private static XYZ PointOnPlate(Line line, ProfileSegment plate, XYZ fallback)
        {
            return plate?.ProfileCurve == null ? fallback : Intersect(line, plate) ?? fallback;
        }

        protected internal Line ReCalculateYTranslatedLine(Line line, XYZ yTranslation, ProfileSegment startProfileSegment, ProfileSegment endProfileSegment)
        {
            return _reCalculator.ReCalculate(line, yTranslation, endProfileSegment, startProfileSegment);
        }

        /// <summary>
        /// A member may not cross a gap T-join or a protected zone; one that runs into an
        /// opening's members is moved beside them when the tool settings say so, else refused.
        /// </summary>
        protected internal virtual bool IsAllowedToPlace(ref Line insertLine, FamilySymbol fs)
        {
            var line = insertLine;
            var boxes = (_frameBoxes.TJoinBoxesFromGaps ?? new List<OrientedXYZBox>())
                .Concat(_frameBoxes.ProtectionBoxes ?? new List<OrientedXYZBox>());
            if (boxes.Any(x => x != null && x.IsIntersecting(line, true))) return false;
            var resolveType = _frame.CommonWallFrameInfo.ToolsSettings.ElementIntersectsBboxResolveType == ElementIntersectsBoundingBoxResolveType.Move
                ? ElementIntersectsBoundingBoxResolveType.Move : ElementIntersectsBoundingBoxResolveType.Delete;
            return !OrientedBoundingBoxFromElements.IsIntersectingAndCantFix(_frame.Get180(), ref insertLine, _frameBoxes.OpeningBoxesFromElements, fs, resolveType);
        }

        protected internal bool IsCutLengthValid(VerticalFrameSegment segment, Line insertLine)
        {
            return insertLine != null && insertLine.Length > _frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(StudType.VerticalStud);
        }

        protected internal FamilyInstance CreateBeam(CustomJoinItemAnalyzed item, Line insertLine)
        {
            return BeamCreator.CreateBeam(_frame.GetCreateBeamData(), _frameManager.FrameHost.UniqueId, _doc, item.Symbol.Symbol, _frameManager.FrameHostLevel,
                insertLine, _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value, false, "", false);
        }

        protected virtual void UpdateParameters(FamilyInstance beam, CustomJoinItemAnalyzed item, VerticalFrameSegment segment,
            ProfileSegment joinsToBottomSegment, ProfileSegment joinsToTopSegment, FramingBeam fb, bool isCreated)
        {
            UpdateParameters(_frameManager, beam, item, segment, joinsToTopSegment, joinsToBottomSegment, fb, isCreated);
        }

        /// <summary>
        /// Common stud parameters, the turn of the member, the slopes of its ends at the plates and
        /// the half-turn parameters of its block item.
        /// </summary>
        public static void UpdateParameters(WallFramingManager frameManager, FamilyInstance beam, CustomJoinItemAnalyzed item, VerticalFrameSegment segment,
            ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment, FramingBeam fb, bool isCreated)
        {
            if (beam == null) return;
            try
            {
                BeamCreator.SetCenterAndOtherCommonParameters(beam, frameManager.Frame.GetCreateBeamData(), false);
                BeamRotator.RotateStud(frameManager, beam, fb, item.Item.JoinItemDefinition);
                BeamCreator.SetRoofSlope(beam, segment, frameManager.Frame, ExtendEndsData.GetDefault(), true, true,
                    joinsToTopSegment, joinsToBottomSegment, false, false, true);
                BeamCreator.SetRotatedParametersSpecialCase180(beam, item);
            }
            catch
            {
                // ignored
            }
        }
    }
}
