/*
 * Builds and updates the studs of a bottom-profile ridge block. BottomCrippleRidgeUpdater only
 * wraps BottomCrippleRidgeUpdaterCustom, whose StudCustomUpdater overrides choose the block's
 * members, cut each stud's insert line at the first element or opening edge found upward, and set
 * the placed beam's parameters. The element hit while computing an insert line is kept in a field
 * and read again when parameters are set, so those two overrides share state. Failures are
 * swallowed, leaving a stud unplaced or its parameters partly set.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    /// <summary>
    /// As TopCrippleRidgeUpdater, for a ridge of the bottom profile: the ridge studs stand on the
    /// ridge and run up to the element (or opening sill) found above them.
    /// </summary>
    public class BottomCrippleRidgeUpdater
    {
        private readonly BottomCrippleRidgeUpdaterCustom _ridgeUpdater;

        public BottomCrippleRidgeUpdater(WallFramingManager frameManager, FrameBoxes frameBoxes, PointAndElement topIntersectCustom, RidgeBlock ridgeBlock)
        {
            // The studs updater and the custom updater both get the ridge block's Block, so the
            // members analysed and the members placed come from the same definition.
            _ridgeUpdater = new BottomCrippleRidgeUpdaterCustom(new StudsUpdaterCustom(frameManager, frameBoxes, ridgeBlock.Block), frameManager, topIntersectCustom, ridgeBlock);
        }

        public void CreateUpdate(Ridge ridge, ProfileNode profileNode)
        {
            try
            {
                // Any exception from the whole vertical update is swallowed, so a failed ridge
                // keeps whatever was already placed.
                _ridgeUpdater.UpdateVertical(ridge);
            }
            catch
            {
                // ignored
            }
        }
    }

    public class BottomCrippleRidgeUpdaterCustom : StudCustomUpdater
    {
        private readonly WallFramingManager _frameManager;
        /// <summary>
        /// Not readonly: GetInsertLine replaces it with each hit, and UpdateParameters reads it as
        /// the element on top of the stud.
        /// </summary>
        private PointAndElement _topIntersectCustom;
        private readonly RidgeBlock _ridgeBlock;

        public BottomCrippleRidgeUpdaterCustom(StudsUpdaterCustom updater, WallFramingManager frameManager, PointAndElement topIntersectCustom, RidgeBlock ridgeBlock)
            : base(updater, frameManager, ridgeBlock.Block)
        {
            _frameManager = frameManager;
            _topIntersectCustom = topIntersectCustom;
            _ridgeBlock = ridgeBlock;
        }

        protected override bool IsAllowedToPlace(ref IInsertLineData insertLine, FamilySymbol fs)
        {
            // Every insert line is accepted here; studs without a line were already dropped in
            // GetInsertLine.
            return true;
        }

        protected override List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
        {
            var fv = _frameManager.FrameHost.Fv;
            // The block is analysed at XYZ.Zero along the frame's left-to-right and normal vectors
            // with the current layer width, so the items describe the members relative to the
            // origin.
            return new CustomJoinAnalyzer(_ridgeBlock.Block, _frameManager.Frame.GetCurrentLayerWidth(), doc)
                .AnalyzeT(XYZ.Zero, fv.LeftToRight, fv.Normal, fv.Normal, 0);
        }

        /// <summary>
        /// Casts up from the stud's bottom end; the element or opening edge found becomes the stud's
        /// top. Without one the stud is not placed.
        /// </summary>
        protected override IInsertLineData GetInsertLine(VerticalFrameSegment verticalSegment, IInsertLineData line, out ProfileSegment joinsToTopSegment, out ProfileSegment joinsToBottomSegment)
        {
            IInsertLineData il = base.GetInsertLine(verticalSegment, line, out joinsToTopSegment, out joinsToBottomSegment);
            try
            {
                // A line the base already dropped is returned as it is.
                if (il?.InsertLine != null)
                {
                    // The cast starts at the line's first end point and runs along the frame's
                    // bottom-to-top vector. If the overlay singleton or its intersector is
                    // missing, p is null and the stud is dropped, as with no hit.
                    PointAndElement p = OpeningUpdater.OverlayManagerSingelton?.Intersector?.IntersectWithElementOrOpeningEdgeHeader(
                        il.InsertLine.GetEndPoint(0), _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop,
                        string.Empty, Mark.StudType.RidgeStud, _frameManager.FrameHost.Fv.Normal, false);
                    if (p != null)
                    {
                        _topIntersectCustom = p;
                        // The stud keeps its start and ends at the hit point; for example, a start
                        // at height 2 and a sill found at height 7 give a line from 2 to 7.
                        il.InsertLine = LineUtils.NewLineBound(il.InsertLine.GetEndPoint(0), p.Point);
                    }
                    else
                    {
                        il.InsertLine = null;
                    }
                }
            }
            catch
            {
                // On an exception the stud is dropped rather than placed with the base line.
                if (il != null)
                {
                    il.InsertLine = null;
                }
            }
            return il;
        }

        protected override void UpdateParameters(FamilyInstance beam, CustomJoinItemAnalyzed item, VerticalFrameSegment segment,
            ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment, FramingBeam fb)
        {
            try
            {
                if (beam != null)
                {
                    // The end data and the top slope come last, because they take the element
                    // found above the stud.
                    BeamCreator.SetCenterAndOtherCommonParameters(beam, _frameManager.Frame.GetCreateBeamData(), false);
                    BeamRotator.RotateStud(_frameManager, beam, fb, item.Item.JoinItemDefinition);
                    // The roof slope at the bottom, where the top twin sets it at the top.
                    BeamCreator.SetRoofSlope(beam, segment, _frameManager.Frame, ExtendEndsData.GetDefault(), true, false,
                        joinsToTopSegment, joinsToBottomSegment, false, false, true);
                    CustomJoinUpdaterUtils.SetRowParameter(beam, item);
                    BeamCreator.SetRotatedParametersSpecialCase180(beam, item);
                    new DeleteTopBottomCrippleIfIntersectsRidge().Delete(beam);
                    // The value comes from the latest GetInsertLine that found a hit, or from the
                    // constructor if none did. When that element is not a FamilyInstance, beamTop
                    // is null.
                    var beamTop = _topIntersectCustom?.Element as FamilyInstance;
                    BeamCreator.SetEndData(beam, beamTop, true, true, true, false, false);
                    BeamCreator.SetTopSlopeFromElementOnTop(beam, beamTop, _frameManager.Frame, _frameManager.Frame.CommonWallFrameInfo.FrameV, false, false);
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
