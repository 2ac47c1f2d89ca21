/*
 * Brings the uncut plate segments of a target bottom profile in line with the current profile,
 * then reconciles their framing beams. For each uncut segment of the needed model,
 * UpdateUnCutNodes gathers the current left and right segments whose lines overlap it. It uses
 * them to fill in node UIDs, pitch, and the start and end join data. Finally it hands the current
 * and needed uncut segments to UpdateUnCutSegments, which removes beams from current segments and
 * gives each matching needed segment the current segment's ProfileCurve object. Each stage has its
 * own try/catch, so a failure skips only that stage.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    public class UncutPlateUpdater
    {
        private readonly Document _doc;
        private readonly GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;
        /// <summary>
        /// When false, UpdateUnCutSegments removes the beams of every current uncut segment before
        /// matching curves.
        /// </summary>
        private readonly bool _isUncutByOpeningPlate;

        public UncutPlateUpdater(Document doc, GeometryAnalyzer.ValueObjects.FrameVectorBase fv, bool isUncutByOpeningPlate)
        {
            _doc = doc;
            _fv = fv;
            _isUncutByOpeningPlate = isUncutByOpeningPlate;
        }

        /// <summary>
        /// needed is updated in place; from current only its uncut segments' beams and curve
        /// objects are touched. With updateNeededUncutProfileNodesByCurrent false, node UIDs come
        /// from the first and last nodes of needed's own list instead of being matched against
        /// current.
        /// </summary>
        public void UpdateUnCutNodes(BottomProfileModel needed, BottomProfileModel current, bool updateNeededUncutProfileNodesByCurrent = true)
        {
            try
            {      
                List<ProfileSegment> existingUncutSegments = needed.GetBottomPlateUnCutSegments();

                foreach (ProfileSegment uncutToUpdate in existingUncutSegments)
                {
                    Line uncutLine = uncutToUpdate.ProfileCurve.GetLine();
                    List<ProfileSegment> leftRightSegments = new List<ProfileSegment>();
                    
                    ////////////////////////////////////////////////
                    ///////////////Left and Right
                    ////////////////////////////////////////////////
                    try
                    {
                        // Left-group segments keep their order and only those whose line overlaps
                        // the uncut line count; an exception here leaves the list with whatever
                        // was gathered.
                        leftRightSegments.AddRange(
                            current.LeftSegmentGroup.Segments
                            .FindAll(x => x.ProfileCurve.GetLine().Intersect(uncutLine) == SetComparisonResult.Overlap)
                            .ToList());
                    }
                    catch { }
                    try
                    {
                        var list = current.RightSegmentGroup.Segments
                            .FindAll(x => x.ProfileCurve.GetLine().Intersect(uncutLine) == SetComparisonResult.Overlap)
                            .ToList();
                        // The right group is reversed before appending, so index 0 is the first
                        // overlapping left segment or, when there is none, the last overlapping
                        // right one; the pitch copy below takes index 0.
                        list.Reverse();
                        leftRightSegments.AddRange(list);
                    }
                    catch { }

                    ////////////////////////////////////////////////
                    ///////////////ProfileNodes
                    ////////////////////////////////////////////////
                    if (updateNeededUncutProfileNodesByCurrent)
                    {
                        try
                        {
                            // An existing UID is kept only if a node with it is still in current;
                            // an empty, blank or stale UID is recomputed from the overlapping
                            // segments.
                            bool lftNodeExists = !string.IsNullOrWhiteSpace(uncutToUpdate.LeftNodeUID)
                                && current.ProfileNodes.Any(x => x.UID == uncutToUpdate.LeftNodeUID);
                            if (!lftNodeExists)
                            {
                                ProfileModelCalculatorBase.SetUncutLeftProfileNode(uncutToUpdate, leftRightSegments, current.ProfileNodes);
                            }
                        }
                        catch { }

                        try
                        {
                            bool rgtNodeExists = !string.IsNullOrWhiteSpace(uncutToUpdate.RightNodeUID)
                                && current.ProfileNodes.Any(x => x.UID == uncutToUpdate.RightNodeUID);
                            if (!rgtNodeExists)
                            {
                                ProfileModelCalculatorBase.SetUncutRightProfileNode(uncutToUpdate, leftRightSegments, current.ProfileNodes);
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        try
                        {
                            // First and Last throw on an empty node list; the catch then leaves
                            // the old UID in place.
                            uncutToUpdate.LeftNodeUID = needed.ProfileNodes.First().UID;
                        }
                        catch { }
                        try
                        {
                            uncutToUpdate.RightNodeUID = needed.ProfileNodes.Last().UID;
                        }
                        catch { }
                    }

                    ////////////////////////////////////////////////
                    ///////////////Pitch
                    ////////////////////////////////////////////////

                    uncutToUpdate.Length = uncutLine.ApproximateLength;
                    // Length was just refreshed from the uncut line, but pitch changes only when
                    // an overlapping segment exists; otherwise the previous pitch stays.
                    if (leftRightSegments.Any())
                    {
                        uncutToUpdate.Pitch = leftRightSegments[0].Pitch;
                        uncutToUpdate.PitchOnZPlane = leftRightSegments[0].PitchOnZPlane;
                    }

                    ////////////////////////////////////////////////
                    ///////////////IsEndLeft
                    ////////////////////////////////////////////////
                    try
                    {
                        // The plane passes through the uncut start with normal LeftToRight, and
                        // the segment closest to it supplies the start-side data.
                        Plane planeLeft = PlaneUtils.NewPlane(_fv.LeftToRight, CurveUtils.GetEndPoint(uncutLine, 0));
                        ProfileSegment segmentLeft = ProfileSegmentUtils.GetSegmentClosestToPlane(planeLeft, needed.LeftSegmentGroup.Segments, needed.RightSegmentGroup.Segments);
                        // Overlapping current segments, when any exist, replace the fallback
                        // search over needed's own left and right groups.
                        if (leftRightSegments.Any())
                        {
                            segmentLeft = ProfileSegmentUtils.GetSegmentClosestToPlane(planeLeft, leftRightSegments, new List<ProfileSegment>());
                        }
                        if (segmentLeft != null)
                        {
                            uncutToUpdate.IsEndLeft = segmentLeft.IsEndLeft;
                            uncutToUpdate.IsTConnectionStart = segmentLeft.IsTConnectionStart;
                            uncutToUpdate.LengthenAnalyticalLines0 = segmentLeft.LengthenAnalyticalLines0;
                            uncutToUpdate.VJoinData.SetStart(segmentLeft.VJoinData.Start);
                            uncutToUpdate.SlopeP0 = segmentLeft.SlopeP0;
                            uncutToUpdate.SlopeP0onZPlane = segmentLeft.SlopeP0onZPlane;
                            uncutToUpdate.StartFlange = segmentLeft.StartFlange;
                            uncutToUpdate.StartFlangeType = segmentLeft.StartFlangeType;
                            uncutToUpdate.StartIsCuttedFlange = segmentLeft.StartIsCuttedFlange;
                            uncutToUpdate.StartEndAngle = segmentLeft.StartEndAngle;
                            uncutToUpdate.StartIsCuttedByOpening = segmentLeft.StartIsCuttedByOpening;

                            uncutToUpdate.JoinsToOnStart = segmentLeft.JoinsToOnStart;
                            if (segmentLeft.AdditionalSettings != null)
                            {
                                try
                                {
                                    // A fresh dictionary is built, so adding or removing keys on
                                    // one segment does not show in the other; the stored values
                                    // themselves are not copied.
                                    uncutToUpdate.AdditionalSettings = new Dictionary<string, object>(segmentLeft.AdditionalSettings);
                                }
                                catch { }
                            }
                            // Settings come from the start-side segment only; the end block below
                            // does not touch them.
                            uncutToUpdate.Settings = segmentLeft.Settings;
                        }
                    }
                    catch
                    {
                    }

                    ////////////////////////////////////////////////
                    ///////////////IsEndRight
                    ////////////////////////////////////////////////
                    try
                    {
                        // The normal is negated so the plane at the uncut end faces right to left,
                        // mirroring the start-side search.
                        Plane planeRight = PlaneUtils.NewPlane(_fv.LeftToRight.Negate(), CurveUtils.GetEndPoint(uncutLine, 1));
                        ProfileSegment segmentRight = ProfileSegmentUtils.GetSegmentClosestToPlane(planeRight, needed.LeftSegmentGroup.Segments, needed.RightSegmentGroup.Segments);
                        if (leftRightSegments.Any())
                        {
                            segmentRight = ProfileSegmentUtils.GetSegmentClosestToPlane(planeRight, leftRightSegments, new List<ProfileSegment>());
                        }
                        if (segmentRight != null)
                        {
                            // Only end-side fields are copied here, so start data set by the block
                            // above is not overwritten.
                            uncutToUpdate.IsEndRight = segmentRight.IsEndRight;
                            uncutToUpdate.IsTConnectionEnd = segmentRight.IsTConnectionEnd;
                            uncutToUpdate.LengthenAnalyticalLines1 = segmentRight.LengthenAnalyticalLines1;
                            uncutToUpdate.VJoinData.SetEnd(segmentRight.VJoinData.End);
                            uncutToUpdate.SlopeP1 = segmentRight.SlopeP1;
                            uncutToUpdate.SlopeP1onZPlane = segmentRight.SlopeP1onZPlane;
                            uncutToUpdate.EndFlange = segmentRight.EndFlange;
                            uncutToUpdate.EndFlangeType = segmentRight.EndFlangeType;
                            uncutToUpdate.EndIsCuttedByFlange = segmentRight.EndIsCuttedByFlange;
                            uncutToUpdate.EndIsCuttedByOpening = segmentRight.EndIsCuttedByOpening;

                            uncutToUpdate.JoinsToOnEnd = segmentRight.JoinsToOnEnd;
                        }
                    }
                    catch { }
                }
                //////////////////////////////////////////////
                /////////////DELETE UNEEDED and assign new
                //////////////////////////////////////////////
                List<ProfileSegment> UnCutSegments = current.GetBottomPlateUnCutSegments();
                // current's uncut segments are passed as the first argument and needed's as the
                // second, so inside UpdateUnCutSegments the list named existingUncutSegments holds
                // current's segments.
                UpdateUnCutSegments(UnCutSegments, existingUncutSegments);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Works on the first list, the current segments. If the second list is empty, or the plate
        /// is not uncut by opening, their beams are all removed first. Then each current segment
        /// whose curve equals a needed segment's curve gives that needed segment its ProfileCurve
        /// object, and each current segment without a match has its beams removed.
        /// </summary>
        void UpdateUnCutSegments(List<ProfileSegment> existingUncutSegments, List<ProfileSegment> uncutSegments)
        {
            try
            {
                if (existingUncutSegments != null || existingUncutSegments.Count > 0)
                {
                    //if not uncut segments than delete all
                    if (uncutSegments == null || uncutSegments.Count == 0)
                    {
                        try
                        {
                            existingUncutSegments.ForEach(x => x.RemoveAllBeams(_doc));
                        }
                        catch { }
                    }

                    if (!_isUncutByOpeningPlate)
                    {
                        try
                        {
                            existingUncutSegments.ForEach(x => x.RemoveAllBeams(_doc));
                        }
                        catch { }
                    }

                    List<BottomProfileSegment> toRemove = new List<BottomProfileSegment>();
                    foreach (BottomProfileSegment existingUncutSegment in existingUncutSegments)
                    {
                        try
                        {
                            // Only the first needed segment with an equal curve is taken; needed
                            // segments with a null curve are skipped.
                            var ex = uncutSegments.Find(x => x.ProfileCurve != null && x.ProfileCurve.IsEqualCurves(existingUncutSegment.ProfileCurve.GetCurve()));
                            if (ex != null)
                            {
                                // The needed segment now holds this ProfileCurve object, with
                                // whatever beam manager it carries, in place of its own.
                                ex.ProfileCurve = existingUncutSegment.ProfileCurve;
                            }
                            else
                            {
                                toRemove.Add(existingUncutSegment);
                            }
                        }
                        catch { }
                    }
                    if (toRemove.Count > 0)
                    {
                        try
                        {
                            // Unmatched segments are gathered during the loop and cleared only
                            // afterwards.
                            toRemove.ForEach(x => x.RemoveAllBeams(_doc));
                        }
                        catch { }
                    }
                }
            }
            catch
            { }
        }
    }
}
