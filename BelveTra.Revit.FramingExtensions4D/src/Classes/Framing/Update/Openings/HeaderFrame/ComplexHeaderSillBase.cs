/*
 * Builds and keeps up to date the beams of a custom header or sill over a framed opening. Update
 * first computes the needed profile model from the opening profile, applying side offsets through
 * the callback and filling miter values. It then syncs the opening's existing segments to that
 * model and handles each segment in turn. Vertical segments lose their beams. Other segments get
 * one beam per join item that the overlay manager accepts. Subclass constructors set
 * _customConnection, _rotateBySlope and _isHeader after this constructor has run, and they
 * override the x axis, the perpendicular offset and the side lengthen amounts.
 */
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class ComplexHeaderSillBase : BottomPlateUpdater
    {
        protected readonly FrameOpening FOpening;
        protected readonly Document _doc;
        protected readonly FrameDatumPlane DatumPlane;
        protected readonly DataClasses.TotalFrame Frame;
        protected bool _rotateBySlope = true;
        protected bool _isHeader = true;

        protected ComplexHeaderSillBase(FrameOpening fOpening, WallFramingManager frameManager, string openingUid = "", bool isSill = false)
            : base(frameManager, StudType.BottomStud, fOpening.OpeningInfo.OpeningUID, isSill)
        {
            FOpening = fOpening;
            Frame = frameManager.Frame;
            _doc = frameManager.FrameHost.Document;
            DatumPlane = frameManager.DatumPlane;
            // Every segment is allowed, so header and sill segments are filtered only by the
            // checks inside Update.
            _isSegmentAllowedToCreate = (x, y) => true;
            // Uncut-plate settings are built with the sill stud type for both the header and the
            // sill variants.
            _uncutPlatesThroughOpeningSettings = new Classes.Framing.Update.TopBottomPlates.CreateUpdate.UncutPlatesThroughOpeningSettings(
                Frame, StudType.SillStud);
        }

        public void Update(OpeningHeaderFrame openingHeaderFrame,
            ProfileCurveModel openingInfoProfileOfOpening,
            Action<BottomProfileModel> addSideOffset, 
            RidgeBlock crippleRidgeBlock)
        {
            try
            {
                // The model is computed and synced before any beam work, so the loop below sees
                // segments that already match the needed profile.
                var neededModel = GetHeaderProfileModel(openingInfoProfileOfOpening, addSideOffset, crippleRidgeBlock);
                Sync(neededModel, openingHeaderFrame);

                // A null header frame or segment list makes this foreach throw after Sync has run,
                // and the surrounding catch then ends the update without placing beams.
                foreach (var segment in openingHeaderFrame?.Segments?.Segments!)
                {
                    UpdateSegment(segment);
                }
            }
            catch
            {
            }
        }

        private void UpdateSegment(BottomProfileSegment segment)
        {
            try
            {
                if (segment == null)
                {
                    return;
                }

                // Segments collinear with the datum plane's BottomToTop direction are not header
                // segments, so their beams are removed instead of updated.
                bool isValidHeaderSegment = IsValidHeaderSegment(segment);
                
                if (isValidHeaderSegment)
                {
                    Update(segment);
                }
                else
                {
                    segment.ProfileCurve.RemoveAllBeams(_doc);
                }
            }
            catch
            {
            }
        }
        

        private void Update(ProfileSegment segment)
        {
            try
            {
                if (segment == null)
                {
                    return;
                }

                // Prepares the segment's framing beam slots for the definition's total beam count;
                // the callback adds an empty framing beam to the segment, and later code addresses
                // these slots by index.
                ProfileSegmentUtils.InitializeSegment(segment, _customConnection.Definition.GetTotalBeamCount(), _doc,
                    (seg, index) => seg.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(_doc));

                if (_isSegmentValidToCreate.Invoke(segment))
                {
                    XYZ startPoint = segment.ProfileCurve.GetStartPoint();
                    XYZ xAxis = GetXAxis(segment);
                    // The base returns 0, which leaves the start point unmoved; the header and
                    // sill overrides supply the opening's top or bottom offset.
                    double offsetPerpendicularToSegment = GetOffsetPerpendicularToSegment(segment);
                    XYZ offsetPerpendicularToSegmentXyz = xAxis * offsetPerpendicularToSegment;
                    startPoint = startPoint + offsetPerpendicularToSegmentXyz;
                    Func<double, double> recalculateB = (distance) => BeamCreator.RecalculateBIfNotRotateBySlope(_rotateBySlope, _fv, segment, distance);
                    var joinAnalyzer = new CustomJoinAnalyzer(_customConnection, _frameManager,
                        recalculateB);
                    var analyzedItems = joinAnalyzer.AnalyzeEnd(startPoint, xAxis, _fv.Normal, -1);
                    int ind = 0;

                    // The profile curve is used without the offset, and the offset vector is
                    // passed separately when each insert curve is derived.
                    Curve unOffsetedProfile = segment.ProfileCurve.GetCurve();
                    foreach (var item in analyzedItems)
                    {
                        var insertCurve = GetInsertCurveFromUnOffsetProfile(segment, unOffsetedProfile, offsetPerpendicularToSegmentXyz, item);
                        // The overlay manager decides whether this beam may be placed; a curve
                        // that is not a Line reaches it as null through the as cast.
                        if (OpeningUpdater.OverlayManagerSingelton.CanAddSillHeader(insertCurve as Line, item.Symbol.Symbol,
                                GetDesiredFacingOrientation(item),
                                false))
                        {
                            // Arguments are evaluated left to right, so with ind at 0 the call
                            // receives slot 0 and then 1, and ind is left at 1 for the next item.
                            UpdateCustomInner(segment, insertCurve, ind++, ind, item, offsetPerpendicularToSegmentXyz);
                        }
                        else
                        {
                            try
                            {

                                // A rejected item still advances ind, so later items keep the slot
                                // that matches their position in analyzedItems; any failure while
                                // removing is ignored.
                                segment.ProfileCurve.FramingBeamsMngr.FramingBeams[ind++].RemoveAll(_doc);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    segment.ProfileCurve.RemoveAllBeams(_doc);
                }
            }
            catch
            {
            }
        }

        protected virtual XYZ GetXAxis(ProfileSegment segment)
        {
            // The cross product of the segment direction and the frame normal gives an in-plane
            // direction perpendicular to the segment, and the negation picks its side; the sill
            // override leaves it unnegated, so sill offsets go the other way.
            return segment.ProfileCurve.GetVector().CrossProduct(_fv.Normal).Negate();
        }

        protected virtual double GetOffsetPerpendicularToSegment(ProfileSegment segment)
        {
            return 0;
        }

        private XYZ GetDesiredFacingOrientation(CustomJoinItemAnalyzed item)
        {
            try
            {
                // Items marked Rotate90 face along the datum plane normal; all others, and any
                // item whose definition cannot be read, face BottomToTop.
                if (item.Item.JoinItemDefinition.Rotate90)
                {
                    return DatumPlane.Normal;
                }
                
            }
            catch
            {
            }

            return DatumPlane.BottomToTop;
        }

        private BottomProfileModel GetHeaderProfileModel(ProfileCurveModel openingInfoProfileOfOpening, Action<BottomProfileModel> addSideOffset, RidgeBlock crippleRidgeBlock)
        {
            var calc = new BottomProfileModelCalculator(DatumPlane, null, null, Frame, DatumPlane.FrameHost, 0, null) // no core layer: opening header/sill profile only
            { UseCenterAnSplitToLeftRightSegmnetGroups = false };
            var neededModel = calc.GetBottomProfileModel(openingInfoProfileOfOpening, null,
                !_isHeader, _rotateBySlope 
                , crippleRidgeBlock, true, !_isHeader);
            // Side offsets are applied before the miter fill, so miters are computed on the
            // lengthened end segments.
            addSideOffset?.Invoke(neededModel);
            bool calcEndsAutomaticly = true;
            // Miters apply when the top/bottom plate miter setting is on or in roof mode.
            bool applyMiter = Frame.CommonWallFrameInfo.ToolsSettings.MitterTopBottomPlates.Value || GLOBAL_STATE.IsRoof() ;

            MitterByParameters.FillMiterByParameterValues(DatumPlane.BottomToTop, calcEndsAutomaticly, 0,
                (isStart, segment) => 0, Frame,
                _rotateBySlope,
                neededModel.LeftSegmentGroup?.Segments,
                new List<BottomProfileSegment>(),
                _isHeader,
                applyMiter,
                Frame.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates);
            return neededModel;
        }

        private void Sync(BottomProfileModel neededModel, OpeningHeaderFrame openingHeaderFrame)
        {
            // Without a left group nothing is synced and the existing segments stay as they are.
            if (neededModel?.LeftSegmentGroup != null)
            {
                bool calcEndsAutomaticly = true;
                bool applyMiter = Frame.CommonWallFrameInfo.ToolsSettings.MitterTopBottomPlates.Value || GLOBAL_STATE.IsRoof() ;

                // Miter values are filled again with the same arguments used when the model was
                // built.
                MitterByParameters.FillMiterByParameterValues(DatumPlane.BottomToTop, calcEndsAutomaticly, 0,
                    (isStart, segment) => 0, Frame,
                    _rotateBySlope,
                    neededModel.LeftSegmentGroup?.Segments,
                    new List<BottomProfileSegment>(),
                    _isHeader,
                    applyMiter,
                    Frame.CommonWallFrameInfo.ToolsSettings.ApplyMitterOffToWallToolMitterTopBottomPlates);

                    PlateSegmentSyncWithNeeded sync = new PlateSegmentSyncWithNeeded(_doc, false); // as BottomProfileUpdater's default: nodes are not moved
                    // A null header frame passes null as the existing segments.
                    sync.Sync(openingHeaderFrame?.Segments?.Segments,
                        neededModel?.LeftSegmentGroup?.Segments);
                
            }
        }

        public void AddOpeningLeftAndRightSideOffsets(BottomProfileModel neededModel)
        {
            // Each side is adjusted separately: the left side moves the first segment and the
            // right side moves the last.
            AddOpeningLeftSideOffsets(neededModel);

            AddOpeningRightSideOffsets(neededModel);
        }

        public void AddOpeningRightSideOffsets(BottomProfileModel neededModel)
        {
            var offsets = GetRightSideLengthen();
            // Needs at least one segment in the left group; the null check covers only a null last
            // element.
            BottomProfileSegment? startSegment = neededModel.LeftSegmentGroup.Segments.Last();
            if (startSegment is not null)
            {
                var vector = startSegment.ProfileCurve.GetVector();
                // Starts from the end point of the opening's top line and moves along the segment
                // direction by the right-side offset, which is converted from a LeftToRight
                // distance into a distance along the segment.
                var pointOnLeft = CurveUtils.GetEndPoint(FOpening.OpeningInfo.GetTopLine(DatumPlane), 1) + vector * offsets.ConvertDistanceInSrcVectorToDistanceInDestVector(DatumPlane.LeftToRight, vector);
                var planeLeftOut = PlaneUtils.NewPlane(DatumPlane.LeftToRight.Negate(), pointOnLeft);
                // The last segment's end is lengthened or shortened to the plane through that
                // point whose normal runs along the frame's left-right axis.
                ProfileSegmentUtils.ShothenLenghenSegmentToPlane(planeLeftOut, startSegment, false, true, null, true);
            }
        }

        public void AddOpeningLeftSideOffsets(BottomProfileModel neededModel)
        {
            var leftOffsets = GetLeftSideLengthen();
            BottomProfileSegment? startSegment = neededModel.LeftSegmentGroup.Segments.First();
            if (startSegment is not null)
            {
                var vector = startSegment.ProfileCurve.GetVector();
                // Mirrors the right side: starts from the top line's start point and moves against
                // the segment direction, so a positive offset lengthens the first segment past the
                // opening's left edge.
                var pointOnLeft = CurveUtils.GetEndPoint(FOpening.OpeningInfo.GetTopLine(DatumPlane), 0) + vector.Negate() * leftOffsets.ConvertDistanceInSrcVectorToDistanceInDestVector(DatumPlane.LeftToRight, vector);
                var planeLeftOut = PlaneUtils.NewPlane(DatumPlane.LeftToRight.Negate(), pointOnLeft);
                ProfileSegmentUtils.ShothenLenghenSegmentToPlane(planeLeftOut, startSegment, false, true, null, true);
            }
        }

        /// <summary>
        /// The base adds no extra length; the header and sill subclasses return their computed side
        /// offsets.
        /// </summary>
        protected virtual double GetRightSideLengthen()
        {
            return 0;
        }

        protected virtual double GetLeftSideLengthen()
        {
            return 0;
        }

        public bool IsVerticalCreateRidges(BottomProfileSegment bottomSegment)
        {
            // The exact complement of IsValidHeaderSegment: true for segments collinear with
            // BottomToTop.
            return bottomSegment.ProfileCurve.GetVector().IsCollinearVectors(DatumPlane.BottomToTop);
        }

        public bool IsValidHeaderSegment(BottomProfileSegment bottomSegment)
        {
            return !bottomSegment.ProfileCurve.GetVector().IsCollinearVectors(DatumPlane.BottomToTop);
        }

        public Curve GetFirsItemInsertCurve(ProfileSegment segment, RidgeBlock crippleRidgeBlock)
        {
            try
            {
                // Analysis uses the ridge block's join definition instead of _customConnection,
                // and no perpendicular offset is applied.
                var joinAnalyzer = new CustomJoinAnalyzer(crippleRidgeBlock.Block, _frameManager);
                XYZ startPoint = segment.ProfileCurve.GetStartPoint();
                XYZ xAxis = GetXAxis(segment);
                var analyzedItems = joinAnalyzer.AnalyzeEnd(startPoint, xAxis, _fv.Normal, -1);
                Curve unOffsetedProfile = segment.ProfileCurve.GetCurve();
                var item = analyzedItems?.FirstOrDefault();
                if (item != null)
                {
                    var insertCurve = GetInsertCurveFromUnOffsetProfile(segment, unOffsetedProfile, XYZ.Zero, item);
                    return insertCurve;
                }
            }
            catch
            {
            }
            // Used when there is no analyzed item or when any step throws; a null segment gives
            // null.
            return segment?.ProfileCurve?.GetCurve();
        }
    }
}
