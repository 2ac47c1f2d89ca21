/*
 * Works out where a bottom plate segment's insert curve lies by projecting the segment's profile
 * curve onto the frame's profile plane and pushing it along the plane's bottom-to-top direction.
 * The constructor caches the frame, the profile plane, the frame's bottom offset and the host's
 * frame vectors from the WallFramingManager, and GetBottomSegmentInsertCurve2 reads them on every
 * call. For the last-connectable-beam-center insert type, the line is pushed further by a
 * pass-through distance taken from the segment's custom join through ProfileInsertLineCalculator.
 * Straight results are then stretched to the segment's end lengthen planes. Two static helpers
 * read block height and flange from that same join.
 */
using System;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Utilities;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    /// <summary>
    /// BottomProfileInsertLineCalculator
    /// </summary>
    public class BottomProfileInsertLineCalculator
    {
        private FrameVectors _fv;
        private Func<string, ProfileNode> _bottomNodeSearch;

        private readonly FrameDatumPlane _profilePlane;
        private readonly TotalFrame _frame;
        private readonly double _bottomOffset;
        private readonly WallFramingManager _frameManager;

        public BottomProfileInsertLineCalculator(WallFramingManager frameManager, double bottomOffset = 0)
        {
            _frameManager = frameManager;
            _frame = frameManager.Frame;
            _profilePlane = frameManager.FrameHostProfile.ProfilePlane;
            _bottomOffset = _frame.GetBottomOffset(true);
            _fv = frameManager.FrameHost.Fv;
        }

        public Curve GetBottomSegmentInsertCurve2(ProfileSegment segment, PlateInsertLineType insertLineType)
        {
            // Every offset in this method moves points along this one direction, so the plate
            // stays in the profile plane and only moves upward.
            var pushAlongNormal = _profilePlane.BottomToTop;
            var bottomOffset = WallFramingManager.GetBottomPlateAppliedOffset(segment, _bottomOffset, 
                _frame.IsBottomRotateBySlope(segment));
            // Arcs are offset as a whole curve and returned at once, so they get neither the
            // pass-through shift nor the plane lengthening below.
            if (segment.ProfileCurve.GetCurve() is Arc)
            {
                return segment.ProfileCurve.GetCurvePushed(pushAlongNormal, bottomOffset);
            }
            XYZ startPoint;
            XYZ endPoint;
            // A left segment keeps its profile start and builds its end from the line direction
            // times segment.Length. Any other side keeps the profile end and builds back the same
            // way. Either way the line has the segment's Length, measured from the anchored end.
            if (segment.Side == FrameSide.Left)
            {
                startPoint = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetStartPoint());
                endPoint = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetStartPoint() + segment.ProfileCurve.GetLine().GetVectorOfCurve() * segment.Length);
            }
            else
            {
                endPoint = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetEndPoint());
                startPoint = _profilePlane.PushPointsOnPlane(segment.ProfileCurve.GetEndPoint() + segment.ProfileCurve.GetLine().GetVectorOfCurve().Negate() * segment.Length);
            }

            // The applied offset comes from GetBottomPlateAppliedOffset and depends on whether the
            // bottom rotates by slope.
            startPoint = startPoint + pushAlongNormal * bottomOffset;
            endPoint = endPoint + pushAlongNormal * bottomOffset;

            if (insertLineType == PlateInsertLineType.LastConnectableBeamCenter)
            {
                var customJoint = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, _frame, StudType.BottomStud)?.Block;
                var topConnectionToTrimmers = ProfileInsertLineCalculator.GetToLastConnectableMidPoint(_frame, _frameManager.FrameHost.Document, customJoint
                    );


                topConnectionToTrimmers = BeamCreator.RecalculateBIfNotRotateBySlope(_frame.IsBottomRotateBySlope(segment), _fv, segment, topConnectionToTrimmers);

                var pitch = segment.Pitch;
                // The pass-through distance is divided by the cosine of the pitch so it holds
                // along a sloped segment: with 0.2 and a 60° pitch, cos is 0.5 and the push
                // becomes 0.4.
                var topConnectionToTrimmersWindPitch = topConnectionToTrimmers / DoubleUtilities.SafeCos(pitch);

                startPoint = startPoint + pushAlongNormal * topConnectionToTrimmersWindPitch;
                endPoint = endPoint + pushAlongNormal * topConnectionToTrimmersWindPitch;
            }

            var line = startPoint.NewLineBound(endPoint);
            // Lengthening runs last, on the fully offset line, so the end planes cut the line at
            // its final height.
            line = ProfileInsertLineCalculator.LengthenToPlanes(line, segment) as Line;

            return line;
        }

        public static double GetBlockHeight(TotalFrame frame, Document doc, ProfileSegment blockSegment, bool takeRealSizeNotRecalculated = true)
        {
            try
            {
                // If the segment has no plate setting, customJoint is null and the result depends
                // on how the analyzer handles that.
                var customJoint = PlateSegmentSeparateBlock.GetSegmentPlateSetting(blockSegment, frame, StudType.BottomStud)?.Block;
                var customJointData = new CustomJoinDimensionAnalyzer(customJoint, frame.GetCurrentLayerWidth(), doc);
                return customJointData.GetCustomDimension(XYZ.BasisX, XYZ.BasisY, false);
            }
            catch
            {
                // Any failure while reading the join's dimension gives a height of 0.
                return 0;
            }
        }

        public static double GetLastConnectableElementFlange(TotalFrame frame, Document doc
            , ProfileSegment blockSegment, bool takeRealSizeNotRecalculated = true)
        {
            // Returns only the flange that GetToLastConnectableMidPoint reports for the segment's
            // bottom-stud block, and drops the distance.
            return ProfileInsertLineCalculator.GetLastConnectableElementFlange(frame, doc, PlateSegmentSeparateBlock.GetSegmentPlateSetting(blockSegment, frame, StudType.BottomStud)?.Block);
        }
    }
}
