/*
 * Places detail family instances on vertical studs or joists wherever they cross horizontal frame
 * members: bottom and top segments, additional horizontal members, headers, sills and noggings.
 * CreateUpdateHoles runs one pass per settings tab: the main settings first, then each additional
 * tab. Each pass stores the active tab in the shared VertHoleSettings, which every Cut and Insert
 * method reads, and collects results in Holes. Each Cut method gets intersection points from a
 * CalculatedOuterProfile and picks a support beam. Every point then goes through the same order:
 * find the host stud, pick a face, get the neighbour indices, run the validations, compute and
 * project the insert point, insert the detail and record it. An exception on one point skips only
 * that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VerticalHoles;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update {
    /// <summary>
    /// Updater for details placed on studs and joists. It overrides the base Cut hooks, and for
    /// each support beam it runs the shared per-point validation and insertion chain against the
    /// active VertHoleSettings tab.
    /// </summary>
    public class DetailsOnStudsJoistsUpdater : DetailsUpdaterBase {

        /// <summary>
        /// Forwards all arguments to the base constructor and fixes the base's fourth argument to
        /// false.
        /// </summary>
        public DetailsOnStudsJoistsUpdater(FrameDatumPlane datumPlane, TotalFrame frame, FramingHost frameHost,
            bool isRunningFromSeparateAddDetailsCommand) : base(datumPlane, frame, frameHost, false, isRunningFromSeparateAddDetailsCommand) {
        }

        /// <summary>
        /// Processes the main vertical-hole settings and then every additional tab. Each tab's
        /// inserted details are appended to InsertedDetails on the frame's
        /// DetailsOnStudsJoistsManager, so after the call that list holds the results of all tabs
        /// in tab order.
        /// </summary>
        public void CreateUpdateHoles(Document doc, HostObjectProfileInLayer wallsProfile, FramingUpdater framingUpdater,
            List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight) {
            try {
                // Stored once before the tab loop. The Cut and Insert methods below use
                // FrameBottomToTopDirection as their vecOfLeft, whatever vecOfLeft argument they
                // receive.
                frameBottomToTopDirection = framingUpdater._frameManager.DatumPlane.BottomToTop;
                
                // Prepares the additional tabs before the loop below enumerates them.
                frame.DetailsOnStudsJoistsManager.VertHoleSettings.InitAdditionalTabs(true, true);

                // The main settings object is placed in front of AdditionalTabs. With two
                // additional tabs the loop runs three passes: main, tab 1, tab 2.
                foreach (VerticalHolesInfo tab in (new VerticalHolesInfo[] { frame.DetailsOnStudsJoistsManager.VertHoleSettings })
                    .Concat(frame.DetailsOnStudsJoistsManager.VertHoleSettings.AdditionalTabs)) {
                    // Selecting the active tab here changes what every Cut and Insert method in
                    // this class reads, so the fields below must be reset for each tab.
                    VertHoleSettings = tab;
                    // The stud type is forced to DetailsOnStud before FixOpenClosed runs, because
                    // that call takes the tab and its stud type.
                    VertHoleSettings.StudsType = StudType.DetailsOnStud;
                    InsertLocationUtils.FixOpenClosed(VertHoleSettings, VertHoleSettings.StudsType);

                    // A fresh list for each tab, so that after CreateUpdateHolesInner it holds
                    // only this tab's details before they are copied into InsertedDetails.
                    Holes = new List<VerticalHoleInstance>();

                    CreateUpdateHolesInner(doc, wallsProfile, framingUpdater);

                    // Runs after this tab's insertion and before the created-element dictionaries
                    // are cleared.
                    CopyParameters(null);

                    // Cleared after each tab so that records added through AddToCreatedDictionary
                    // for one tab do not carry into the next tab's pass.
                    createdBeamsAndHosts = new Dictionary<Element, List<Element>>();
                    createdBeamsAndVertical = new Dictionary<Element, List<Element>>();

                    // Appends this tab's Holes to the manager's running list.
                    frame.DetailsOnStudsJoistsManager.InsertedDetails.AddRange(Holes);
                }

            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Runs only when the active tab's CutBottom flag is set. For each bottom segment that has
        /// at least one vertical intersection, it takes the beams returned as the top-most on that
        /// segment. Each beam that passes IsValidForTopBottomCut becomes a support beam for
        /// InsertDetailsBottom. The _frameStartToEndDir argument arrives there as vecOfLeft, which
        /// InsertDetailsBottom replaces with FrameBottomToTopDirection.
        /// </summary>
        public override void CutBottom(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol,
            CalculatedOuterProfile calculated, XYZ _frameStartToEndDir) {
            if (VertHoleSettings.CutBottom) {
                var bottomIntersections = calculated.GetBottomIntersections();
                foreach (var topSeg in bottomIntersections) {
                    // Segments with no vertical intersections are skipped.
                    if (topSeg.Item2.Count > 0) {
                        List<FamilyInstance> mostTopBeams = TotalFrameUtils.GetBottomSegmentMostTopBeams(doc, topSeg.Item1.Seg, true);
                        // A null beam list skips the segment.
                        if (mostTopBeams != null) {
                            // Every valid beam gets its own insertion pass over the same points. A
                            // segment with two valid top-most beams can therefore get two details
                            // per point.
                            foreach (FamilyInstance supportBeam in mostTopBeams) {
                                if (IsValidForTopBottomCut(supportBeam, VertHoleSettings)) {
                                    InsertDetailsBottom(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, topSeg, new VirtualBeam(supportBeam), VertHoleSettings.BottomInsertLocation);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The top counterpart of CutBottom. It is gated by CutTop, takes the bottom-most beams of
        /// each top segment as support beams, and inserts through InsertDetailsTop with
        /// TopInsertLocation.
        /// </summary>
        public override void CutTop(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol,
            CalculatedOuterProfile calculated, XYZ _frameStartToEndDir) {
            if (VertHoleSettings.CutTop) {
                var topIntersections = calculated.GetTopIntersections();
                foreach (var topSeg in topIntersections) {
                    if (topSeg.Item2.Count > 0) {
                        List<FamilyInstance> mostBottomBeams = TotalFrameUtils.GetTopSegmentMostBottomBeams(doc, topSeg.Item1.Seg, true);
                        if (mostBottomBeams != null) {
                            foreach (FamilyInstance supportBeam in mostBottomBeams) {
                                if (IsValidForTopBottomCut(supportBeam, VertHoleSettings)) {
                                    InsertDetailsTop(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, topSeg, new VirtualBeam(supportBeam), VertHoleSettings.TopInsertLocation);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Inserts details where studs cross additional horizontal members, gated by
        /// CutAdditionalHor. The incoming vecOfLeft is replaced by FrameBottomToTopDirection before
        /// it is used. The whole method sits in an outer try, so a failure outside the per-point
        /// loop ends the method silently.
        /// </summary>
        public override void CutHorAdditional(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol,
            CalculatedOuterProfile calculated, XYZ vecOfLeft) {

            try {
                // Taken from the frame's common info rather than from a parameter. It is passed to
                // PickFaceForInsert as the frame's start-to-end direction.
                XYZ _frameStartToEndDir = totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                if (VertHoleSettings.CutAdditionalHor) {
                    var horIntersections = calculated.GetAddhorIntersections(totalWallFrame, doc);
                    foreach (var intersect in horIntersections) {
                        if (intersect.Item2.Count > 0) {
                            // The first element of each intersection's key is the horizontal
                            // member, wrapped as the support beam for all points of that
                            // intersection.
                            var supportBeam = new VirtualBeam(intersect.Item1.Item1);
                            if (supportBeam != null) {
                                vecOfLeft = FrameBottomToTopDirection;
                                // Each point runs the full chain in order: host stud lookup, face
                                // pick, neighbour indices, minimum-distance and crossing-openings
                                // checks, insert point calculation, distance-length check,
                                // projection, insert point check, location-line check, insertion,
                                // and recording. Any failed check moves on to the next point.
                                for (int i = 0; i < intersect.Item2.Count; i++) {
                                    try {
                                        var hole = intersect.Item2[i];
                                        // Finds the stud that owns this intersection point, from
                                        // the point and vecOfLeft.
                                        FamilyInstance hostStud = GetVerticalBeam(vecOfLeft, hole, doc);
                                        // A null stud, or one without a left or right flag when
                                        // the tab requires it, skips the point.
                                        if (!IsHostStudValid(hostStud)) {
                                            continue;
                                        }

                                        // Picks the stud face the detail goes on.
                                        // faceSearchDirection comes out of the call and is handed
                                        // to CalculateInsertPoint, which may replace this face
                                        // through its ref argument.
                                        FaceAndTransfom faceForInsert = PickFaceForInsert(hostStud, VertHoleSettings.AdditionalHorInsertLocation,
                                            totalWallFrame.CommonWallFrameInfo.FrameV, _frameStartToEndDir, intersect.Item2[i].Item1, out XYZ faceSearchDirection);

                                        OffsetFromType offsetTypeLeftRightOrCenter;
                                        // Returns the index of the neighbouring point and, through
                                        // out arguments, the previous index and whether the offset
                                        // is measured from the left, the right or the centre. Both
                                        // indices point into the same intersection list.
                                        int nextIndex = GetNextIndex(i, intersect.Item2.Count, supportBeam, vecOfLeft, out offsetTypeLeftRightOrCenter, out int previousIndex, StudType.DetailsOnStud);

                                        // Compares this point with the neighbour at nextIndex
                                        // against the tab's minimum distance.
                                        if (!IsValidMinDistance(hole.Item1, intersect.Item2, nextIndex, VertHoleSettings)) {
                                            continue;
                                        }
                                        // Checks this point's vertical segment against both the
                                        // next and the previous neighbour's segments, under the
                                        // tab's opening rules.
                                        if (!IsValidCrossOpenings(hole.Item2, intersect.Item2[nextIndex].Item2, intersect.Item2[previousIndex].Item2, VertHoleSettings)) {
                                            continue;
                                        }

                                        TwoBoundingPlanesOfElement boundary = null;
                                        // Computes the insert point and the support beam's two
                                        // bounding planes. The boundary is used later by the
                                        // location-line check, and faceForInsert may be replaced
                                        // for edge locations.
                                        XYZ insertPoint = CalculateInsertPoint(vecOfLeft, intersect.Item2, hole, supportBeam, doc,
                                            VertHoleSettings.AdditionalHorInsertLocation, out boundary, offsetTypeLeftRightOrCenter, ref faceForInsert, faceSearchDirection);

                                        // This check uses the point index and offset side rather
                                        // than the computed point, so it could run earlier. A
                                        // failure here only discards the point already computed.
                                        if (!IsValidDistanceLength(VertHoleSettings, intersect.Item2, i, offsetTypeLeftRightOrCenter, true)) {
                                            continue;
                                        }
                                        // Moves the computed point onto the chosen host face. The
                                        // validation below works with the projected point.
                                        insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, supportBeam, VertHoleSettings.AdditionalHorInsertLocation);
                                        if (!IsValidInsertPoint(insertPoint, faceForInsert, offsetTypeLeftRightOrCenter, supportBeam, hostStud,
                                            VertHoleSettings.AdditionalHorInsertLocation, vecOfLeft)) {
                                            continue;
                                        }

                                        // Final geometric gate. It checks the support beam against
                                        // the face plane using the boundary planes from
                                        // CalculateInsertPoint, with StudType.INVALID as the stud
                                        // type argument.
                                        if (!IsBeamLcIntersectingFaceFlane(supportBeam, faceForInsert, hostStud, boundary, insertPoint, VertHoleSettings.AdditionalHorInsertLocation, StudType.INVALID)) {
                                            continue;
                                        }

                                        // The vertical segment's UID identifies the stud segment
                                        // the detail belongs to.
                                        var inserted = InsertHole(doc, totalWallFrame, framingSymbol,
                                            hole.Item2.Seg.UID, hostStud, faceForInsert, hole, insertPoint, vecOfLeft,
                                            offsetTypeLeftRightOrCenter, supportBeam, true, VertHoleSettings.AdditionalHorInsertLocation);
                                        // Records the created element against its host stud in the
                                        // dictionaries that CreateUpdateHoles clears between tabs.
                                        AddToCreatedDictionary(inserted, hostStud, true);
                                    }
                                    catch (Exception) {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Header variant. It needs both IsSetToCut for the header stud type and IncludeOpenings.
        /// Unlike CutHorAdditional it skips support beams that fail IsValidForTopBottomCut, and it
        /// has no outer try, so exceptions outside the per-point try reach the caller.
        /// </summary>
        public override void CutHeader(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol,
            CalculatedOuterProfile calculated, XYZ vecOfLeft, StudType headerStudType) {

            XYZ _frameStartToEndDir = totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            if (VertHoleSettings.IsSetToCut(headerStudType) && VertHoleSettings.IncludeOpenings) {
                // True only when the tab measures its offset from the open face. This value steers
                // how GetHeaderIntersections builds its intersection lists.
                bool offsetIsFromOpenSide = (VertHoleSettings.OffsetFrom == OffsetFromType.FromOpenFace);

                // Each header stud type can have its own insert location, and that location is
                // used for every step below.
                InsertLocation insertLocation = VertHoleSettings.GetHeaderInsertLocation(headerStudType);

                var allHeaderIntersections = calculated.GetHeaderIntersections(totalWallFrame, doc, headerStudType, offsetIsFromOpenSide, false);
                foreach (var intersect in allHeaderIntersections) {
                    if (intersect.Item2.Count > 0) {
                        // Here the intersection key is the header element itself, not a tuple.
                        var supportBeam = new VirtualBeam(intersect.Item1);
                        if (supportBeam != null) {
                            if (!IsValidForTopBottomCut(supportBeam.Beam, VertHoleSettings)) {
                                continue;
                            }
                            
                            // The incoming vecOfLeft argument is replaced.
                            vecOfLeft = FrameBottomToTopDirection;
                            // Same per-point chain as CutHorAdditional, using the header insert
                            // location.
                            for (int i = 0; i < intersect.Item2.Count; i++) {
                                try {
                                    var hole = intersect.Item2[i];
                                    FamilyInstance hostStud = GetVerticalBeam(vecOfLeft, hole, doc);
                                    if (!IsHostStudValid(hostStud)) {
                                        continue;
                                    }

                                    FaceAndTransfom faceForInsert = PickFaceForInsert(hostStud, insertLocation,
                                        totalWallFrame.CommonWallFrameInfo.FrameV, _frameStartToEndDir, intersect.Item2[i].Item1, out XYZ faceSearchDirection);

                                    OffsetFromType offsetTypeLeftRightOrCenter;
                                    int nextIndex = GetNextIndex(i, intersect.Item2.Count, supportBeam, vecOfLeft, out offsetTypeLeftRightOrCenter, out int previousIndex, StudType.DetailsOnStud);

                                    if (!IsValidMinDistance(hole.Item1, intersect.Item2, nextIndex, VertHoleSettings)) {
                                        continue;
                                    }
                                    if (!IsValidCrossOpenings(hole.Item2, intersect.Item2[nextIndex].Item2, intersect.Item2[previousIndex].Item2, VertHoleSettings)) {
                                        continue;
                                    }

                                    TwoBoundingPlanesOfElement boundary = null;
                                    XYZ insertPoint = CalculateInsertPoint(vecOfLeft, intersect.Item2, hole, supportBeam, doc, insertLocation, out boundary,
                                        offsetTypeLeftRightOrCenter, ref faceForInsert, faceSearchDirection);

                                    if (!IsValidDistanceLength(VertHoleSettings, intersect.Item2, i, offsetTypeLeftRightOrCenter, true)) {
                                        continue;
                                    }
                                    insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, supportBeam, insertLocation);
                                    if (!IsValidInsertPoint(insertPoint, faceForInsert, offsetTypeLeftRightOrCenter, supportBeam, hostStud, insertLocation, vecOfLeft)) {
                                        continue;
                                    }

                                    if (!IsBeamLcIntersectingFaceFlane(supportBeam, faceForInsert, hostStud, boundary, insertPoint, insertLocation, StudType.INVALID)) {
                                        continue;
                                    }

                                    var inserted = InsertHole(doc, totalWallFrame, framingSymbol,
                                        hole.Item2.Seg.UID, hostStud, faceForInsert, hole, insertPoint, vecOfLeft,
                                        offsetTypeLeftRightOrCenter, supportBeam, true, insertLocation);
                                    AddToCreatedDictionary(inserted, hostStud, true);
                                }
                                catch (Exception) {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sill variant, gated by CutSill and IncludeOpenings. For each sill segment with
        /// intersections, only the first element returned by GetSegmentMostBottomBeam is used as
        /// support beam, after IsValidForTopBottomCut. CutTop and CutBottom instead iterate over
        /// every returned beam.
        /// </summary>
        public override void CutSill(Document doc, TotalFrame totalWallFrame,
            FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir) {

            if (VertHoleSettings.CutSill && VertHoleSettings.IncludeOpenings) {
                // Sill intersections are always built with the offset taken from the closed side.
                // CutHeader instead derives this from the tab's OffsetFrom.
                bool offsetIsFromClosedSide = true;
                
                var allSillIntersections = calculated.GetSillIntersections(totalWallFrame, doc, offsetIsFromClosedSide, false);
                foreach (var topSeg in allSillIntersections) {
                    if (topSeg.Item2.Count > 0) {
                        // FirstOrDefault yields null for an empty result, and the null check below
                        // then skips the segment.
                        FamilyInstance segmentMostTopBeam = TotalFrameUtils.GetSegmentMostBottomBeam(doc, topSeg.Item1.Seg).FirstOrDefault();
                        if (segmentMostTopBeam != null) {
                            if (!IsValidForTopBottomCut(segmentMostTopBeam, VertHoleSettings)) {
                                continue;
                            }
                            InsertDetailsSill(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, topSeg, new VirtualBeam(segmentMostTopBeam), VertHoleSettings.SillInsertLocation);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the per-point insertion chain over one sill segment's intersection points, with the
        /// given support beam and insert location.
        /// </summary>
        protected void InsertDetailsSill(Document doc, TotalFrame totalWallFrame,
            FamilySymbol framingSymbol, XYZ vecOfLeft, Tuple<CurveAndFrameOpeningSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>> topSeg,
            VirtualBeam supportBeam, InsertLocation insertLocation) {
            // The vecOfLeft argument is overwritten. CutSill passes its start-to-end direction in
            // this position, but the chain always uses FrameBottomToTopDirection.
            vecOfLeft = FrameBottomToTopDirection;
            XYZ _frameStartToEndDir = totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            for (int i = 0; i < topSeg.Item2.Count; i++) {
                try {
                    var hole = topSeg.Item2[i];
                    FamilyInstance hostStud = GetVerticalBeam(vecOfLeft, hole, doc);
                    if (!IsHostStudValid(hostStud)) {
                        continue;
                    }

                    FaceAndTransfom faceForInsert = PickFaceForInsert(hostStud, insertLocation,
                        totalWallFrame.CommonWallFrameInfo.FrameV, _frameStartToEndDir, topSeg.Item2[i].Item1, out XYZ faceSearchDirection);

                    OffsetFromType offsetTypeLeftRightOrCenter;
                    int nextIndex = GetNextIndex(i, topSeg.Item2.Count, supportBeam, vecOfLeft, out offsetTypeLeftRightOrCenter, out int previousIndex, StudType.DetailsOnStud);
                    if (!IsValidMinDistance(hole.Item1, topSeg.Item2, nextIndex, VertHoleSettings)) {
                        continue;
                    }
                    if (!IsValidCrossOpenings(hole.Item2, topSeg.Item2[nextIndex].Item2, topSeg.Item2[previousIndex].Item2, VertHoleSettings)) {
                        continue;
                    }

                    TwoBoundingPlanesOfElement boundary = null;
                    XYZ insertPoint = CalculateInsertPoint(vecOfLeft, topSeg.Item2, hole, supportBeam, doc, insertLocation, out boundary,
                        offsetTypeLeftRightOrCenter, ref faceForInsert, faceSearchDirection);

                    if (!IsValidDistanceLength(VertHoleSettings, topSeg.Item2, i, offsetTypeLeftRightOrCenter, true)) {
                        continue;
                    }
                    insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, supportBeam, insertLocation);
                    if (!IsValidInsertPoint(insertPoint, faceForInsert, offsetTypeLeftRightOrCenter, supportBeam, hostStud, insertLocation, vecOfLeft)) {
                        continue;
                    }

                    if (!IsBeamLcIntersectingFaceFlane(supportBeam, faceForInsert, hostStud, boundary, insertPoint, insertLocation, StudType.INVALID)) {
                        continue;
                    }

                    var inserted = InsertHole(doc, totalWallFrame, framingSymbol,
                        hole.Item2.Seg.UID, hostStud, faceForInsert, hole, insertPoint, vecOfLeft,
                        offsetTypeLeftRightOrCenter, supportBeam, true, insertLocation);
                    AddToCreatedDictionary(inserted, hostStud, true);
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Runs the per-point insertion chain over one top segment's points. This method is public,
        /// while the sill and bottom variants are protected. Its vecOfLeft argument is overwritten
        /// just as in the other Insert methods.
        /// </summary>
        public void InsertDetailsTop(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, XYZ vecOfLeft,
            Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>> topSeg, VirtualBeam supportBeam,
            InsertLocation insertLocation) {

            vecOfLeft = FrameBottomToTopDirection;
            XYZ _frameStartToEndDir = totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            for (int i = 0; i < topSeg.Item2.Count; i++) {
                try {
                    var hole = topSeg.Item2[i];
                    FamilyInstance hostStud = GetVerticalBeam(vecOfLeft, hole, doc);
                    if (!IsHostStudValid(hostStud)) {
                        continue;
                    }

                    FaceAndTransfom faceForInsert = PickFaceForInsert(hostStud, insertLocation,
                        totalWallFrame.CommonWallFrameInfo.FrameV, _frameStartToEndDir, topSeg.Item2[i].Item1, out XYZ faceSearchDirection);

                    OffsetFromType offsetTypeLeftRightOrCenter;
                    int nextIndex = GetNextIndex(i, topSeg.Item2.Count, supportBeam, vecOfLeft, out offsetTypeLeftRightOrCenter, out int previousIndex, StudType.DetailsOnStud);
                    if (!IsValidMinDistance(hole.Item1, topSeg.Item2, nextIndex, VertHoleSettings)) {
                        continue;
                    }
                    if (!IsValidCrossOpenings(hole.Item2, topSeg.Item2[nextIndex].Item2, topSeg.Item2[previousIndex].Item2, VertHoleSettings)) {
                        continue;
                    }

                    TwoBoundingPlanesOfElement boundary = null;
                    XYZ insertPoint = CalculateInsertPoint(vecOfLeft, topSeg.Item2, hole, supportBeam, doc, insertLocation, out boundary,
                        offsetTypeLeftRightOrCenter, ref faceForInsert, faceSearchDirection);

                    if (!IsValidDistanceLength(VertHoleSettings, topSeg.Item2, i, offsetTypeLeftRightOrCenter, true)) {
                        continue;
                    }
                    insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, supportBeam, insertLocation);
                    if (!IsValidInsertPoint(insertPoint, faceForInsert, offsetTypeLeftRightOrCenter, supportBeam, hostStud, insertLocation, vecOfLeft)) {
                        continue;
                    }

                    if (!IsBeamLcIntersectingFaceFlane(supportBeam, faceForInsert, hostStud, boundary, insertPoint, insertLocation, StudType.INVALID)) {
                        continue;
                    }

                    var inserted = InsertHole(doc, totalWallFrame, framingSymbol,
                        hole.Item2.Seg.UID, hostStud, faceForInsert, hole, insertPoint, vecOfLeft,
                        offsetTypeLeftRightOrCenter, supportBeam, true, insertLocation);
                    AddToCreatedDictionary(inserted, hostStud, true);
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Runs the per-point insertion chain over one bottom segment's points. It is identical to
        /// InsertDetailsTop apart from the segment type in the tuple.
        /// </summary>
        protected void InsertDetailsBottom(Document doc, TotalFrame totalWallFrame,
                           FamilySymbol framingSymbol, XYZ vecOfLeft, Tuple<CurveAndBottomProfileSegment,
                           List<Tuple<XYZ, CurveAndVerticalSegment>>> topSeg, VirtualBeam supportBeam,
                           InsertLocation insertLocation) {
            // The start-to-end direction passed in by CutBottom is discarded here.
            vecOfLeft = FrameBottomToTopDirection;
            XYZ _frameStartToEndDir = totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            for (int i = 0; i < topSeg.Item2.Count; i++) {
                try {
                    var hole = topSeg.Item2[i];
                    FamilyInstance hostStud = GetVerticalBeam(vecOfLeft, hole, doc);
                    if (!IsHostStudValid(hostStud)) {
                        continue;
                    }

                    FaceAndTransfom faceForInsert = PickFaceForInsert(hostStud, insertLocation,
                        totalWallFrame.CommonWallFrameInfo.FrameV, _frameStartToEndDir, topSeg.Item2[i].Item1, out XYZ faceSearchDirection);

                    OffsetFromType offsetTypeLeftRightOrCenter;
                    int nextIndex = GetNextIndex(i, topSeg.Item2.Count, supportBeam, vecOfLeft, out offsetTypeLeftRightOrCenter, out int previousIndex, StudType.DetailsOnStud);
                    if (!IsValidMinDistance(hole.Item1, topSeg.Item2, nextIndex, VertHoleSettings)) {
                        continue;
                    }
                    if (!IsValidCrossOpenings(hole.Item2, topSeg.Item2[nextIndex].Item2, topSeg.Item2[previousIndex].Item2, VertHoleSettings)) {
                        continue;
                    }

                    TwoBoundingPlanesOfElement boundary = null;
                    XYZ insertPoint = CalculateInsertPoint(vecOfLeft, topSeg.Item2, hole, supportBeam, doc, insertLocation, out boundary,
                        offsetTypeLeftRightOrCenter, ref faceForInsert, faceSearchDirection);

                    if (!IsValidDistanceLength(VertHoleSettings, topSeg.Item2, i, offsetTypeLeftRightOrCenter, true)) {
                        continue;
                    }
                    insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, supportBeam, insertLocation);
                    if (!IsValidInsertPoint(insertPoint, faceForInsert, offsetTypeLeftRightOrCenter, supportBeam, hostStud, insertLocation, vecOfLeft)) {
                        continue;
                    }

                    if (!IsBeamLcIntersectingFaceFlane(supportBeam, faceForInsert, hostStud, boundary, insertPoint, insertLocation, StudType.INVALID)) {
                        continue;
                    }

                    var inserted = InsertHole(doc, totalWallFrame, framingSymbol,
                        hole.Item2.Seg.UID, hostStud, faceForInsert, hole, insertPoint, vecOfLeft,
                        offsetTypeLeftRightOrCenter, supportBeam, true, insertLocation);
                    AddToCreatedDictionary(inserted, hostStud, true);
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Nogging variant, gated by CutNogging. It gathers every nogging segment of the frame,
        /// intersects them with the profile, and uses the first beam of each nogging intersection
        /// as the support beam. The _frameStartToEndDir parameter is not read: the face pick uses
        /// the direction recomputed from the frame's common info.
        /// </summary>
        public override void CutNogging(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir) {
            if (VertHoleSettings.CutNogging) {
                XYZ vecOfLeft = FrameBottomToTopDirection;
                XYZ _frameCrossDirection = totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                // A null argument is passed, so the frame's nogging segments are requested without
                // that argument.
                var noggingSegments = totalWallFrame.GetAllNoggingSegments(null);
                var noggingIntersections = calculated.GetNoggingsIntersections(noggingSegments);

                foreach (var noggingIntersect in noggingIntersections) {
                    if (noggingIntersect.Item2.Count > 0) {
                        // FirstOrDefault returns null when the nogging has no beams, and the null
                        // check below then skips it.
                        FamilyInstance noggingMostBottomBeam = noggingIntersect.Item1.GetAllBeams(doc).FirstOrDefault();
                        if (noggingMostBottomBeam != null) {
                            var supportBeam = new VirtualBeam(noggingMostBottomBeam);

                            // Same per-point chain as the other Cut methods, with
                            // NoggingInsertLocation at every step.
                            for (int i = 0; i < noggingIntersect.Item2.Count; i++) {
                                try {
                                    var hole = noggingIntersect.Item2[i];
                                    FamilyInstance hostStud = GetVerticalBeam(vecOfLeft, hole, doc);
                                    if (!IsHostStudValid(hostStud)) {
                                        continue;
                                    }

                                    FaceAndTransfom faceForInsert = PickFaceForInsert(hostStud, VertHoleSettings.NoggingInsertLocation,
                                        totalWallFrame.CommonWallFrameInfo.FrameV, _frameCrossDirection, noggingIntersect.Item2[i].Item1, out XYZ faceSearchDirection);

                                    OffsetFromType offsetTypeLeftRightOrCenter;
                                    int nextIndex = GetNextIndex(i, noggingIntersect.Item2.Count, supportBeam, vecOfLeft, out offsetTypeLeftRightOrCenter, out int previousIndex, StudType.DetailsOnStud);

                                    if (!IsValidMinDistance(hole.Item1, noggingIntersect.Item2, nextIndex, VertHoleSettings)) {
                                        continue;
                                    }
                                    if (!IsValidCrossOpenings(hole.Item2, noggingIntersect.Item2[nextIndex].Item2, noggingIntersect.Item2[previousIndex].Item2, VertHoleSettings)) {
                                        continue;
                                    }

                                    TwoBoundingPlanesOfElement boundary = null;
                                    XYZ insertPoint = CalculateInsertPoint(vecOfLeft, noggingIntersect.Item2, hole, supportBeam, doc,
                                        VertHoleSettings.NoggingInsertLocation, out boundary, offsetTypeLeftRightOrCenter, ref faceForInsert, faceSearchDirection);

                                    if (!IsValidDistanceLength(VertHoleSettings, noggingIntersect.Item2, i, offsetTypeLeftRightOrCenter, true)) {
                                        continue;
                                    }
                                    insertPoint = ProjectInsertPointOnHostFace(faceForInsert, insertPoint, supportBeam, VertHoleSettings.NoggingInsertLocation);
                                    if (!IsValidInsertPoint(insertPoint, faceForInsert, offsetTypeLeftRightOrCenter, supportBeam, hostStud,
                                        VertHoleSettings.NoggingInsertLocation, vecOfLeft)) {
                                        continue;
                                    }

                                    if (!IsBeamLcIntersectingFaceFlane(supportBeam, faceForInsert, hostStud, boundary, insertPoint, VertHoleSettings.NoggingInsertLocation, StudType.INVALID)) {
                                        continue;
                                    }

                                    var inserted = InsertHole(doc, totalWallFrame, framingSymbol,
                                        hole.Item2.Seg.UID, hostStud, faceForInsert, hole, insertPoint, vecOfLeft,
                                        offsetTypeLeftRightOrCenter, supportBeam, true, VertHoleSettings.NoggingInsertLocation);
                                    AddToCreatedDictionary(inserted, hostStud, true);
                                }
                                catch (Exception) {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the model point where a detail goes on the stud that crosses the support beam.
        /// The hole location first snaps to the support beam: to the stud's location-line
        /// intersection, to a web face, or to a main face plus the beam width. It is then shifted
        /// by the tab's Offset along vecOfLeft and, for edge locations, by half the stud's width or
        /// depth. The support beam's two largest opposite faces are returned as boundary.
        /// </summary>
        public XYZ CalculateInsertPoint(XYZ vecOfLeft, List<Tuple<XYZ, CurveAndVerticalSegment>> topSeg, Tuple<XYZ, CurveAndVerticalSegment> intersect,
            VirtualBeam supportBeam, Document doc, InsertLocation insertLocation, out TwoBoundingPlanesOfElement boundary,
            OffsetFromType offsetTypeLeftRightOrCenter, ref FaceAndTransfom faceForInsert, XYZ faceSearchDirection) {
            // Stays null if supportBeam is null, and the caller passes it on unchanged.
            boundary = null;

            // This field is cleared at entry and set to the support beam before the offsets are
            // applied, so afterwards it holds the last support beam used.
            verticalBeamTEMP = null;
            XYZ holeLocation = intersect.Item1;
            // Found again from the same arguments the callers used for hostStud.
            FamilyInstance verticalBeam = GetVerticalBeam(vecOfLeft, intersect, doc);
            if (supportBeam != null) {
                Transform trf = null;
                // Faces come in the beam's own coordinates together with trf. The two helpers
                // below convert the chosen faces to model coordinates.
                List<Face> faces = FaceUtils.GetFacesAll(supportBeam.Beam, out trf, true, false);
                XYZ planeOrtientation = supportBeam.GetFacingOrientation();
                // Collects the faces along the support beam's facing orientation, and the ones
                // facing the opposite way in the next call.
                List<PlanarFace> pfaces1 = DetailsUpdaterBase.FindPlannarFacesByDirection(doc, ref planeOrtientation, trf, faces, false);
                XYZ neg = supportBeam.GetFacingOrientation().Negate();
                List<PlanarFace> pfaces2 = DetailsUpdaterBase.FindPlannarFacesByDirection(doc, ref neg, trf, faces, false);

                // Sorted by ascending area so that Last picks the largest face on each side. If
                // either list is empty, Last throws and the caller's per-point catch skips the
                // point.
                pfaces1 = pfaces1.OrderBy(x => x.Area).ToList();
                pfaces2 = pfaces2.OrderBy(x => x.Area).ToList();
                PlanarFace face1 = pfaces1.Last();
                PlanarFace face2 = pfaces2.Last();

                DetailsUpdaterBase.GetFaceNormalAndOriginInModelCoordinates(trf, face1, out XYZ normal1, out XYZ org1);
                DetailsUpdaterBase.GetFaceNormalAndOriginInModelCoordinates(trf, face2, out XYZ normal2, out XYZ org2);

                // The two largest opposite faces bound the support beam's thickness. The insertion
                // check at the end of the chain uses them.
                boundary = new TwoBoundingPlanesOfElement(new PlannarFaceData(normal1, org1), new PlannarFaceData(normal2, org2));
                // Location-line mode ignores the faces and intersects the stud with a line along
                // vecOfLeft through the original point.
                if (VertHoleSettings.OffsetFromLocationLine) {
                    XYZ holeLocationTEMP = holeLocation;
                    holeLocation = DetailsUpdaterBase.GetIntersectionPointOnFaceByLine(verticalBeam, vecOfLeft, holeLocationTEMP);
                }
                else {
                    
                    if (face1 != null) {
                        // In web-face mode the hole snaps directly onto one of the two largest
                        // faces. FromLeft uses the face whose normal is not on the vecOfLeft side,
                        // and FromRight uses the face whose normal is on it. Any other offset type
                        // keeps face1. The offset at the end then moves the point further away
                        // from that face.
                        if (VertHoleSettings.ConnectToWebFaces) {
                            if (VectorUtils.IsVectorPointingToSide(normal1, vecOfLeft, 0)) {
                                if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft) {
                                    // face1's normal lies on the vecOfLeft side but the offset is
                                    // from the left, so the opposite largest face is used instead.
                                    face1 = pfaces2.Last();
                                    DetailsUpdaterBase.GetFaceNormalAndOriginInModelCoordinates(trf, face1, out normal1, out org1);
                                    holeLocation = GetIntersectionPointOnFace(verticalBeam, normal1, org1);
                                }
                                else {
                                    holeLocation = GetIntersectionPointOnFace(verticalBeam, normal1, org1);
                                }
                            }
                            else {
                                if (offsetTypeLeftRightOrCenter == OffsetFromType.FromRight) {
                                    // face1's normal lies away from the vecOfLeft side but the
                                    // offset is from the right, so the opposite largest face is
                                    // used.
                                    face1 = pfaces2.Last();
                                    DetailsUpdaterBase.GetFaceNormalAndOriginInModelCoordinates(trf, face1, out normal1, out org1);
                                    holeLocation = GetIntersectionPointOnFace(verticalBeam, normal1, org1);
                                }
                                else {
                                    holeLocation = GetIntersectionPointOnFace(verticalBeam, normal1, org1);
                                }
                            }
                        }
                        else {
                            // Without web faces, the point is always taken on face1 and then
                            // shifted across the beam's thickness when face1 is on the wrong side
                            // for the offset.
                            var holeLocationTEMP = GetIntersectionPointOnFace(verticalBeam, normal1, org1);
                            // The smallest angle between the support beam's location curve and the
                            // frame's start-to-end direction. A member inclined by this angle
                            // spans B / cos(angle) measured along vecOfLeft.
                            double minAngle = AngleUtils.GetMinAngle(supportBeam.GetVectorOfLocationCurve(), FrameStartToEndDirection);
                            if (VectorUtils.IsVectorPointingToSide(normal1, vecOfLeft, 0)) {
                                if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft) {
                                    if (AngleUtils.IsAnglePerpendicular(minAngle)) {
                                        // The beam lies square to the frame's direction, so
                                        // crossing it along -vecOfLeft takes exactly its width B.
                                        holeLocation = holeLocationTEMP + vecOfLeft.Negate() * supportBeam.GetB();
                                    }
                                    else {
                                        // An inclined beam is wider along the stud. For example, B
                                        // of 0.15 at an angle of π/3 radians (cos 0.5) gives a
                                        // shift of 0.3.
                                        holeLocation = holeLocationTEMP + vecOfLeft.Negate() * supportBeam.GetB() / Math.Cos(minAngle);
                                    }
                                }
                                else {
                                    holeLocation = holeLocationTEMP;
                                }
                            }
                            else {
                                if (offsetTypeLeftRightOrCenter == OffsetFromType.FromRight) {
                                    if (AngleUtils.IsAnglePerpendicular(minAngle)) {
                                        // The same crossing in the +vecOfLeft direction for the
                                        // right-side offset when face1's normal is not on the
                                        // vecOfLeft side.
                                        holeLocation = holeLocationTEMP + vecOfLeft * supportBeam.GetB();
                                    }
                                    else {
                                        holeLocation = holeLocationTEMP + vecOfLeft * supportBeam.GetB() / Math.Cos(minAngle);
                                    }
                                }
                                else {
                                    holeLocation = holeLocationTEMP;
                                }
                            }
                        }
                    }
                }
            }
            verticalBeamTEMP = supportBeam;
            // The tab's Offset moves the point along vecOfLeft. For example, with vecOfLeft of
            // (0,0,1) and Offset of 0.05, the point moves up by 0.05, or down by 0.05 when the
            // offset is from the left.
            XYZ instPntTEMP = holeLocation + vecOfLeft * VertHoleSettings.Offset;
            if (offsetTypeLeftRightOrCenter == OffsetFromType.FromLeft) {
                instPntTEMP = holeLocation + vecOfLeft.Negate() * VertHoleSettings.Offset;
            }

            // Stays null for locations that are not on an edge. It is passed that way to
            // IfOnEdgeRecalculateFace.
            XYZ facingOfDetailsMustPointToTEMP = null;
            if (InsertLocationUtils.IsLocationOnEdge(insertLocation)) {
                // Edge locations push the point out to the stud's surface. Back edges use the
                // negated FacingOfDetailsMustPointTo, and front edges negate it back to the
                // original direction.
                facingOfDetailsMustPointToTEMP = FacingOfDetailsMustPointTo.Negate();
                if (InsertLocationUtils.IsLocationOnFrontEdge(insertLocation)) {
                    facingOfDetailsMustPointToTEMP = facingOfDetailsMustPointToTEMP.Negate();
                }

                // If the stud faces along the push direction (either sign), its width B is the
                // dimension in that direction, otherwise its depth H. For example, B of 0.1 moves
                // the point 0.05.
                if (VectorUtils.IsVectorsEqualAnySide(FaceUtils.GetFacingOrientation(verticalBeam), facingOfDetailsMustPointToTEMP)) {
                    instPntTEMP += facingOfDetailsMustPointToTEMP * FramingBeamUtils.GetB(verticalBeam) / 2;
                }
                else {
                    instPntTEMP += facingOfDetailsMustPointToTEMP * FramingBeamUtils.GetH(verticalBeam) / 2;
                }
            }

            // Applied to the fully offset point, using both the stud and the support beam, before
            // the face is rechecked.
            instPntTEMP = MoveInsertPointIfTopJustigication(verticalBeam, supportBeam, instPntTEMP, true);

            // For edge locations this may replace faceForInsert through ref. The callers then
            // project the returned point onto the possibly new face.
            DetailsUpdaterBase.IfOnEdgeRecalculateFace(doc, insertLocation, ref faceForInsert, verticalBeam, instPntTEMP, faceSearchDirection, facingOfDetailsMustPointToTEMP);

            return instPntTEMP;
        }

        /// <summary>
        /// Decides whether a stud may host a detail: null never passes. When the tab requires it,
        /// the stud must have its LEFT_SIDE or RIGHT_SIDE parameter set to true, and otherwise any
        /// stud passes.
        /// </summary>
        private bool IsHostStudValid(FamilyInstance hostStud) {
            if (hostStud == null) {
                return false;
            }

            if (VertHoleSettings.AddDetailsOnlyIfVerticalElementHasLeftRight) {
                // Parameters read through the NotNullable helper, so the check yields a plain bool
                // for both sides.
                return FramingParameterUtils.GetParameterValueAsBooleanNotNullable(hostStud, GLOBAL_PARAMETERS.LEFT_SIDE) ||
                    FramingParameterUtils.GetParameterValueAsBooleanNotNullable(hostStud, GLOBAL_PARAMETERS.RIGHT_SIDE);
            }

            return true;
        }
    }
}
