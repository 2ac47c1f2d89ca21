/*
 * Computes the line along which a top plate of a profile segment is placed. For a line, one end is
 * taken from the segment's start or end, depending on its side, and the other end is found by
 * walking the segment length along its direction. Both ends are pushed onto the profile plane and
 * moved downward by the applied top offset, while arcs are pushed as a whole. For
 * LastConnectableBeamCenter the ends move further by the block's distance to its last connectable
 * beam, divided by the cosine of the pitch. Two static helpers measure the segment's top-stud
 * block.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using System;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    public class TopProfileInsertLineCalculator
    {
        private FrameVectors _fv;
        private Func<string, ProfileNode> _bottomNodeSearch;

        private readonly FrameDatumPlane _profilePlane;

        private readonly TotalFrame _frame;
        /// <summary>
        /// Read once at construction, so a later change to the frame's top offset is not seen by
        /// this instance.
        /// </summary>
        private readonly double _offset;

        private readonly WallFramingManager _frameManager;

        public TopProfileInsertLineCalculator(WallFramingManager frameManager, double bottomOffset = 0)
        {                
            _frameManager = frameManager;

            _frame = frameManager.Frame;
            _profilePlane = frameManager.FrameHostProfile.ProfilePlane;
            _offset = _frame.GetTopOffset(true);

            _fv = frameManager.FrameHost.Fv;
        }

        public Curve GetTopInsertCurve(ProfileSegment segment, PlateInsertLineType insertLineType)
        {
            // Downward direction on the profile plane. Every offset below moves the points along
            // it.
            var rotation = _profilePlane.BottomToTop.Negate();

            var totalOffset = WallFramingManager.GetTopPlateAppliedOffset(segment, _offset, _frame.IsTopRotateBySlope(segment));

            // Arcs skip the rebuild from end points and are returned pushed by the same total
            // offset.
            if (segment.ProfileCurve.GetCurve() is Arc)
                return segment.ProfileCurve.GetCurvePushed(rotation, totalOffset);

            XYZ startNodeLocation, endNodeLocation;
           
            // Left segments keep their start point exact and rebuild the end from the length.
            // Other segments keep their end point exact and rebuild the start.
            if (segment.Side == Frame.FrameSide.Left)
            {
                startNodeLocation = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetStartPoint());
                endNodeLocation = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetStartPoint() + segment.ProfileCurve.GetLine().GetVectorOfCurve() * segment.Length);
            }
            else
            {
                endNodeLocation = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetEndPoint());
                startNodeLocation = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetEndPoint() + segment.ProfileCurve.GetLine().GetVectorOfCurve().Negate() * segment.Length);
            }

            startNodeLocation += rotation * totalOffset;
            endNodeLocation += rotation * totalOffset;
            
            if (insertLineType == PlateInsertLineType.LastConnectableBeamCenter)
            {
                var blockToFirstBeamHeight = ProfileInsertLineCalculator.GetToLastConnectableMidPoint(_frame, _frameManager.FrameHost.Document,
                    PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, _frame, StudType.TopStud)?.Block);

                blockToFirstBeamHeight = BeamCreator.RecalculateBIfNotRotateBySlopeTopPlate(_frame.IsTopRotateBySlope(segment), _fv, segment, blockToFirstBeamHeight);

                var pitch = segment.Pitch;
                // Example: a 0.25 ft distance at a pitch of 30° (cos ≈ 0.866) moves the line about
                // 0.289 ft.
                var delta = blockToFirstBeamHeight / DoubleUtilities.SafeCos(pitch);

                startNodeLocation += rotation * delta;
                endNodeLocation += rotation * delta;
            }

            var insertCurweve = LineUtils.NewLineBound(startNodeLocation, endNodeLocation);

            // The as-cast yields null if the adjusted curve is not a Line.
            insertCurweve = ProfileInsertLineCalculator.LengthenToPlanes(insertCurweve, segment) as Line;

            return insertCurweve;
        }
        
        /// <summary>
        /// Measures the top-stud block's custom dimension along X and Y at the current layer width.
        /// Any exception gives 0.
        /// </summary>
        public static double GetBlockHeight(TotalFrame frame, Document doc, ProfileSegment blockSegment, bool takeRealSizeNotRecalculated = true)
        {
            try
            {
                var connection = PlateSegmentSeparateBlock.GetSegmentPlateSetting(blockSegment, frame, StudType.TopStud)?.Block;

                return new CustomJoinDimensionAnalyzer(connection, frame.GetCurrentLayerWidth(), doc)
                    .GetCustomDimension(XYZ.BasisX, XYZ.BasisY);
            }
            catch { return 0; }
        }

        public static double GetLastConnectableElementFlange(TotalFrame frame, Document doc, ProfileSegment blockSegment, bool takeRealSizeNotRecalculated = true)
        {
            // As in GetBlockHeight, a segment with no block setting passes a null block.
            return ProfileInsertLineCalculator.GetLastConnectableElementFlange(frame, doc, PlateSegmentSeparateBlock.GetSegmentPlateSetting(blockSegment, frame, StudType.TopStud)?.Block);
        }
    }
}
