using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    public static partial class BraceUtils
    {
        /// <summary>
        /// Places one brace from the member picked first (stud1 at clickPoint) to a second member
        /// the user picks now (handed back in stud2 and clickPoint2, the start of a chained brace).
        /// Each end is the corner of its picked member and the nearest member it crosses towards
        /// the other pick. The brace is created, fitted by BraceUpdater and stored with the frame.
        /// Cancelled when nothing is picked, Failed when the ends do not give a brace.
        /// </summary>
        public static Result AddBrace(UIDocument uiDoc, WallAndFrames selectedFrame, FamilyInstance stud1, XYZ clickPoint,
            out FamilyInstance stud2, out XYZ clickPoint2, BraceAddPossiton bracePossition, BracingInfo braceSettings)
        {
            stud2 = StudSelectionManager.GetSingleStud(uiDoc, selectedFrame, out clickPoint2);
            if (stud1 == null || clickPoint == null || stud2 == null || clickPoint2 == null)
            {
                return Result.Cancelled;
            }
            if (stud1.Id == stud2.Id)
            {
                return Result.Failed;
            }

            Document doc = uiDoc.Document;
            TotalFrame frame = selectedFrame.Frames[0];
            var fv = frame.CommonWallFrameInfo.FrameV;
            Plane wallPlane = Plane.CreateByNormalAndOrigin(fv.Normal, clickPoint);
            XYZ start = ProjectionUtils.PointProjectionOnPlane(wallPlane, clickPoint);
            XYZ end = ProjectionUtils.PointProjectionOnPlane(wallPlane, clickPoint2);
            XYZ startToEnd = VectorUtils.PickVector(fv.LeftToRight, VectorUtils.GetVectorOnPlane(start, end, wallPlane));

            BracingPickedPointInfo startInfo = GetPickedPointInfo(doc, frame, stud1, start, wallPlane, startToEnd, braceSettings);
            BracingPickedPointInfo endInfo = GetPickedPointInfo(doc, frame, stud2, end, wallPlane, startToEnd.Negate(), braceSettings);
            if (startInfo?.IntersectionPoint == null || endInfo?.IntersectionPoint == null ||
                startInfo.IntersectionPoint.IsAlmostEqualTo(endInfo.IntersectionPoint))
            {
                return Result.Failed;
            }

            var segment = new DiagonalFrameSegment(LineUtils.NewLineBound(startInfo.IntersectionPoint, endInfo.IntersectionPoint),
                frame.BracingManager.Braces.Count, FrameSide.Left, bracePossition, braceSettings.BuildInPlace, braceSettings)
            {
                StartInfo = startInfo,
                EndInfo = endInfo,
                BraceDrawDirectionIsFromTopToBottom = fv.BottomToTop.DotProduct(end - start) < 0
            };

            WallFramingManager wfm = WallFramingManager.GetFrameManager(selectedFrame.FrameHost, frame);
            FamilyInstance brace = BeamCreator.CreateBeam(frame.GetCreateBeamData(), selectedFrame.FrameHost.UniqueId, doc,
                braceSettings.GetFramingSymbol(doc, wfm.CurrentLayerWidth), wfm.FrameHostLevel, segment.ProfileCurve.GetLine(),
                frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
            if (brace == null)
            {
                return Result.Failed;
            }
            StudInfo.PersistOn(brace, selectedFrame.FrameHost.UniqueId, "");
            segment.ProfileCurve.FramingBeamsMngr.AddEmptyFramingBeam(doc);
            segment.ProfileCurve.FramingBeamsMngr.FramingBeams[0] = new FramingBeam(brace);
            frame.BracingManager.Braces.Add(segment);

            new BraceUpdater(wfm).UpdateBraceSegment(segment, frame, FrameBoxes.GetOpeningBoxesNoHeightWidth(wfm), out bool deleteBrace);
            if (deleteBrace)
            {
                segment.RemoveAllBeams(doc);
                frame.BracingManager.Braces.Remove(segment);
                return Result.Failed;
            }

            frame.PersistOn(selectedFrame.FrameHost, FramingUpdater.GetUpdaterForFrame(selectedFrame.FrameHost, frame).MainLayer);
            return Result.Succeeded;
        }

        /// <summary>
        /// One end of a new brace: the picked member (a stud, or else a plate) and the nearest
        /// member crossing it towards the other end.
        /// </summary>
        private static BracingPickedPointInfo GetPickedPointInfo(Document doc, TotalFrame frame, FamilyInstance picked, XYZ pickedPoint,
            Plane wallPlane, XYZ towardsOtherEnd, BracingInfo braceSettings)
        {
            VerticalFrameSegment stud = frame.FindVerticalSegmentByBeamUid(picked.UniqueId);
            bool isHorizontal = stud == null;
            string segmentUid = isHorizontal ? frame.SearchAnyPlateSegment(picked.UniqueId)?.UID : stud.UID;
            var pickedSegment = new LineBeamAndSegmentUID(picked.GetLocationCurveLineAsCopy(), segmentUid, picked, StudType.INVALID)
            {
                PickedSegmentPoint = pickedPoint
            };
            return BracingPickedPointInfoUtils.GetBraceEndInfo(doc, pickedPoint, frame, pickedSegment.SegmentLine, isHorizontal,
                wallPlane, towardsOtherEnd, pickedSegment, braceSettings);
        }

        /// <summary>
        /// Clears both insert-side switches of a brace and its side offset, so it sits on its axis
        /// until the side is set again.
        /// </summary>
        public static void ResetBraceInsertLeftRightParameter(this FamilyInstance brace)
        {
            brace.NullifyInsertLeftRightParameters();
        }

        /// <summary>
        /// Puts the brace's section to the external or internal side of its axis. The family's left
        /// is the external side while the brace runs along the frame's left-to-right direction and
        /// the internal side when it runs against it. Centred braces get neither switch.
        /// </summary>
        public static void SetBraceInsertLeftRight(FamilyInstance brace, BraceAddPossiton addToSide, XYZ braceDirection, XYZ frameLeftToRight)
        {
            if (addToSide == BraceAddPossiton.ToCenter || addToSide == BraceAddPossiton.NONE)
            {
                brace.ResetBraceInsertLeftRightParameter();
                return;
            }

            bool alongFrame = braceDirection.DotProduct(frameLeftToRight) >= 0;
            bool insertLeft = (addToSide != BraceAddPossiton.ToInternalSide) == alongFrame;
            FramingParameterUtils.SetParameterValue(brace, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, insertLeft);
            FramingParameterUtils.SetParameterValue(brace, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, !insertLeft);
        }
    }
}
