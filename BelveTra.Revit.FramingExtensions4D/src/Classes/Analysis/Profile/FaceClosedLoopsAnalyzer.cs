/*
 * Collects the closed loops (inner openings, side, top/bottom and corner cut-outs, and door
 * rectangles) on a planar face of a framing element, pairing each loop's curves with a polygon in
 * the face's X/Y axes for later point lookups. Analyze first adds the face's inner loops. Unless
 * the element has sweeps or reveals, it then projects the frame-with-openings curve chain onto the
 * face plane and detects side, top/bottom and corner cut-outs against the frame profile's
 * boundaries. A caller-supplied callback may swap in new profiles between side and corner
 * detection. Door loops not already covered are added last. Analyze only appends to the shared
 * loop list, and both Find methods return the first match in insertion order, so earlier-added
 * loops take precedence.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Profile
{
    /// <summary>
    /// Subclasses can override Analyze and reach the face, vectors, face profile and loop list
    /// through the protected fields.
    /// </summary>
    public class FaceClosedLoopsAnalyzer
    {
        protected PlanarFace _face;
        /// <summary>
        /// Built by Analyze from the face itself; its top and bottom curves drive the mixed-plate
        /// filter and door-loop detection.
        /// </summary>
        protected ProfileCurveModel faceProfileModel;
        protected FrameVectors _frameVectors;
        /// <summary>
        /// When true, Analyze skips all side, top/bottom and corner cut-out detection and collects
        /// only inner loops and door loops.
        /// </summary>
        private bool _hasSweepsOrReveals;

        /// <summary>
        /// Each entry pairs a labelled loop with its polygon; the list is created inline, so
        /// lookups work before Analyze runs and simply find nothing.
        /// </summary>
        protected List<Tuple<SimpleProfileModel, AcPolygon>> _closedLoopsOfFace = new List<Tuple<SimpleProfileModel, AcPolygon>>();

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it affect later
        /// FindLoop calls.
        /// </summary>
        public List<Tuple<SimpleProfileModel, AcPolygon>> ClosedLoopsOfFace
        {
            get
            {
                return _closedLoopsOfFace;
            }
        }

        /// <summary>
        /// Revit Face of Framing Element which needs Profile analyze
        /// </summary>
        public PlanarFace Face
        {
            get { return _face; }
            set { _face = value; }
        }

        /// <summary>
        /// Orientation Vectors of the Framing Element ProfileCurveModel orientation
        /// and Analysis
        /// </summary>
        public FrameVectors Vectors
        {
            get { return _frameVectors; }
            set { _frameVectors = value; }
        }

        /// <summary>
        /// Only stores the arguments; no geometry is read until Analyze is called.
        /// </summary>
        public FaceClosedLoopsAnalyzer(PlanarFace face, FrameVectors frameVectors, bool hasSweepsOrReveals)
        {
            _hasSweepsOrReveals = hasSweepsOrReveals;
            try
            {
                _face = face;
                _frameVectors = frameVectors;

            }
            catch(Exception)
            {
                
            }
        }

        /// <summary>
        /// frameProfileModel supplies the left/right side and top/bottom boundary curves, while
        /// frameWithOpeningsProfileModel supplies the continuous curve chain scanned for cut-outs.
        /// Failures inside the cut-out block are swallowed and door loops are still collected.
        /// Failures elsewhere end the method, keeping whatever loops were already added. A null
        /// face adds nothing.
        /// </summary>
        public virtual void Analyze(ProfileCurveModel frameProfileModel, bool allowCornerAndSideCutOutAnalysis, ProfileCurveModel frameWithOpeningsProfileModel,
            Func<IEnumerable<List<Curve>>, Tuple<ProfileCurveModel, ProfileCurveModel>> sideCutOutOpeningsDetectedRecalulateFrameProfileIfNeeded)
        {
            try
            {
                if (_face != null)
                {
                    //Find inner closed loops from the face
                    var closedLoops_1 = BaseProfileManager.CalculateInnerLoopsFromFace(_face);

                    // Inner loops are added before any cut-out, so they win point lookups over
                    // overlapping cut-out loops.
                    foreach (var closedLoop in closedLoops_1)
                    {
                        _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(
                            new SimpleProfileModel(closedLoop, "SimpleClosedLoop"),
                            new AcPolygon(closedLoop, _face.XVector, _face.YVector)));
                    }

                    CurveArray faceProfileArray;
                    // Only the model is kept from this call. The out array is replaced on the next
                    // lines by the frame-with-openings chain, so cut-outs are searched on the
                    // frame profile's curves rather than the face outline.
                    faceProfileModel = BelveTra.GeometryAnalyzer.Analyzers.ProfileCurveUtils.GetFaceProfileModel(_face
                        , _frameVectors.LeftToRight, _frameVectors.BottomToTop, out faceProfileArray, forceCalculateOffEdgesIfNoShapes: true);
                    var framProfileContiniousCurve = frameWithOpeningsProfileModel.GetAllCurvesInContiniousManerLikeInCurveArray();

                    // A null frameWithOpeningsProfileModel throws on the previous line into the
                    // outer catch, so neither cut-out loops nor door loops are added.
                    faceProfileArray = framProfileContiniousCurve.ConvertToArray();

                    //Store curves of frame profile which will be used for determining,
                    //whether frame curve is adjasting
                    //Plane - which will be used for projecting all curves into one plane
                    try
                    {
                        if (!_hasSweepsOrReveals)
                        {
                            // Every curve used for comparison is projected onto this plane, so
                            // equality and subset tests work even when profile curves lie off the
                            // face.
                            Plane planeOfFace = PlaneUtils.NewPlane(_face.GetNormal(), _face.Origin);
                            var allCurves = faceProfileArray.ToList()
                                .Select(x => x.CurveProjectionOnPlane(planeOfFace)).ToList();

                            // Top and bottom face curves are projected the same way so the
                            // mixed-plate filter can compare them with cut-out curves.
                            var allBottomCurves = faceProfileModel.BottomCurves.Select(x => x.CurveProjectionOnPlane(planeOfFace)).ToList();
                            var allTopCurves = faceProfileModel.TopCurves.Select(x => x.CurveProjectionOnPlane(planeOfFace)).ToList();


                            // Corner detection walks the chain in both directions, so a reversed
                            // copy is kept alongside the forward one.
                            var allCurvesReversed = allCurves.ToList();
                            allCurvesReversed.Reverse();

                            Curve leftSide;
                            Curve rightSide;

                            Plane topLeftPlane;
                            Plane bottomLeftPlane;

                            Plane topRightPlane;
                            Plane bottomRightPlane;

                            // Boundaries come from the unmodified frame profile here; they are
                            // rebuilt below if the callback returns new profiles.
                            GetBoundariesOfFrameProfile(frameProfileModel, planeOfFace, out leftSide, out rightSide, out topLeftPlane, out bottomLeftPlane, out topRightPlane, out bottomRightPlane);

                            var analyzer = new SideCutOutAnalyzer();

                            // Each side is tested against a single boundary curve: the first left
                            // and first right curve of the frame profile.
                            var leftSideCutOuts = analyzer.CalculateSideCutOutLoops(allCurves, leftSide, _frameVectors.BottomToTop);
                            var rightSideCutOuts = analyzer.CalculateSideCutOutLoops(allCurves, rightSide, _frameVectors.BottomToTop);

                            //Check, if there are Cut-outs for left and right-sides of Frames Profile. Constuct list of them
                            var leftRightSideCutOuts = leftSideCutOuts.Concat(rightSideCutOuts).ToList();

                            //Calculates loops for top or bottom cut-out with accounting Incline
                            var topBottomPlateCutOuts = analyzer.CalculateTopBottomCutOutLoops(allCurves, _frameVectors.BottomToTop
                                , (cuttingCurve, topBottomCutOuts) => IsCurveAlreadyMadeACutOut(cuttingCurve, leftRightSideCutOuts, topBottomCutOuts));

                            //Post check if at one cutout are horizontal curves of two profiles (top and bottom of one profile)
                            //- Do not allow this.
                            topBottomPlateCutOuts = DoNotAllowCutOutsWhichAreMixedTopBottomPlates(topBottomPlateCutOuts, allBottomCurves, allTopCurves);

                            //Add left,right and top-bottom cutouts in one loop.
                            leftRightSideCutOuts.AddRange(topBottomPlateCutOuts);

                            //Adding detected cut-outs as profile loops
                            foreach (var loop in topBottomPlateCutOuts)
                            {
                                var simpleLoop = new SimpleProfileModel(loop, "LeftSideCutOutOpeningTopBottomSideCutOutOpening");
                                _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(simpleLoop,
                                    new AcPolygon(loop, _face.XVector, _face.YVector)));
                            }
                            foreach (var loop in leftSideCutOuts)
                            {
                                var simpleLoop = new SimpleProfileModel(loop, "LeftSideCutOutOpening");
                                _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(simpleLoop,
                                    new AcPolygon(loop, _face.XVector, _face.YVector)));
                            }
                            foreach (var loop in rightSideCutOuts)
                            {
                                var simpleLoop = new SimpleProfileModel(loop, "RightSideCutOutOpening");
                                _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(simpleLoop,
                                    new AcPolygon(loop, _face.XVector, _face.YVector)));
                            }

                            // The callback gets every detected side and top/bottom cut-out. A null
                            // result keeps the current profiles. Otherwise Item1 replaces the
                            // boundary profile and Item2 replaces the curve chain.
                            var profileModelFullFrame = sideCutOutOpeningsDetectedRecalulateFrameProfileIfNeeded.Invoke(leftRightSideCutOuts);

                            if (profileModelFullFrame != null)
                            {
                                frameProfileModel = profileModelFullFrame.Item1;
                                // The face plane is reused, so the new boundaries and curves are
                                // projected exactly like the first pass.
                                GetBoundariesOfFrameProfile(frameProfileModel, planeOfFace, out leftSide, out rightSide, out topLeftPlane, out bottomLeftPlane, out topRightPlane, out bottomRightPlane);
                                frameWithOpeningsProfileModel = profileModelFullFrame.Item2;

                                //Store curves of frame profile which will be used for determining,
                                //whether frame curve is adjasting
                                //Plane - which will be used for projecting all curves into one plane
                                faceProfileArray = frameWithOpeningsProfileModel.GetAllCurvesInContiniousManerLikeInCurveArray().ConvertToArray(); ;
                                // The reversed copy is rebuilt too, because corner detection below
                                // needs both directions of the current chain.
                                allCurves = faceProfileArray.ToList()
                                    .Select(x => x.CurveProjectionOnPlane(planeOfFace)).ToList();
                                allCurvesReversed = allCurves.ToList();
                                allCurvesReversed.Reverse();
                            }
                            // Corners are searched on whichever curves and boundaries are current,
                            // so they reflect any recalculation the callback made.
                            AnalyzeCornerOpenings(allCurves, allCurvesReversed, leftSide, rightSide, topLeftPlane, bottomLeftPlane, topRightPlane, bottomRightPlane);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    //Calculate loop in face, where No virtual Profile will be generated as no opening information provided
                    var doorRectangularLoops = BelveTra.GeometryAnalyzer.Analyzers.ProfileCurveUtils.CalculateDoorVirtualClosedLoops(faceProfileModel, _frameVectors.BottomToTop, true);
                    foreach (var loop in doorRectangularLoops)
                    {
                        //Check if this loop is already registered in ss previous Loop detection
                        var curvesEqual = loop.All(loopCurve => _closedLoopsOfFace.Any(sideLoop => sideLoop.Item1.Profile.Any(sideLoopCurve => loopCurve.IsCurvesEqualAnyDirection(sideLoopCurve))));

                        //If this is false in meaning that this loop (rectangular opening in door) is new
                        if (!curvesEqual)
                        {
                            _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(
                            new SimpleProfileModel(loop, "DoorLoop"),
                            new AcPolygon(loop, _face.XVector, _face.YVector)));
                        }

                    }
                }
            }
            catch (Exception)
            {    
            }
        }

        /// <summary>
        /// Removes cut-outs in place and returns the same list instance. A cut-out is dropped only
        /// when at least one of its curves equals a face bottom curve and another equals a face top
        /// curve. For example, a four-curve loop touching one top and one bottom curve is removed,
        /// while a loop touching only top curves stays.
        /// </summary>
        private List<List<Curve>> DoNotAllowCutOutsWhichAreMixedTopBottomPlates(List<List<Curve>> topBottomPlateCutOuts, List<Curve> allBottomCurves, List<Curve> allTopCurves)
        {
            try
            {
                topBottomPlateCutOuts.RemoveAll(cutOut =>
            {
                bool topHasBottomCurve = false;
                bool bottomHasTopCurve = false;
                foreach (var c in cutOut)
                {
                    topHasBottomCurve |= allBottomCurves.Any(bc => c.IsCurvesEqualAnyDirection(bc));
                    bottomHasTopCurve |= allTopCurves.Any(tc => c.IsCurvesEqualAnyDirection(tc));
                }

                //Remove this cut-out if it has both top and bottom curves in one cut-out
                return bottomHasTopCurve && topHasBottomCurve;
            });
            }
            catch (Exception)
            {
                
            }
            return topBottomPlateCutOuts;
        }

        /// <summary>
        /// Used as the top/bottom analyzer's predicate. The cutting curve is extended to an unbound
        /// line, and any stored loop curve lying on that line counts as already used. The negated
        /// result means true is returned only while the curve is still free to cut.
        /// </summary>
        private bool IsCurveAlreadyMadeACutOut(Curve cuttingCurve, List<List<Curve>> leftRightSideCutOuts, List<List<Curve>> topBottomCutOuts)
        {
            bool curveAlreadyTrimmed = false;
            Curve cuttingCurveUnbound = CurveUtils.MakeUnbound(cuttingCurve);
            curveAlreadyTrimmed = leftRightSideCutOuts.Any(loop => loop.Any(curve => curve.IsCurvesSubsetOrEqual(cuttingCurveUnbound)))
                || topBottomCutOuts.Any(loop => loop.Any(curve => curve.IsCurvesSubsetOrEqual(cuttingCurveUnbound)));
            return !curveAlreadyTrimmed;
        }

        private void GetBoundariesOfFrameProfile(ProfileCurveModel frameProfileModel, Plane planeOfFace, out Curve leftSide, out Curve rightSide, out Plane topLeftPlane, out Plane bottomLeftPlane, out Plane topRightPlane, out Plane bottomRightPlane)
        {
            // Only the first left and first right curves act as boundaries, even when a side has
            // several segments.
            leftSide = frameProfileModel.LeftSideCurves.FirstOrDefault().CurveProjectionOnPlane(planeOfFace);
            rightSide = frameProfileModel.RightSideCurves.FirstOrDefault().CurveProjectionOnPlane(planeOfFace);
            GetTopBottomBoundingPlanes(frameProfileModel, planeOfFace, out topLeftPlane, out bottomLeftPlane, out topRightPlane, out bottomRightPlane);
        }

        /// <summary>
        /// Each corner is searched twice, on the forward and the reversed chain, and both results
        /// are appended as returned. The plane pair is passed as near corner first, far corner
        /// second, so bottom corners swap the arguments used for top corners.
        /// </summary>
        private void AnalyzeCornerOpenings(List<Curve> allCurves, List<Curve> allCurvesReversed, Curve leftSide, Curve rightSide, Plane topLeftPlane, Plane bottomLeftPlane,
            Plane topRightPlane, Plane bottomRightPlane)
        {
            var leftTopCornerLoops = ProfileCurveUtils.CalculateCornerCutOutLoops(allCurves, leftSide, topLeftPlane, bottomLeftPlane, _frameVectors.LeftToRight);
            leftTopCornerLoops.AddRange(ProfileCurveUtils.CalculateCornerCutOutLoops(allCurvesReversed, leftSide, topLeftPlane, bottomLeftPlane, _frameVectors.LeftToRight));

            var leftBottomCornerLoops = ProfileCurveUtils.CalculateCornerCutOutLoops(allCurves, leftSide, bottomLeftPlane, topLeftPlane, _frameVectors.LeftToRight);
            leftBottomCornerLoops.AddRange(ProfileCurveUtils.CalculateCornerCutOutLoops(allCurvesReversed, leftSide, bottomLeftPlane, topLeftPlane, _frameVectors.LeftToRight));

            var rightTopCornerLoops = ProfileCurveUtils.CalculateCornerCutOutLoops(allCurves, rightSide, topRightPlane, bottomRightPlane, _frameVectors.LeftToRight);
            rightTopCornerLoops.AddRange(ProfileCurveUtils.CalculateCornerCutOutLoops(allCurvesReversed, rightSide, topRightPlane, bottomRightPlane, _frameVectors.LeftToRight));

            var rightBottomCornerLoops = ProfileCurveUtils.CalculateCornerCutOutLoops(allCurves, rightSide, bottomRightPlane, topRightPlane, _frameVectors.LeftToRight);
            rightBottomCornerLoops.AddRange(ProfileCurveUtils.CalculateCornerCutOutLoops(allCurvesReversed, rightSide, bottomRightPlane, topRightPlane, _frameVectors.LeftToRight));

            foreach (var loop in leftTopCornerLoops)
            {
                // Labels record which corner produced the loop; downstream code can tell loops
                // apart only by this text and its polygon.
                var simpleLoop = new SimpleProfileModel(loop, "LeftSideCutOutOpeningCornerTopLeft");
                _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(simpleLoop,
                    new AcPolygon(loop, _face.XVector, _face.YVector)));
            }
            foreach (var loop in leftBottomCornerLoops)
            {
                var simpleLoop = new SimpleProfileModel(loop, "LeftSideCutOutOpeningCornerBottomLeft");
                _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(simpleLoop,
                    new AcPolygon(loop, _face.XVector, _face.YVector)));
            }
            foreach (var loop in rightTopCornerLoops)
            {
                var simpleLoop = new SimpleProfileModel(loop, "RightSideCutOutOpeningCornerTopRight");
                _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(simpleLoop,
                    new AcPolygon(loop, _face.XVector, _face.YVector)));
            }
            foreach (var loop in rightBottomCornerLoops)
            {
                var simpleLoop = new SimpleProfileModel(loop, "RightSideCutOutOpeningCornerBottomRight");
                _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(simpleLoop,
                    new AcPolygon(loop, _face.XVector, _face.YVector)));
            }
        }

        /// <summary>
        /// The left planes use the first top and bottom curves and the right planes use the last
        /// ones, so with a single top curve the top-left and top-right planes coincide.
        /// </summary>
        void GetTopBottomBoundingPlanes(ProfileCurveModel frameProfileModel, Plane planeOfFace, out Plane topLeftPlane, out Plane bottomLeftPlane, out Plane topRightPlane, out Plane bottomRightPlane)
        {
            var topLeftCurve = frameProfileModel.TopCurves.FirstOrDefault().CurveProjectionOnPlane(planeOfFace);
            var topRightCurve = frameProfileModel.TopCurves.LastOrDefault().CurveProjectionOnPlane(planeOfFace);
            var bottomLeftCurve = frameProfileModel.BottomCurves.FirstOrDefault().CurveProjectionOnPlane(planeOfFace);
            var bottomRightCurve = frameProfileModel.BottomCurves.LastOrDefault().CurveProjectionOnPlane(planeOfFace);
            topLeftPlane = null;
            bottomLeftPlane = null;
            topRightPlane = null;
            bottomRightPlane = null;

            // The normal is the cross product of the curve's direction and the frame normal, so
            // the plane contains the curve's line and the frame-normal direction; a missing curve
            // leaves its plane null.
            if (topLeftCurve != null)
            {
                topLeftPlane = PlaneUtils.NewPlane(topLeftCurve.GetVectorOfCurve().CrossProduct(_frameVectors.Normal), topLeftCurve.GetEndPoint(0));
            }
            if (bottomLeftCurve != null)
            {
                bottomLeftPlane = PlaneUtils.NewPlane(bottomLeftCurve.GetVectorOfCurve().CrossProduct(_frameVectors.Normal), 
                    bottomLeftCurve.GetEndPoint(0));
            }
            if (topRightCurve != null)
            {
                topRightPlane = PlaneUtils.NewPlane(topRightCurve.GetVectorOfCurve().CrossProduct(_frameVectors.Normal), 
                    topRightCurve.GetEndPoint(0));
            }
            if (bottomRightCurve != null)
            {
                bottomRightPlane = PlaneUtils.NewPlane(bottomRightCurve.GetVectorOfCurve().CrossProduct(_frameVectors.Normal), 
                    bottomRightCurve.GetEndPoint(0));
            }
        }

        /// <summary>
        /// Find loop from framing face which contains point given as method parameter
        /// <para>This method is used to find opening in which specific door family instance is placed.</para>
        /// </summary>
        /// <param name="point">Point from which Profile Loop is searched</param>
        /// <returns></returns>
        public SimpleProfileModel FindLoopContainingPoint(XYZ point)
        {
            if (point != null && _closedLoopsOfFace != null)
            {
                var loopFound = _closedLoopsOfFace.Find(loop => loop.Item2.IsPointInPolygon(point, true, true, true));
                if (loopFound != null)
                {
                    return loopFound.Item1;
                }
            }
            return null;
        }

        /// <summary>
        /// Find loop from framing face which contains point given as method parameter
        /// <para>This method checks the point against a bounding rectangle of each loop</para>
        /// </summary>
        /// <param name="point">Point from which Profile Loop is searched</param>
        /// <returns></returns>
        internal SimpleProfileModel FindLoopBoxedContainingPoint(XYZ point)
        {

            if (point != null && _closedLoopsOfFace != null)
            {
                foreach (var loop in _closedLoopsOfFace)
                {
                    AcPolygon trendPolygon = GetRectanglePolygon(loop.Item2);
                    if (trendPolygon != null)
                    {
                        if(trendPolygon.IsPointInPolygon(point, true, true, false))
                        {
                            return loop.Item1;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get dummy rectangle AcPolygon which can be used for finding if point is in
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public AcPolygon GetRectanglePolygon(AcPolygon polygon)
        {
            try
            {
                var points = polygon.PointsInModel.ToList();
                var comparer = new XYZ_ByDirectionComparer(Vectors.BottomToTop);
                points.Sort(comparer);
                var first = points.First();
                var last = points.Last();
                // The bottom and top edge lines both run in the LeftToRight direction.
                var bottomLine = LineUtils.NewLineUnbound(first, Vectors.LeftToRight);
                var topLine = LineUtils.NewLineUnbound(last, Vectors.LeftToRight);
                // Re-sorting the same list is safe because the top and bottom lines are already
                // fixed.
                var comparer_2 = new XYZ_ByDirectionComparer(Vectors.LeftToRight);
                points.Sort(comparer_2);
                var first_1 = bottomLine.GetPointProjected(points.First());
                var first_2 = bottomLine.GetPointProjected(points.Last());
                var last_1 = topLine.GetPointProjected(points.First());
                var last_2 = topLine.GetPointProjected(points.Last());

                // The corners are ordered bottom-left, top-left, top-right, bottom-right so the
                // polygon edges follow the rectangle's outline.
                return new AcPolygon(new List<XYZ>() { first_1, last_1, last_2, first_2 }, Vectors.LeftToRight, Vectors.BottomToTop);
            }
            catch (Exception)
            {

            }
            return null;
        }
    }
}
