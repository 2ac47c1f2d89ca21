/*
 * Places details where vertical holes fall on a wall frame, running one pass for the main
 * vertical-hole settings and one for each additional tab. CreateUpdateHoles sets the instance
 * fields VertHoleSettings and Holes for each tab and then runs the base class's inner pass. The
 * Cut* overrides read VertHoleSettings to decide which zones are handled: bottom, top, sill, top
 * cover and bottom pad. For each zone they take the profile's intersections, collect the
 * horizontal beams there, keep those that pass IsValidForTopBottomCut and pass each one to a base
 * insert routine. The routine also receives a callback that builds the virtual vertical beam; for
 * side-face or outer-face locations, the callback cuts that vertical short where it meets the
 * chosen beam.
 */
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VerticalHoles;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Covers the holes themselves; the protected constructor lets subclasses reuse the same
    /// placement with isHoles set to false.
    /// </summary>
    public class VerticalHolesUpdater : DetailsUpdaterBase
    {
        /// <summary>
        /// Always passes true for isHoles, so instances made here work as hole updaters.
        /// </summary>
        public VerticalHolesUpdater(FrameDatumPlane datumPlane, TotalFrame frame, FramingHost frameHost, bool isRunningFromSeparateAddDetailsCommand) : base(datumPlane, frame, frameHost, true, isRunningFromSeparateAddDetailsCommand)
        {
        }

        /// <summary>
        /// For the details on plates and horizontals, which are placed as the holes are.
        /// </summary>
        protected VerticalHolesUpdater(FrameDatumPlane datumPlane, TotalFrame frame, FramingHost frameHost, bool isHoles, bool isRunningFromSeparateAddDetailsCommand) : base(datumPlane, frame, frameHost, isHoles, isRunningFromSeparateAddDetailsCommand)
        {
        }

        /// <summary>
        /// Runs one full placement pass per settings tab and appends each pass's holes to
        /// frame.VerticalHoleManager.InsertedDetails.
        /// </summary>
        public void CreateUpdateHoles(Document doc, HostObjectProfileInLayer wallsProfile, FramingUpdater framingUpdater, List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight)
        {
            // Any exception ends the remaining tabs without a message; holes from tabs that
            // already finished stay in InsertedDetails.
            try
            {
                // Cached before the loop so the direction matches the datum plane for every tab.
                frameBottomToTopDirection = datumPlane.BottomToTop;
                // Must run before the Concat below enumerates AdditionalTabs.
                frame.VerticalHoleManager.VertHoleSettings.InitAdditionalTabs(true, false);
                // Puts the main settings first and then each additional tab, so the main tab's
                // details are created first.
                var vhs = new VerticalHolesInfo[] { frame.VerticalHoleManager.VertHoleSettings }.Concat(frame.VerticalHoleManager.VertHoleSettings.AdditionalTabs);
                foreach(var vh in vhs)
                {
                    // Later calls in this iteration, including the Cut* overrides, read the
                    // settings from this field rather than from a parameter.
                    this.VertHoleSettings = vh;
                    InsertLocationUtils.FixOpenClosed(VertHoleSettings, VertHoleSettings.StudsType);
                    // A fresh list per tab, so only this tab's holes are added to InsertedDetails
                    // at the end of the iteration.
                    this.Holes = new List<VerticalHoleInstance>();
                    CreateUpdateHolesInner(doc, wallsProfile, framingUpdater);
                    // Runs before the dictionaries are replaced below, while they still hold this
                    // tab's created elements.
                    CopyParameters(null);
                    // New dictionaries keep the next tab from seeing elements created by this one.
                    createdBeamsAndHosts = new Dictionary<Element, List<Element>>();
                    createdBeamsAndVertical = new Dictionary<Element, List<Element>>();
                    frame.VerticalHoleManager.InsertedDetails.AddRange(this.Holes);
                }
            }
            catch { }
        }

        /// <summary>
        /// Places hole details on the beams at the frame bottom when the current tab enables
        /// CutBottom.
        /// </summary>
        public override void CutBottom(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
            if (VertHoleSettings.CutBottom)
            {
                var intersectionsBottom = calculated.GetBottomIntersections();               

                // Default callback: the vertical beam from GetVerticalBeam, used uncut.
                Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> virtualBeamCallback = (vecOfLeft, intersect, document) => new VirtualBeam(GetVerticalBeam(vecOfLeft, intersect, document));
                
                foreach (var intersect in intersectionsBottom)
                {
                    // Intersections with an empty second item are skipped, because they have
                    // nothing to place on.
                    if (intersect.Item2.Count > 0)
                    {
                        // тут именно бинимы, на которые будут устанавливаться детали
                        var beams = intersect.Item1.Seg.GetAllBeams(doc);

                        foreach (var beamOrig in beams)
                        {
                            if (beamOrig != null)
                            {
                                // The condition depends only on the tab's settings, so within one
                                // call either every beam gets a trimming callback or none does.
                                if (InsertLocationUtils.IsLocationOnSideFaces(VertHoleSettings.BottomInsertLocation) || InsertLocationUtils.IsLocationBottom(VertHoleSettings.BottomInsertLocation))
                                {
                                    // With top set to false, the vertical keeps its upper end and
                                    // its lower end moves to the bottom beam.
                                    virtualBeamCallback = GetVirtualBeamCallback(totalWallFrame, new List<FamilyInstance>() { beamOrig }, false);
                                }

                                // Beams that fail the check get no detail, although the callback
                                // has already been replaced.
                                if (IsValidForTopBottomCut(beamOrig, VertHoleSettings))
                                {
                                    InsertDetailsBottom(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, intersect, beamOrig, VertHoleSettings.BottomInsertLocation, virtualBeamCallback, StudType.BottomStud);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of CutBottom for the frame top, using TopInsertLocation and the top-stud type.
        /// </summary>
        public override void CutTop(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
            if (VertHoleSettings.CutTop)
            {
                var intersectionsTop = calculated.GetTopIntersections();

                Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> virtualBeamCallback = (vecOfLeft, intersect, document) => new VirtualBeam(GetVerticalBeam(vecOfLeft, intersect, document));

                foreach (var intersect in intersectionsTop)
                {
                    if (intersect.Item2.Count > 0)
                    {
                        // тут именно бинимы, на которые будут устанавливаться детали
                        var beams = intersect.Item1.Seg.GetAllBeams(doc);

                        foreach (var beamOrig in beams)
                        {
                            if (beamOrig != null)
                            {
                                if (InsertLocationUtils.IsLocationOnSideFaces(VertHoleSettings.TopInsertLocation) || InsertLocationUtils.IsLocationTop(VertHoleSettings.TopInsertLocation))
                                {
                                    // With top set to true, the vertical keeps its start point and
                                    // its end moves to the top beam, cutting it at the beam it
                                    // sits under.
                                    virtualBeamCallback = GetVirtualBeamCallback(totalWallFrame, new List<FamilyInstance>() { beamOrig }, true);
                                }

                                if (IsValidForTopBottomCut(beamOrig, VertHoleSettings))
                                {
                                    InsertDetailsOnTop(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, intersect, beamOrig, VertHoleSettings.TopInsertLocation, virtualBeamCallback, StudType.TopStud);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when both CutSill and IncludeOpenings are set, since sills exist only where
        /// openings are taken into account.
        /// </summary>
        public override void CutSill(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
            if (VertHoleSettings.CutSill && VertHoleSettings.IncludeOpenings)
            {
                var intersectionsSill = calculated.GetSillIntersections(totalWallFrame, doc, false, false);

                // Sills never get a trimming callback, whatever SillInsertLocation says; the
                // vertical is always used uncut.
                Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> virtualBeamCallback = (vecOfLeft, intersect, document) => new VirtualBeam(GetVerticalBeam(vecOfLeft, intersect, document));

                foreach (var intersect in intersectionsSill)
                {
                    if (intersect.Item2.Count > 0)
                    {
                        // тут именно бинимы, на которые будут устанавливаться детали
                        var beams = intersect.Item1.Seg.GetAllBeams(doc);

                        foreach (var beamOrig in beams)
                        {
                            if (beamOrig != null)
                            {
                                if (IsValidForTopBottomCut(beamOrig, VertHoleSettings))
                                {
                                    InsertDetailsOnSill(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, intersect, beamOrig, VertHoleSettings.SillInsertLocation, virtualBeamCallback, StudType.SillStud);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places details on the top cover. By default it uses the lowest beams of the top segment
        /// and the uncut vertical.
        /// </summary>
        public override void CutTopCover(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
            if (VertHoleSettings.CutTopCover)
            {
                var intersectionsTopCover = calculated.GetTopCoverIntersections(totalWallFrame, doc);

                foreach (var intersect in intersectionsTopCover)
                {
                    if (intersect.Item2.Count > 0)
                    {
                        // если нет ничего на обвязке, то берем обвязку

                        var beams = TotalFrameUtils.GetTopSegmentMostBottomBeams(doc, intersect.Item1.Seg, true);
                        
                        // When no beams are returned for this segment, nothing is placed for it.
                        if (beams != null)
                        {
                            Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> virtualBeamCallback = (vecOfLeft, interesct, document) => new VirtualBeam(GetVerticalBeam(vecOfLeft, interesct, document));

                            // For side faces or the top face, the beam set changes to the
                            // uppermost beams of the segment, and the vertical is trimmed at those
                            // beams.
                            if (InsertLocationUtils.IsLocationOnSideFaces(VertHoleSettings.TopCoverInsertLocation) || InsertLocationUtils.IsLocationTop(VertHoleSettings.TopCoverInsertLocation))
                            {
                                beams = TotalFrameUtils.GetTopSegmentMostTopBeams(doc, intersect.Item1.Seg, true);
                                virtualBeamCallback = GetVirtualBeamCallback(totalWallFrame, beams, true);
                            }

                            foreach (var beam in beams)
                            {
                                if (IsValidForTopBottomCut(beam, VertHoleSettings))
                                {
                                    InsertDetailsOnTop(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, intersect, beam, VertHoleSettings.TopCoverInsertLocation, virtualBeamCallback, StudType.TopCover);
                                }
                            }
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of CutTopCover for the bottom pad. By default it uses the uppermost beams of the
        /// bottom segment.
        /// </summary>
        public override void CutBottomPad(Document doc, TotalFrame totalWallFrame, FamilySymbol framingSymbol, CalculatedOuterProfile calculated, XYZ _frameStartToEndDir)
        {
            if (VertHoleSettings.CutBottomPad)
            {
                var intersectionsBottomPad = calculated.GetBottomPadIntersections(totalWallFrame, doc);

                foreach (var intersect in intersectionsBottomPad)
                {
                    if (intersect.Item2.Count > 0)
                    {
                        // если нет ничего на обвязке, то берем обвязку

                        var beams = TotalFrameUtils.GetBottomSegmentMostTopBeams(doc, intersect.Item1.Seg, true);
                        
                        if (beams != null)
                        {
                            Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> virtualBeamCallback = (vecOfLeft, interesct, document) => new VirtualBeam(GetVerticalBeam(vecOfLeft, interesct, document));

                            // For side faces or the bottom face, the beam set changes to the
                            // lowest beams, and the vertical is trimmed at them with top set to
                            // false.
                            if (InsertLocationUtils.IsLocationOnSideFaces(VertHoleSettings.BottomPadInsertLocation) || InsertLocationUtils.IsLocationBottom(VertHoleSettings.BottomPadInsertLocation))
                            {
                                beams = TotalFrameUtils.GetBottomSegmentMostBottomBeams(doc, intersect.Item1.Seg, true);
                                virtualBeamCallback = GetVirtualBeamCallback(totalWallFrame, beams, false);
                            }

                            foreach (var beam in beams)
                            {
                                if (IsValidForTopBottomCut(beam, VertHoleSettings))
                                {
                                    InsertDetailsBottom(doc, totalWallFrame, framingSymbol, _frameStartToEndDir, intersect, beam, VertHoleSettings.BottomPadInsertLocation, virtualBeamCallback, StudType.BottomPad);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a callback that cuts the virtual vertical beam at the beams it is placed on; top
        /// chooses which end moves.
        /// </summary>
        private static Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> GetVirtualBeamCallback(TotalFrame totalWallFrame, List<FamilyInstance> placeOnBeams, bool top)
        {
            // The callback captures placeOnBeams and totalWallFrame, so each call trims against
            // the same beam set.
            Func<XYZ, Tuple<XYZ, CurveAndVerticalSegment>, Document, VirtualBeam> callback = (vecOfLeft, intersect, document) =>
            {
                var verticalBeam = GetVerticalBeam(vecOfLeft, intersect, document);
                var virtualBeam = new VirtualBeam(verticalBeam);
                try
                {
                    // With an empty list, the virtual beam is returned with its full length.
                    if (placeOnBeams.Any())
                    {
                        // Each beam trims the curve already cut by the previous one, so the last
                        // beam that gives an intersection sets the final end.
                        foreach (var placeOnBeam in placeOnBeams)
                        {
                            var beamCurve = LocationUtils.GetLocationCurveCurve(placeOnBeam);
                            // The plane passes through the beam's start point, with the frame's
                            // normal as its normal.
                            var plane = PlaneUtils.NewPlane(totalWallFrame.CommonWallFrameInfo.FrameV.Normal, beamCurve.GetEndPoint(0));
                            // Projecting moves the vertical into the beam's plane, so the two
                            // curves can meet even when they are offset across the wall.
                            var projected = ProjectionUtils.CurveProjectionOnPlane(virtualBeam.LocationCurve, plane);
                            // The projected curve is made unbound so a meeting point is found even
                            // when the vertical stops short of the beam or runs past it.
                            var point = IntersectionUtils.GetCurvesIntersectionPoint(beamCurve, CurveUtils.MakeUnbound(projected), null);
                            if (point != null)
                            {
                                // Example with top true: a vertical from (0,0,0) to (0,0,3) meets
                                // a beam at z=2.8 and becomes (0,0,0)–(0,0,2.8); with top false,
                                // it would become (0,0,2.8)–(0,0,3).
                                if (top)
                                    virtualBeam.LocationCurve = LineUtils.NewLineBound(virtualBeam.LocationCurve.GetEndPoint(0), point);
                                else
                                    virtualBeam.LocationCurve = LineUtils.NewLineBound(point, virtualBeam.LocationCurve.GetEndPoint(1));
                            }
                        }
                    }
                }
                catch { }
                // If an exception is thrown, the result is the curve as trimmed so far.
                return virtualBeam;
            };
            return callback;
        }
    }
}
