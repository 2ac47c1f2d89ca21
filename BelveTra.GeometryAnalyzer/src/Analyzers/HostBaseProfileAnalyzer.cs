/*
 * Splits the outer boundary of a planar host face into left, right, bottom and top curve groups,
 * stored in the inherited faceProfileModel together with a left-to-right reference line. Analyze
 * tries three strategies in turn: contour analysis of the face's parts, contour analysis of the
 * face's outer profile, and a static builder that picks the extreme side curves and walks the
 * connected curves between them. ApplyLinkedTransform passes a transform to the frame vectors and
 * to any profile model already built, and it changes how the reference line is placed afterwards.
 * Exceptions in Analyze and in the static builders are swallowed, which can leave the model null
 * or partly filled.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;

using System;
using System.Collections.Generic;
using System.Linq;

using DLine = Autodesk.Revit.DB.Line;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public class HostBaseProfileAnalyzer : FaceClosedLoopsAnalyzer
    {
        /// <summary>
        /// Passed to the contour analyzers and to the curve comparer in the static builder.
        /// </summary>
        private Document _doc;

        /// <summary>
        /// When non-null, CalculateLeftToRightLineByFaceOriginAndCurves places its reference line
        /// through the transformed face origin.
        /// </summary>
        public Autodesk.Revit.DB.Transform AppliedTransform { get; set; }
        /// <summary>
        /// Throws if faceProfileModel is still null, for example before Analyze runs or when every
        /// strategy failed.
        /// </summary>
        public Curve LeftToRightLine { get { return faceProfileModel.LeftToRightLine; } }
        public FaceInfo FI { get; set; }

        /// <summary>
        /// The face is cast to PlanarFace, so a non-planar face leaves _face null and Analyze does
        /// nothing.
        /// </summary>
        public HostBaseProfileAnalyzer(Document doc, FaceInfo faceI, FrameVectorBase frameVectors) : base(faceI.F as PlanarFace, frameVectors)
        {
            FI = faceI;
            _doc = doc;
        }

        public override void Analyze()
        {
            try
            {
                if (_face != null)
                {
                    ContourAnalyzerByVectors ca = ContourAnalyzerByVectors.CreateContourAnalyzer(_doc, PlaneUtils.NewPlane(_frameVectors.Normal, _face.Origin)
                        , FI, _frameVectors.LeftToRight, _frameVectors.BottomToTop);

                    // First strategy: if the analyzer can build the profile from the face's parts,
                    // the other two strategies are skipped.
                    if (ca.CalculateProfileFromParts(true))
                    {
                        // Called before the sides are copied, so the model receives the curves as
                        // adjusted by this call.
                        ca.MakeCurvesGoToRightAndTop();

                        faceProfileModel = new BelveTra.Geometry.DataClasses.ProfileCurveModel();
                        faceProfileModel.LeftSideCurves = ca.LeftSide;
                        faceProfileModel.RightSideCurves = ca.RightSide;
                        faceProfileModel.BottomCurves = ca.BottomSide;
                        faceProfileModel.TopCurves = ca.TopSide;

                        faceProfileModel.LeftToRightLine = CalculateLeftToRightLineByFaceOriginAndCurves(faceProfileModel.AllCurves);
                    }
                    else
                    {
                        // Inner loops are only collected on this path, each stored as a simple
                        // profile paired with a polygon in the face's own X/Y axes.
                        foreach (var innerLoopCrvs in BaseProfileManager.CalculateInnerLoopsFromFace(_face))
                        {
                            _closedLoopsOfFace.Add(
                                new Tuple<SimpleProfileModel, AcPolygon>(
                                    new BelveTra.Geometry.DataClasses.SimpleProfileModel(innerLoopCrvs, null)
                                    , new AcPolygon(innerLoopCrvs, _face.XVector, _face.YVector)));
                        }

                        // Second strategy works on the outer profile curves of the face instead of
                        // its parts.
                        ContourAnalyzerByVectors ca1 = ContourAnalyzerByVectors.CreateContourAnalyzer(_doc, PlaneUtils.NewPlane(_frameVectors.Normal, _face.Origin)
                            , BaseProfileManager.CalculateProfileFromFace(_face).ToList(), _frameVectors.LeftToRight, _frameVectors.BottomToTop);

                        // DefineGeneralBoundings runs first, before the bounding curves are
                        // chosen.
                        ca1.DefineGeneralBoundings();

                        if (ca1.DefineBoundingCurvesForContour())
                        {
                            ca1.MakeCurvesGoToRightAndTop();

                            faceProfileModel = new BelveTra.Geometry.DataClasses.ProfileCurveModel();
                            faceProfileModel.LeftSideCurves = ca1.LeftSide;
                            faceProfileModel.RightSideCurves = ca1.RightSide;
                            faceProfileModel.BottomCurves = ca1.BottomSide;
                            faceProfileModel.TopCurves = ca1.TopSide;

                            faceProfileModel.LeftToRightLine = CalculateLeftToRightLineByFaceOriginAndCurves(faceProfileModel.AllCurves);
                        }
                        else
                        {
                            // Last resort. This can return null, and then the next line throws;
                            // the empty catch swallows that, leaving faceProfileModel null.
                            faceProfileModel = GetHostProfileCurveModel(_doc, _face, _frameVectors.LeftToRight, _frameVectors.BottomToTop);

                            faceProfileModel.LeftToRightLine = CalculateLeftToRightLineByFaceOriginAndCurves(faceProfileModel.AllCurves);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sorts all curve end points along LeftToRight and takes the first and last. Both are
        /// projected at right angles onto an unbounded line through the face origin, and the result
        /// is the segment between the two projections. For example, extreme points 2 and 8 units
        /// along the direction, lying 3 units off the origin line, give a segment 6 long on that
        /// line. Returns null when there are no curves or no points.
        /// </summary>
        public Curve CalculateLeftToRightLineByFaceOriginAndCurves(List<Curve> curves)
        {
            Curve l = null;
            if (!CollectionUtils.IsNullOrEmptyIList(curves))
            {
                var points = CurveUtils.GetPointsOfCurves(curves, false, false, false, false);
                if (!CollectionUtils.IsNullOrEmptyIList(points))
                {
                    XYZ_ByDirectionComparer horComparer = new XYZ_ByDirectionComparer(_frameVectors.LeftToRight);
                    points.Sort(horComparer);
                    var p1 = points.First();
                    var p2 = points.Last();

                    // The length of 1000 only fixes the direction; the line is made unbound two
                    // lines below.
                    DLine hLine = LineUtils.NewLine(_face.Origin, _face.Origin + _frameVectors.LeftToRight * 1000, true);
                    // Only the origin is transformed here; the direction is whatever _frameVectors
                    // holds at this point.
                    if (AppliedTransform != null) { hLine = LineUtils.NewLine(AppliedTransform.OfPoint(_face.Origin), AppliedTransform.OfPoint(_face.Origin) + _frameVectors.LeftToRight * 1000, true); }
                    hLine = LineUtils.MakeLineUnbound(hLine);
                    p1 = ProjectionUtils.GetPointProjectedWith90Deg(hLine, p1);
                    p2 = ProjectionUtils.GetPointProjectedWith90Deg(hLine, p2);
                    l = LineUtils.NewLine(p1, p2, true);
                }
            }
            return l;
        }

        /// <summary>
        /// Returns null for a null face, an empty profile or any exception.
        /// </summary>
        public static BelveTra.Geometry.DataClasses.ProfileCurveModel GetHostProfileCurveModel(Document doc, PlanarFace face, XYZ leftDir, XYZ topDir)
        {
            try
            {
                if (face != null)
                {
                    Autodesk.Revit.DB.CurveArray cA = BaseProfileManager.CalculateProfileFromFace(face);
                    if (cA != null && cA.Size > 0)
                    {
                        return GetHostProfileCurveModel(doc, cA, leftDir, topDir, false);
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A null transform is ignored. Only a model that already exists is transformed, so a model
        /// built later by Analyze is not transformed by this call.
        /// </summary>
        public void ApplyLinkedTransform(Autodesk.Revit.DB.Transform linkedTransfom)
        {
            if (linkedTransfom != null)
            {
                AppliedTransform = linkedTransfom;
                if (_frameVectors != null) { _frameVectors.ApplyTransform(linkedTransfom); }
                if (faceProfileModel != null) { faceProfileModel.ApplyTransform(linkedTransfom); }
            }
        }

        /// <summary>
        /// Picks as left side the first curve under a comparer built from leftDir and topDir, and
        /// as right side the first under a comparer built from the negated leftDir. The bottom
        /// chain then starts at the lower end of the left side and the top chain at its upper end,
        /// each following curves joined end to end until one touches the right side. The returned
        /// model may be only partly filled.
        /// </summary>
        public static BelveTra.Geometry.DataClasses.ProfileCurveModel GetHostProfileCurveModel(Document doc, CurveArray faceProfile, XYZ leftDir, XYZ topDir, bool draw = false)
        {
            BelveTra.Geometry.DataClasses.ProfileCurveModel baseSketch = null;

            try
            {
                if (faceProfile != null && faceProfile.Size > 0)
                {
                    baseSketch = new BelveTra.Geometry.DataClasses.ProfileCurveModel();

                    Curve leftSide = null;
                    Curve rightSide = null;

                    List<Curve> restProfile = faceProfile.ToList();
                    // Curves parallel to leftDir within a tolerance of 0.01 cannot be sides. If
                    // every curve is parallel, all of them are kept.
                    List<Curve> profile = faceProfile.ToList().FindAll(x => !x.AreParallel(leftDir, 0.01));
                    if (CollectionUtils.IsNullOrEmptyIList(profile)) { profile = faceProfile.ToList(); }

                    CurveByMultipleDirectionComparerByNearestEndPoint lrCurveComparer = new CurveByMultipleDirectionComparerByNearestEndPoint(leftDir, topDir, doc);
                    profile.Sort(lrCurveComparer);
                    leftSide = profile.First();
                    // Removing the left side keeps it from also being chosen as the right side.
                    // With only one candidate the list becomes empty, First throws, and the catch
                    // returns an empty model.
                    profile.RemoveAll(x => x.IsCurvesEqual(leftSide, 0.0001));
                    restProfile.RemoveAll(x => x.IsCurvesEqual(leftSide, 0.0001));

                    CurveByMultipleDirectionComparerByNearestEndPoint rlCurveComparer = new CurveByMultipleDirectionComparerByNearestEndPoint(leftDir.Negate(), topDir, doc);
                    profile.Sort(rlCurveComparer);
                    rightSide = profile.First();
                    restProfile.RemoveAll(x => x.IsCurvesEqual(rightSide, 0.0001));

                    if (draw) { doc.DrawCurve(leftSide); doc.DrawCurve(rightSide); }

                    baseSketch.LeftSideCurves.Add(leftSide);
                    baseSketch.RightSideCurves.Add(rightSide);

                    // The two end points of the left side are ordered along topDir: the lower one
                    // starts the bottom chain and the upper one starts the top chain.
                    List<XYZ> pnts = new List<XYZ>() { leftSide.GetEndPoint(0), leftSide.GetEndPoint(1) };
                    XYZ_ByDirectionComparer tBComparer = new XYZ_ByDirectionComparer(topDir);
                    pnts.Sort(tBComparer);
                    var lP = pnts.First();
                    var tP = pnts.Last();
                    // If the left and right sides meet at one of these points, there is nothing to
                    // walk between them on that end, so that chain is skipped.
                    var cP = leftSide.GetConnectionPoint(rightSide, 0.0001);

                    if (cP == null || !lP.IsAlmostEqualTo(cP))
                    {
                        bool proceed1 = true;
                        while (proceed1)
                        {
                            // Each curve found is removed from restProfile, so it cannot be picked
                            // again. The walk continues from the curve's far end and stops when no
                            // curve joins or a curve touches the right side.
                            var connectedC = restProfile.GetCurveByEndPointEqualToPoint(lP, 0.0001);
                            if (connectedC != null)
                            {
                                restProfile.RemoveAll(x => x.IsCurvesEqual(connectedC, 0.0001));
                                baseSketch.BottomCurves.Add(connectedC);

                                if (connectedC.AreConnected(rightSide, 0.0001)) { proceed1 = false; break; }
                                lP = connectedC.GetEndPoint(0).IsAlmostEqualTo(lP) ? connectedC.GetEndPoint(1) : connectedC.GetEndPoint(0);
                            }
                            else { proceed1 = false; break; }
                        }
                    }

                    if (cP == null || !tP.IsAlmostEqualTo(cP))
                    {
                        bool proceed2 = true;
                        while (proceed2)
                        {
                            // Same walk as the bottom chain, started from the upper end point and
                            // filling TopCurves.
                            var connectedC = restProfile.GetCurveByEndPointEqualToPoint(tP, 0.0001);
                            if (connectedC != null)
                            {
                                restProfile.RemoveAll(x => x.IsCurvesEqual(connectedC, 0.0001));
                                baseSketch.TopCurves.Add(connectedC);

                                if (connectedC.AreConnected(rightSide, 0.0001)) { proceed2 = false; break; }
                                tP = connectedC.GetEndPoint(0).IsAlmostEqualTo(tP) ? connectedC.GetEndPoint(1) : connectedC.GetEndPoint(0);
                            }
                            else { proceed2 = false; break; }
                        }
                    }
                }
            }
            catch { }

            // Null only when faceProfile is null or empty. After an exception it holds whatever
            // curves were added before the failure.
            return baseSketch;
        }
    }
}
