/*
 * Places ridge studs from a ridge block by overriding StudCustomUpdater hooks. GetItemsToPlace
 * analyzes the block at the origin along the frame's left-to-right and normal directions.
 * GetInsertLine takes the base insert line, casts a ray downward from its top end to find the
 * element or opening header below, and starts the line there. UpdateParameters then sets common
 * parameters, rotation, roof slope, row and the bottom connection on the placed beam. The element
 * found below is kept in a field, so UpdateParameters uses whatever the most recent GetInsertLine
 * stored.
 */
using System.Collections.Generic;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Features;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class TopCrippleRidgeUpdaterCustom : StudCustomUpdater
    {
        private readonly WallFramingManager _frameManager;
        /// <summary>
        /// Starts as the constructor value and is overwritten by each successful downward hit.
        /// UpdateParameters reads it for the bottom connection.
        /// </summary>
        PointAndElement _bottomIntersectCustom;
        private readonly RidgeBlock _ridgeBlock;

        public TopCrippleRidgeUpdaterCustom(StudsUpdaterCustom updater, WallFramingManager frameManager, PointAndElement bottomIntersectCustom, RidgeBlock ridgeBlock) : base(updater, frameManager, ridgeBlock.Block)
        {
            _frameManager = frameManager;
            _bottomIntersectCustom = bottomIntersectCustom;
            _ridgeBlock = ridgeBlock;
        }

        /// <summary>
        /// Accepts every insert line and family symbol without filtering.
        /// </summary>
        protected override bool IsAllowedToPlace(
            ref IInsertLineData insertLine, FamilySymbol fs)
        {
            return true;
        }

        protected override List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
        {
            // The block is analyzed at the origin with no extra height, using the current layer
            // width.
            var p = XYZ.Zero;
            var additionalHeight = 0D;

            var customJoinAnalyzer = new CustomJoinAnalyzer(_ridgeBlock.Block, 
                _frameManager.Frame.GetCurrentLayerWidth(), doc);

            var analyzed = customJoinAnalyzer.AnalyzeT(p,
                _frameManager.FrameHost.Fv.LeftToRight, _frameManager.FrameHost.Fv.Normal, 
                _frameManager.FrameHost.Fv.Normal,
                additionalHeight);

            return analyzed;
        }

        protected override IInsertLineData GetInsertLine(
            VerticalFrameSegment verticalSegment, IInsertLineData line, out ProfileSegment joinsToTopSegment, out ProfileSegment joinsToBottomSegment)
        {
            IInsertLineData il = base.GetInsertLine(verticalSegment, line, out joinsToTopSegment, out joinsToBottomSegment);

            try
            {
                if (il?.InsertLine != null)
                {
                    // The ray starts at end point 1 of the insert line and runs along the negated
                    // BottomToTop direction. A missing singleton or intersector gives null, which
                    // is handled like no hit.
                    PointAndElement p = OpeningUpdater.OverlayManagerSingelton?.Intersector?.IntersectWithElementOrOpeningEdgeHeader(
                        il.InsertLine.GetEndPoint(1), _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate(),
                        string.Empty, Mark.StudType.RidgeStud,
                        _frameManager.FrameHost.Fv.Normal, false);

                    if (p != null)
                    {
                        _bottomIntersectCustom = p;
                        // The new line runs from the hit point up to the original end point 1. For
                        // example, a top at height 3.0 and a hit at 2.4 give a line from 2.4 to
                        // 3.0.
                        il.InsertLine = LineUtils.NewLineBound(p.Point, il.InsertLine.GetEndPoint(1));
                    }
                    else
                    {
                        // With nothing found below, the line is cleared, so no unshortened base
                        // line is returned.
                        il.InsertLine = null;
                    }
                }
            }
            catch
            {
                // A failed lookup also clears the line, for the same reason as the no-hit case.
                if (il?.InsertLine != null)
                {
                    il.InsertLine = null;
                }
            }

            return il;
        }

        protected override void UpdateParameters(
            FamilyInstance beam,
            CustomJoinItemAnalyzed item,
            VerticalFrameSegment segment,
            ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment, FramingBeam fb)
        {
            try
            {
                if (beam != null)
                {
                    // Steps run in a fixed order: common parameters, rotation, roof slope, row,
                    // the 180-degree special case, cripple deletion, and last the start data and
                    // bottom slope from the element below.
                    BeamCreator.SetCenterAndOtherCommonParameters(beam, _frameManager.Frame.GetCreateBeamData(), false);

                    BeamRotator.RotateStud(_frameManager, beam, fb, item.Item.JoinItemDefinition);
                    BeamCreator.SetRoofSlope(beam, segment,
                        _frameManager.Frame, ExtendEndsData.GetDefault(), false, true,
                        joinsToTopSegment, joinsToBottomSegment, false, false, true);
                    CustomJoinUpdaterUtils.SetRowParameter(beam, item);

                    BeamCreator.SetRotatedParametersSpecialCase180(beam, item);

                    // Runs the top and bottom cripple deletion check against the newly placed
                    // ridge stud.
                    DeleteTopBottomCrippleIfIntersectsRidge di = new DeleteTopBottomCrippleIfIntersectsRidge();
                    di.Delete(beam);

                    // If the stored element is not a FamilyInstance, the cast yields null and that
                    // null is passed on to both calls. Any exception stops the remaining steps, so
                    // the beam may be left with only some parameters set.
                    var beamBottom = _bottomIntersectCustom.Element as FamilyInstance;
                    BeamCreator.SetStartData(beam, beamBottom, true, true, true, false, false, true);
                    BeamCreator.SetBottomSlopeFromElementOnBottom(beam, beamBottom, 
                        _frameManager.Frame, _frameManager.Frame.CommonWallFrameInfo.FrameV, false, false);
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
