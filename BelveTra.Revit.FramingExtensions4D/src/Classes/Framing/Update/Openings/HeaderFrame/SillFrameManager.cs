/*
 * Builds and updates the sill frame of an opening, with its child frames, from the opening's
 * bottom profile. FormHeaderFrameProfile projects the opening's bottom curves onto the host
 * profile plane and closes them into a profile whose top is the sill's bottom segment.
 * SplitInTriangles then cuts that profile where sloped bottom curves cross the sill, giving one
 * piece per frame. The existing sill frame takes the first piece and its ChildFrames take the
 * rest; child frames are added or deleted so the count matches. Each frame is then updated with
 * side offsets, triangle plate fixes and vertical studs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class SillFrameManager
    {
        /// <summary>
        /// Supplies the document, datum plane, host profile and framing symbols used for every
        /// piece.
        /// </summary>
        private readonly WallFramingManager _framingManager;
        /// <summary>
        /// The sill frame that gets updated is read from this field, while the geometry comes from
        /// the fOpening argument of FormHeaderFrameProfile.
        /// </summary>
        private readonly FrameOpening _fOpening;

        public SillFrameManager(WallFramingManager framingManager, FrameOpening fOpening)
        {
            _fOpening = fOpening;
            _framingManager = framingManager;
        }

        public void FormHeaderFrameProfile(FrameOpening fOpening, ComplexSillUpdater headerFrameUpdater,
            RidgeBlock crippleRidgeBlock)
        {
            // Without a bottom profile there is nothing to split, so the sill frame is left
            // unchanged.
            if (fOpening == null || fOpening.OpeningInfo == null || fOpening.OpeningInfo.ProfileOfOpening == null)
            {
                return;
            }

            ProfileCurveModel profileForSplit;

            Document doc = _framingManager.FrameHost.Document;
            FrameDatumPlane _fv = _framingManager.DatumPlane;

            var tmpCurves = fOpening.OpeningInfo.ProfileOfOpening.BottomCurves;
            // Bottom curves are pushed onto the host's profile plane so their intersections with
            // the sill curve are computed in one plane.
            tmpCurves = tmpCurves.Select(c => _framingManager.FrameHostProfile.ProfilePlane.PushCurveOnPlane(c)).ToList();
            Line leftLine = fOpening.OpeningInfo.GetLeftLine(_fv);
            Line rightLine = fOpening.OpeningInfo.GetRightLine(_fv);
            // The sill's bottom segment closes the profile from above; the opening's bottom curves
            // become the profile's bottom.
            Curve topCurve = fOpening.OpeningSill.BottomSegment.ProfileCurve.GetCurve();

            profileForSplit = new ProfileCurveModel(new List<Curve>() { topCurve }, new List<Curve>() { leftLine },
                new List<Curve>() { rightLine }, tmpCurves);

            OffsetInfo offsetInfo = fOpening.GetOffsetInfoWithRecalculations();
            offsetInfo.BottomOffset = 0;
            List<ProfileCurveModelWithTriangleData> splittetProfiles = SplitInTriangles(fOpening, doc, tmpCurves, _fv,
                topCurve, profileForSplit);
            // With no top sill beam the split result is dropped and the whole closed profile is
            // used as a single piece.
            var hasMostTopSillBeam = fOpening.OpeningSill.GetMostTopSillBeam(doc) != null;
            if (!hasMostTopSillBeam)
            {
                splittetProfiles = new List<ProfileCurveModelWithTriangleData>(new List<ProfileCurveModelWithTriangleData>
                { new(profileForSplit.BottomCurves, profileForSplit.LeftSideCurves, profileForSplit.RightSideCurves,
                    profileForSplit.TopCurves) });
            }

            // Piece 0 maps to the sill frame itself and piece i > 0 maps to ChildFrames[i - 1], so
            // N pieces need N - 1 child frames.
            var headerFrame = _fOpening.SillFrame;
            if (splittetProfiles.Count >= 1)
            {
                var existingHeaderFrames = headerFrame.GetSingleHeaderFrames();
                if (splittetProfiles.Count != existingHeaderFrames.Count)
                {
                    if (existingHeaderFrames.Count < splittetProfiles.Count)
                    {

                        if (headerFrame.ChildFrames == null)
                        {
                            headerFrame.ChildFrames = new List<OpeningHeaderFrame>();
                        }

                        // split should occur, but split frame doesn't exist - add split header frames
                        for (int i = headerFrame.ChildFrames.Count; i < splittetProfiles.Count - 1; i++)
                        {
                            headerFrame.ChildFrames.Add(new OpeningHeaderFrame(splittetProfiles[i], false));
                        }
                    }
                    else
                    {
                        // split should not occur, but split frame exists - remove extra split header frames

                        for (int i = headerFrame.ChildFrames.Count - 1; i >= splittetProfiles.Count - 1; i--)
                        {
                            var framePly = headerFrame.ChildFrames[i];

                            FrameDeleter.Delete(framePly, doc);

                            headerFrame.ChildFrames.RemoveAt(i);
                        }
                    }
                }



                for (int i = 0; i < splittetProfiles.Count; i++)
                {
                    OpeningHeaderFrame openingHeaderFrame;
                    if (i == 0)
                    {
                        openingHeaderFrame = headerFrame;
                    }
                    else
                    {
                        openingHeaderFrame = headerFrame.ChildFrames[i - 1];
                    }

                    // Only the outer pieces get opening side offsets. Example with 3 pieces: piece
                    // 0 gets left, piece 1 gets none (null), piece 2 gets right. A single piece
                    // gets both, because the last assignment overrides the other two.
                    Action<BottomProfileModel> addOffsetsAction = null;
                    if (i == 0)
                    {
                        addOffsetsAction = headerFrameUpdater.AddOpeningLeftSideOffsets;
                    }

                    if (i == splittetProfiles.Count - 1)
                    {
                        addOffsetsAction = headerFrameUpdater.AddOpeningRightSideOffsets;
                    }

                    if (splittetProfiles.Count == 1)
                    {
                        addOffsetsAction = headerFrameUpdater.AddOpeningLeftAndRightSideOffsets;
                    }

                    headerFrameUpdater.Update(openingHeaderFrame, splittetProfiles[i], addOffsetsAction,
                        crippleRidgeBlock);

                    HeaderFrameTopBottomTriangleManager triangleManager = new HeaderFrameTopBottomTriangleManager(_framingManager);

                    // A piece that starts in a triangle has its leftmost segment's plates fitted
                    // against the sill bottom segment looking left to right. A piece that ends in
                    // one has its rightmost segment fitted looking the other way.
                    if (splittetProfiles[i].StartIsInTriangle)
                    {
                        triangleManager.FixTopBottomPlatesPositionsForTriangle(openingHeaderFrame.GetMostLeftSegment(), fOpening.OpeningSill.BottomSegment, _fv.LeftToRight, true, false);
                    }
                    if (splittetProfiles[i].EndIsInTriangle)
                    {
                        triangleManager.FixTopBottomPlatesPositionsForTriangle(openingHeaderFrame.GetMostRightSegment(), fOpening.OpeningSill.BottomSegment, _fv.LeftToRight.Negate(), false, false);
                    }

                    
                    // Any exception while recalculating studs is caught and ignored, so the
                    // remaining pieces are still processed.
                    try
                    {
                        var verticalStudFamilySymbol = _framingManager.FramingSymbols.VerticalStudSymbol.Symbol;


                        var makeshift = HeaderFrameProfileUtils.FormMakeshiftHeaderFrameProfile(_fOpening, _framingManager.FrameHost.Document,
                            openingHeaderFrame);
                        HeaderFrameStudsCalculatorAllignWithOpeningVerticals studCalculatorOppositeCorner = new(
                            _framingManager, verticalStudFamilySymbol, makeshift);


                        VerticalFrameSegmentGroup group = studCalculatorOppositeCorner.GetNeededVerticalGroup(FrameSide.Left, fOpening);

                        // Without a top sill beam the computed group is replaced by an empty left
                        // group, new(FrameSide.Left, 0).
                        if (!hasMostTopSillBeam)
                        {
                            group = new(FrameSide.Left, 0);
                        }



                        HeaderFrameStudUpdater studUpdaterOppositeCorner = new(_framingManager, _fOpening,
                            makeshift!.FindJoinsToOnEnd, openingHeaderFrame);


                        studUpdaterOppositeCorner.Update(group);
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }
        }

        /// <summary>
        /// Walks the bottom curves in order and cuts the profile into pieces. Bottom curves
        /// parallel to the datum plane's left-to-right direction that lie on the top curve only
        /// trim the start of the running sill curve. Each sloped curve that crosses the sill curve
        /// adds a top and bottom line to the current piece, and the piece is closed unless that
        /// crossing is flagged as in a triangle. Example: if the first crossing keeps the curve's
        /// start side, piece 1 closes there. If a second crossing keeps its end side, the open
        /// piece is appended at the end with StartIsInTriangle true. The result is empty when no
        /// curves were collected.
        /// </summary>
        private static List<ProfileCurveModelWithTriangleData> SplitInTriangles(FrameOpening fOpening, Document _doc,
            List<Curve> bottomCurves, FrameDatumPlane _fv, Curve topCurve, ProfileCurveModel profile)
        {
            List<ProfileCurveModelWithTriangleData> splittedProfiles = new();

            ProfileCurveModelWithTriangleData triangleProfile = new ProfileCurveModelWithTriangleData(new List<Curve>(), new List<Curve>(), new List<Curve>(), new List<Curve>());

            FamilyInstance sillSupport = fOpening.OpeningSill.GetMostTopSillBeam(_doc);

            // Null when the opening has no top sill beam.
            Line sillSupportLine = sillSupport?.GetLocationCurveLineAsCopy();

            // A copy of the sill curve is taken because it is re-bounded after each match, so
            // later curves only meet the part not yet consumed.
            var sillCurve = fOpening.OpeningSill.BottomSegment.ProfileCurve.GetCurve().Clone();

            var sillVector = sillCurve.GetVectorOfCurve();

            foreach (var bottomProfileCurve in bottomCurves)
            {
                var vectorsMatch = VectorUtils.IsVectorsEqualAnySide(_fv.LeftToRight, bottomProfileCurve.GetVectorOfCurve());

                if (vectorsMatch)
                {
                    if (IntersectionUtils.IsCurvesSubsetOrEqual(bottomProfileCurve, topCurve))
                    {
                        var endPoints = bottomProfileCurve.GetEndPoints();
                        // Endpoints are ordered along the sill direction; the sill curve is then
                        // made to start at the last one, past the horizontal curve.
                        endPoints.Sort(new Geometry.Comparers.XYZ_ByDirectionComparer(sillVector));
                        var xyz = endPoints.LastOrDefault();
                        if (xyz != null)
                        {
                            sillCurve = LineUtils.NewLineBound(xyz, sillCurve.GetEndPoint(1));
                        }
                    }
                }
                else
                {
                    // Sloped curves are intersected with the remaining sill curve only.
                    var intersectPoint = IntersectionUtils.GetCurvesIntersectionPoint(bottomProfileCurve, sillCurve);

                    if (intersectPoint != null)
                    {
                        bool isInTriangle = false;
                        XYZ sillSupportIntersection = null;
                        if (sillSupportLine != null)
                        {
                            sillSupportIntersection = IntersectionUtils.GetCurvesIntersectionPoint(bottomProfileCurve,
                                            sillSupportLine);
                        }

                        var bottomProfileCurveVector = bottomProfileCurve.GetVectorOfCurve();
                        var start = bottomProfileCurve.GetEndPoint(0);
                        var end = bottomProfileCurve.GetEndPoint(1);

                        Line newTopCurveLine;

                        // If the direction from the curve's start to the crossing matches the
                        // curve's direction, the part from start to the crossing is kept.
                        // Otherwise the part from the crossing to the end is kept and the piece is
                        // marked as in a triangle.
                        if (bottomProfileCurveVector.IsVectorsEqual(
                                VectorUtils.GetVector(start, intersectPoint)))
                        {
                            newTopCurveLine = LineUtils.NewLineBound(start, intersectPoint);
                        }
                        else
                        {
                            newTopCurveLine = LineUtils.NewLineBound(intersectPoint, end);
                            isInTriangle = true;
                        }

                        // StartIsInTriangle stays true once set for this piece, while
                        // EndIsInTriangle reflects only the latest crossing.
                        triangleProfile.StartIsInTriangle = triangleProfile.StartIsInTriangle || isInTriangle;
                        triangleProfile.EndIsInTriangle = !isInTriangle;

                        var sillCurveStart = sillCurve.GetEndPoint(0);
                        var sillCurveEnd = sillCurve.GetEndPoint(1);

                        Line newBottomCurveLine;

                        // The sill part before the crossing, in the sill's direction, becomes the
                        // piece's bottom line. Otherwise the part after the crossing is used.
                        if (sillVector.IsVectorsEqual(
                                VectorUtils.GetVector(sillCurveStart, intersectPoint)))
                        {
                            newBottomCurveLine = LineUtils.NewLineBound(sillCurveStart, intersectPoint);
                        }
                        else
                        {
                            newBottomCurveLine = LineUtils.NewLineBound(intersectPoint, sillCurveEnd);
                        }

                        // The running sill curve now starts at the crossing, so the next crossing
                        // is searched further along.
                        sillCurve = LineUtils.NewLineBound(intersectPoint, sillCurve.GetEndPoint(1));

                        triangleProfile.TopCurves.Add(newTopCurveLine);
                        triangleProfile.BottomCurves.Add(newBottomCurveLine);

                        // Side curves are rebuilt at every crossing, so only the last crossing of
                        // a piece decides its sides.
                        triangleProfile.LeftSideCurves.Clear();
                        triangleProfile.RightSideCurves.Clear();


                        // The opening's own side line is reused when the crossing lies on it;
                        // otherwise a minimal-length vertical line at the crossing stands in as
                        // the side.
                        if (profile.LeftSideCurves.FirstOrDefault().IsPointOnCurve(intersectPoint))
                        {
                            triangleProfile.LeftSideCurves.Add(profile.LeftSideCurves.FirstOrDefault());
                        }
                        else
                        {
                            triangleProfile.LeftSideCurves.Add(LineUtils.GetLineOfMinimalLength(_doc,
                                intersectPoint, _fv.BottomToTop));
                        }

                        if (profile.RightSideCurves.FirstOrDefault().IsPointOnCurve(intersectPoint))
                        {
                            triangleProfile.RightSideCurves.Add(profile.RightSideCurves.FirstOrDefault());
                        }
                        else
                        {
                            triangleProfile.RightSideCurves.Add(LineUtils.GetLineOfMinimalLength(_doc,
                                intersectPoint, _fv.BottomToTop));
                        }

                        // A crossing that keeps the start side ends the piece. An in-triangle
                        // crossing leaves it open, so following curves join it.
                        if (!isInTriangle)
                        {
                            splittedProfiles.Add(triangleProfile);
                            triangleProfile = new ProfileCurveModelWithTriangleData(new List<Curve>(), new List<Curve>(), new List<Curve>(), new List<Curve>());
                        }
                    }
                    else
                    {
                        // Sloped curves that miss the sill curve become part of the current
                        // piece's top.
                        triangleProfile.TopCurves.Add(bottomProfileCurve);
                    }
                }
            }

            // The trailing piece is kept only if it collected at least one curve.
            if (triangleProfile.AllCurves.Any())
            {
                splittedProfiles.Add(triangleProfile);

            }

            return splittedProfiles;
        }
    }
}
