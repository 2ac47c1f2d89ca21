/*
 * Builds and analyses planar outlines of Revit parts or of curve loops as seen on one plane, with
 * left, right, bottom and top taken from two caller vectors and the plane normal. Static factories
 * group parts by their top-most parent part, pick each part's front face along the plane normal
 * and make one analyzer per group or per joined-face group; other factories wrap a single face
 * info or a ready curve loop. A profile calculation collects edge curves, sets bounding planes
 * through DefineGeneralBoundings, and then FindLoops splits the curves into the outer contour,
 * which also fills the four side lists, and inner, round and Hermite spline loops. Later calls
 * read this mutable state: opening evaluation, which may re-cut the outline into new analyzers,
 * side ordering, transforms and position lookups. Many steps swallow exceptions and report failure
 * through null, false or empty results.
 */
using BelveTra.Utilities;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.Geometry.Extensions;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    /// <summary>
    /// Holds one outline and everything derived from it. Factories set Doc, P and PV, and supply
    /// geometry through FaceInfos or ContourLoop. BP must exist before any loop search, and the
    /// side lists, inner loops and round loops stay in step only as long as callers follow the
    /// calculate, then order, then convert sequence.
    /// </summary>
    public class ContourAnalyzerByVectors
    {
        /// <summary>
        /// Gives one analyzer per distinct top-most parent UniqueId, in the dictionary's
        /// enumeration order. Parts whose parent lookup gives null, or that yield no faces, are
        /// skipped. An exception inside the part loop stops it but keeps the groups already made,
        /// and an outer exception returns the analyzers built so far. An empty parts list gives an
        /// empty result, never null.
        /// </summary>
        public static List<ContourAnalyzerByVectors> CreateContourAnalyzer(Document doc, Plane plane, XYZ leftToRight, XYZ bottomToTop, List<Part> parts, bool extractInvisibleFaces = false)
        {
            List<ContourAnalyzerByVectors> cAnalyzers = new List<ContourAnalyzerByVectors>();

            try
            {
                Dictionary<string, List<FaceInfo>> elementFaceInfoDict = new Dictionary<string, List<FaceInfo>>();

                try
                {
                    foreach (Part p in parts)
                    {
                        Part parentPart = p.GetPartsMostParentPart();
                        if (parentPart != null)
                        {
                            Transform T;
                            // T is filled by the same call that returns the faces, so the second
                            // call below also replaces T when it runs.
                            List<Face> FF = p.GetFacesAll(out T, true, false);
                            // Invisible faces are read only when the visible ones gave nothing and
                            // the caller asked for them.
                            if (CollectionUtils.IsNullOrEmptyIList(FF) & extractInvisibleFaces)
                                FF = p.GetFacesAll(out T, true, true);

                            if (!CollectionUtils.IsNullOrEmptyIList(FF))
                            {
                                // The front face is chosen from all faces of the part using its
                                // transform and the plane normal. Every FaceInfo made here
                                // therefore carries the same normal, the plane's.
                                PlanarFace pFace = PartUtilities.GetPartFrontFace(FF, T, plane.Normal);

                                FaceInfo pAndF = new FaceInfo()
                                {
                                    E = p,
                                    T = T,
                                    N = plane.Normal,
                                    F = pFace
                                };

                                // Faces are grouped by the top-most parent part, so one analyzer
                                // is made for each original element.
                                if (!elementFaceInfoDict.ContainsKey(parentPart.UniqueId))
                                {
                                    elementFaceInfoDict.Add(parentPart.UniqueId, new List<FaceInfo>());
                                }
                                elementFaceInfoDict[parentPart.UniqueId].Add(pAndF);
                            }
                        }
                    }
                }
                catch { }
                if (elementFaceInfoDict != null)
                {
                    foreach (KeyValuePair<string, List<FaceInfo>> FIinD in elementFaceInfoDict)
                    {
                        // Each group's list is copied with ToList, so the analyzer does not share
                        // the dictionary's list. Each direction is paired with its negation: for
                        // example, leftToRight (1,0,0) gives Right (1,0,0) and Left (-1,0,0), and
                        // a plane normal (0,0,1) gives Front (0,0,1) and Back (0,0,-1).
                        ContourAnalyzerByVectors cAnalyzer = new ContourAnalyzerByVectors()
                        {
                            Doc = doc,
                            FaceInfos = FIinD.Value.ToList(),
                            P = plane,
                            PV = new PositionVectors()
                            {
                                Left = leftToRight.Negate(),
                                Right = leftToRight,
                                Bottom = bottomToTop.Negate(),
                                Top = bottomToTop,
                                Back = plane.Normal.Negate(),
                                Front = plane.Normal,
                            }
                        };
                        cAnalyzers.Add(cAnalyzer);
                    }
                }
            }
            catch { }

            return cAnalyzers;
        }

        /// <summary>
        /// Wraps a ready curve loop and leaves FaceInfos null, so bounding planes are later built
        /// from _contourLoop. No loops are computed here. DefineGeneralBoundings and then
        /// CalculateProfileFromCurves must follow, as
        /// AnalyzeProfileWithRespectToIntersectingOpenings does, because FindLoops reads BP. The
        /// list is stored by reference, so later removals act on the caller's list.
        /// </summary>
        public static ContourAnalyzerByVectors CreateContourAnalyzer(Document doc, Plane p, List<Curve> contourLoop, XYZ leftToRight, XYZ bottomToTop)
        {
            ContourAnalyzerByVectors cAnalyzer = null;

            try
            {
                cAnalyzer = new ContourAnalyzerByVectors()
                {
                    Doc = doc,
                    P = p,
                    ContourLoop = contourLoop,
                    PV = new PositionVectors()
                    {
                        Left = leftToRight.Negate(),
                        Right = leftToRight,
                        Bottom = bottomToTop.Negate(),
                        Top = bottomToTop,
                        Back = p.Normal.Negate(),
                        Front = p.Normal,
                    }
                };
            }
            catch { }

            return cAnalyzer;
        }

        /// <summary>
        /// Wraps one face info in a new one-element list. The FaceInfo object itself is shared with
        /// the caller, so joint data collected later is written onto the caller's object.
        /// </summary>
        public static ContourAnalyzerByVectors CreateContourAnalyzer(Document doc, Plane p, FaceInfo faceInfo, XYZ leftToRight, XYZ bottomToTop)
        {
            ContourAnalyzerByVectors cAnalyzer = null;

            try
            {
                cAnalyzer = new ContourAnalyzerByVectors()
                {
                    Doc = doc,
                    P = p,
                    FaceInfos = new List<FaceInfo>() { faceInfo },
                    PV = new PositionVectors()
                    {
                        Left = leftToRight.Negate(),
                        Right = leftToRight,
                        Bottom = bottomToTop.Negate(),
                        Top = bottomToTop,
                        Back = p.Normal.Negate(),
                        Front = p.Normal,
                    }
                };
            }
            catch { }

            return cAnalyzer;
        }

        /// <summary>
        /// Collects and groups faces exactly as the part-based CreateContourAnalyzer does. Each
        /// parent group is then further split by FaceInfo.GroupByJoinedFaces, and the split lists
        /// are handed to the analyzers without copying. A parent whose faces form three separate
        /// joined groups therefore yields three analyzers.
        /// </summary>
        public static List<ContourAnalyzerByVectors> CreateContourAnalyzerByConnectedFaces(Document doc, Plane plane, XYZ leftToRight, XYZ bottomToTop, List<Part> parts, bool extractInvisibleFaces = false)
        {
            List<ContourAnalyzerByVectors> cAnalyzers = new List<ContourAnalyzerByVectors>();

            try
            {
                Dictionary<string, List<FaceInfo>> elementFaceInfoDict = new Dictionary<string, List<FaceInfo>>();

                try
                {
                    foreach (Part p in parts)
                    {
                        Part parentPart = p.GetPartsMostParentPart();
                        if (parentPart != null)
                        {
                            Transform T;
                            List<Face> FF = p.GetFacesAll(out T, true, false);
                            if (CollectionUtils.IsNullOrEmptyIList(FF) & extractInvisibleFaces)
                                FF = p.GetFacesAll(out T, true, true);

                            if (!CollectionUtils.IsNullOrEmptyIList(FF))
                            {
                                PlanarFace pFace = PartUtilities.GetPartFrontFace(FF, T, plane.Normal);

                                FaceInfo pAndF = new FaceInfo()
                                {
                                    E = p,
                                    T = T,
                                    N = plane.Normal,
                                    F = pFace
                                };

                                if (!elementFaceInfoDict.ContainsKey(parentPart.UniqueId))
                                {
                                    elementFaceInfoDict.Add(parentPart.UniqueId, new List<FaceInfo>());
                                }
                                elementFaceInfoDict[parentPart.UniqueId].Add(pAndF);
                            }
                        }
                    }
                }
                catch { }
                if (elementFaceInfoDict != null)
                {
                    foreach (KeyValuePair<string, List<FaceInfo>> FIinD in elementFaceInfoDict)
                    {
                        List<FaceInfo> faceInfos = FIinD.Value.ToList();
                        // Each group of joined faces gets its own analyzer, so parts of one
                        // element that do not touch are analysed apart.
                        List<List<FaceInfo>> faceInfosGrouped = FaceInfo.GroupByJoinedFaces(faceInfos);
                        foreach (List<FaceInfo> FIG in faceInfosGrouped)
                        {
                            ContourAnalyzerByVectors cAnalyzer = new ContourAnalyzerByVectors()
                            {
                                Doc = doc,
                                FaceInfos = FIG,
                                P = plane,
                                PV = new PositionVectors()
                                {
                                    Left = leftToRight.Negate(),
                                    Right = leftToRight,
                                    Bottom = bottomToTop.Negate(),
                                    Top = bottomToTop,
                                    Back = plane.Normal.Negate(),
                                    Front = plane.Normal,
                                }
                            };
                            cAnalyzers.Add(cAnalyzer);
                        }
                    }
                }
            }
            catch { }

            return cAnalyzers;
        }

        /// <summary>
        /// In this class it is set only by
        /// EvaluateOpeningsToIncludeOrRemakeProfileToGoInsideByOpening, to the GUID of the analyzer
        /// that was cut, and only when the cut gives more than one analyzer. Otherwise it stays
        /// null.
        /// </summary>
        public string ParentGuid { get; set; }
        /// <summary>
        /// A fresh random identifier made when the instance is constructed, so every analyzer
        /// returned by a factory or by an opening cut has its own value.
        /// </summary>
        public string GUID = Guid.NewGuid().ToString();
        public Plane P { get; set; }
        public Document Doc { get; set; }
        public PositionVectors PV { get; set; }

        /// <summary>
        /// Records only the last transform passed to ApplyTransform; earlier transforms are not
        /// combined into it.
        /// </summary>
        public Transform AppliedTransform { get; set; }

        /// <summary>
        /// Filled by DefineGeneralBoundings. It keeps its default contents when the bounding planes
        /// are null or empty.
        /// </summary>
        public BoundaryPointsByFrame CornerPoints { get; set; } = new BoundaryPointsByFrame();

        /// <summary>
        /// Only the first FaceInfo is used. Groups made by the part factories all share one
        /// top-most parent, so any entry would give the same answer. Curve-built analyzers have no
        /// face infos and get null.
        /// </summary>
        public Part ParentPart
        {
            get
            {
                if (!CollectionUtils.IsNullOrEmptyIList(FaceInfos))
                {
                    return (FaceInfos[0].E as Part).GetPartsMostParentPart();
                }

                return null;
            }
        }

        private List<FaceInfo> _partsAndFaces;
        public List<FaceInfo> FaceInfos
        {
            get
            {
                return _partsAndFaces;
            }
            set
            {
                _partsAndFaces = value;
            }
        }

        public BoundingPlanes BP { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null. It holds the outer contour after a profile
        /// calculation, or the loop given to the curve factory.
        /// </summary>
        private List<Curve> _contourLoop = new List<Curve>();
        public List<Curve> ContourLoop
        {
            get
            {
                return _contourLoop;
            }
            set
            {
                _contourLoop = value;
            }
        }

        private ProfileCurveModel _profile = new ProfileCurveModel();
        /// <summary>
        /// Built from the four side lists in the order bottom, left, right, top, as passed to the
        /// ProfileCurveModel constructor. Any value stored through the private setter is
        /// overwritten on the next read.
        /// </summary>
        public ProfileCurveModel Profile
        {
            get
            {
                // Rebuilt on every read from the current side lists, so the value never goes stale
                // after sides change.
                _profile = new ProfileCurveModel(BottomSide, LeftSide, RightSide, TopSide);
                return _profile;
            }
            private set
            {
                _profile = value;
            }
        }

        private ProfileByVectors _profileByV = null;
        /// <summary>
        /// Computed on first read by CalculateProfileByVectors with its defaults: no document, the
        /// all-sides check off, and a 0.0001 tolerance. If that call throws, the field stays null
        /// and every later read tries again.
        /// </summary>
        public ProfileByVectors ProfileByV
        {
            get
            {
                if (_profileByV == null)
                {
                    CalculateProfileByVectors();
                }

                return _profileByV;
            }
            set
            {
                _profileByV = value;
            }
        }

        /// <summary>
        /// Filled by DefineBoundingCurvesForContour from the bounding-plane split of the contour,
        /// and replaced by MakeCurvesGoToRightAndTop and ApplyTransform.
        /// </summary>
        private List<Curve> _leftSide = new List<Curve>();
        public List<Curve> LeftSide
        {
            get
            {
                return _leftSide;
            }
            set
            {
                _leftSide = value;
            }
        }

        /// <summary>
        /// Drops side curves that equal any inner contour curve in either direction within 0.0001.
        /// Reading InnerContourCurves may start the vector profile calculation. A new list is
        /// returned when filtering runs; otherwise the stored list itself is returned.
        /// </summary>
        public List<Curve> LeftSideWithoutInnerCotourLoops
        {
            get
            {
                if (!CollectionUtils.IsNullOrEmptyIList(InnerContourCurves) && !CollectionUtils.IsNullOrEmptyIList(_leftSide))
                {
                    return _leftSide.FindAll(c => !InnerContourCurves.Any(innerLoop => innerLoop.Any(inner => CurveUtils.IsCurvesEqualAnyDirection(c, inner, 0.0001))));
                }

                return _leftSide;
            }
        }
        private List<Curve> _rightSide = new List<Curve>();
        public List<Curve> RightSide
        {
            get
            {
                return _rightSide;
            }
            set
            {
                _rightSide = value;
            }
        }

        /// <summary>
        /// Same filter as LeftSideWithoutInnerCotourLoops, applied to the right side.
        /// </summary>
        public List<Curve> RightSideWithoutInnerCotourLoops
        {
            get
            {
                if (!CollectionUtils.IsNullOrEmptyIList(InnerContourCurves) && !CollectionUtils.IsNullOrEmptyIList(_rightSide))
                {
                    return _rightSide.FindAll(c => !InnerContourCurves.Any(innerLoop => innerLoop.Any(inner => CurveUtils.IsCurvesEqualAnyDirection(c, inner, 0.0001))));
                }

                return _rightSide;
            }
        }

        private List<Curve> _bottomSide = new List<Curve>();
        public List<Curve> BottomSide
        {
            get
            {
                return _bottomSide;
            }
            set
            {
                _bottomSide = value;
            }
        }
        /// <summary>
        /// Same filter as LeftSideWithoutInnerCotourLoops, applied to the bottom side.
        /// </summary>
        public List<Curve> BottomSideWithoutInnerCotourLoops
        {
            get
            {
                if (!CollectionUtils.IsNullOrEmptyIList(InnerContourCurves) && !CollectionUtils.IsNullOrEmptyIList(_bottomSide))
                {
                    return _bottomSide.FindAll(c => !InnerContourCurves.Any(innerLoop => innerLoop.Any(inner => CurveUtils.IsCurvesEqualAnyDirection(c, inner, 0.0001))));
                }

                return _bottomSide;
            }
        }

        private List<Curve> _topSide = new List<Curve>();
        public List<Curve> TopSide
        {
            get
            {
                return _topSide;
            }
            set
            {
                _topSide = value;
            }
        }
        /// <summary>
        /// Same filter as LeftSideWithoutInnerCotourLoops, applied to the top side.
        /// </summary>
        public List<Curve> TopSideWithoutInnerCotourLoops
        {
            get
            {
                if (!CollectionUtils.IsNullOrEmptyIList(InnerContourCurves) && !CollectionUtils.IsNullOrEmptyIList(_topSide))
                {
                    return _topSide.FindAll(c => !InnerContourCurves.Any(innerLoop => innerLoop.Any(inner => CurveUtils.IsCurvesEqualAnyDirection(c, inner, 0.0001))));
                }

                return _topSide;
            }
        }

        /// <summary>
        /// Loops enclosed by the contour. They are set from FindLoops results after a profile
        /// calculation, or rebuilt from openings by AddAnyInsideOpeningLoops, which clears this
        /// list in place.
        /// </summary>
        private List<List<Curve>> _innerLoops = new List<List<Curve>>();
        public List<List<Curve>> InnerLoops
        {
            get
            {
                return _innerLoops;
            }
            set
            {
                _innerLoops = value;
            }
        }
        /// <summary>
        /// Full circles and closed arc pairs found by FindLoops. FindLoops appends here without
        /// clearing, so repeated calculations add to earlier entries until AddAnyInsideOpeningLoops
        /// clears the list.
        /// </summary>
        private List<List<Curve>> _roundLoops = new List<List<Curve>>();
        public List<List<Curve>> RoundLoops
        {
            get
            {
                return _roundLoops;
            }
            set
            {
                _roundLoops = value;
            }
        }
        /// <summary>
        /// Closed leftovers made only of Hermite splines. FindLoops appends to it, and only
        /// AddAnyInsideOpeningLoops clears it.
        /// </summary>
        private List<List<Curve>> _hermiteSplineLoops = new List<List<Curve>>();
        public List<List<Curve>> HermiteSplineLoops
        {
            get
            {
                return _hermiteSplineLoops;
            }
            set
            {
                _hermiteSplineLoops = value;
            }
        }
        /// <summary>
        /// Kept apart from InnerLoops. It comes from the vector profile unless set directly, and
        /// once a non-empty value is held it is kept even if the contour changes.
        /// </summary>
        private List<List<Curve>> _innerContourCurves = new List<List<Curve>>();
        public List<List<Curve>> InnerContourCurves
        {
            get
            {
                // Falls back to the vector profile, which on first read runs
                // CalculateProfileByVectors and so can be slow.
                if (CollectionUtils.IsNullOrEmptyIList(_innerContourCurves) && !CollectionUtils.IsNullOrEmptyIList(ProfileByV?.InnerContourCurves))
                {
                    _innerContourCurves = ProfileByV.InnerContourCurves;
                }

                return _innerContourCurves;
            }
            set
            {
                _innerContourCurves = value;
            }
        }

        public List<List<Curve>> AllInnerLoops
        {
            get
            {
                // Returns null when there are neither inner nor round loops, even if spline loops
                // exist.
                if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops) || !CollectionUtils.IsNullOrEmptyIList(_roundLoops))
                {
                    // Concatenated in the order inner, round, spline. The loop lists themselves
                    // are added, not copies, so changing one changes the stored loop.
                    List<List<Curve>> allInners = new List<List<Curve>>();
                    if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops))
                    {
                        allInners.AddRange(_innerLoops);
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(_roundLoops))
                    {
                        allInners.AddRange(_roundLoops);
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(_hermiteSplineLoops))
                    {
                        allInners.AddRange(_hermiteSplineLoops);
                    }

                    return allInners;
                }

                return null;
            }
        }

        /// <summary>
        /// Concatenates the four sides, then inner contour curves, spline loops, inner loops and
        /// round loops. Only nulls are removed, so a curve held both by a side and by a loop
        /// appears twice. Reading InnerContourCurves may start the vector profile calculation.
        /// </summary>
        public List<Curve> AllProfileCurves
        {
            get
            {
                List<Curve> allCurves = new List<Curve>();

                if (!CollectionUtils.IsNullOrEmptyIList(LeftSide))
                {
                    allCurves.AddRange(LeftSide);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(RightSide))
                {
                    allCurves.AddRange(RightSide);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(BottomSide))
                {
                    allCurves.AddRange(BottomSide);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(TopSide))
                {
                    allCurves.AddRange(TopSide);
                }

                if (!CollectionUtils.IsNullOrEmptyIList(InnerContourCurves))
                {
                    InnerContourCurves.ForEach(l => allCurves.AddRange(l));
                }

                if (!CollectionUtils.IsNullOrEmptyIList(HermiteSplineLoops))
                {
                    HermiteSplineLoops.ForEach(l => allCurves.AddRange(l));
                }

                if (!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
                {
                    InnerLoops.ForEach(l => allCurves.AddRange(l));
                }
                if (!CollectionUtils.IsNullOrEmptyIList(RoundLoops))
                {
                    RoundLoops.ForEach(l => allCurves.AddRange(l));
                }
                
                allCurves.RemoveAll(x => x == null);

                return allCurves;
            }
        }

        /// <summary>
        /// Like AllProfileCurves but limited to the four sides and the inner contour curves. Inner,
        /// round and spline loops are left out.
        /// </summary>
        public List<Curve> AllProfileContourCurves
        {
            get
            {
                List<Curve> allCurves = new List<Curve>();

                if (!CollectionUtils.IsNullOrEmptyIList(LeftSide))
                {
                    allCurves.AddRange(LeftSide);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(RightSide))
                {
                    allCurves.AddRange(RightSide);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(BottomSide))
                {
                    allCurves.AddRange(BottomSide);
                }
                if (!CollectionUtils.IsNullOrEmptyIList(TopSide))
                {
                    allCurves.AddRange(TopSide);
                }

                if (!CollectionUtils.IsNullOrEmptyIList(InnerContourCurves))
                {
                    InnerContourCurves.ForEach(l => allCurves.AddRange(l));
                }

                allCurves.RemoveAll(x => x == null);

                return allCurves;
            }
        }

        private List<Tuple<SimpleProfileModel, AcPolygon>> _closedLoopsOfFace = null;

        /// <summary>
        /// Pairs each loop with a SimpleProfileModel and an AcPolygon built from PV.Right and
        /// PV.Top, in the order inner, round, spline. While all three lists are empty it returns
        /// null and checks again on the next read.
        /// </summary>
        public List<Tuple<SimpleProfileModel, AcPolygon>> ClosedLoopsOfFace
        {
            get
            {
                // Cached on first read and never reset, so loops changed later are not reflected.
                if (_closedLoopsOfFace == null)
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops) || !CollectionUtils.IsNullOrEmptyIList(_roundLoops) || !CollectionUtils.IsNullOrEmptyIList(_hermiteSplineLoops))
                    {
                        _closedLoopsOfFace = new List<Tuple<SimpleProfileModel, AcPolygon>>();
                        if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops))
                        {
                            _innerLoops.ForEach(x => _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(new SimpleProfileModel(x), new AcPolygon(x, PV.Right, PV.Top))));
                        }
                        if (!CollectionUtils.IsNullOrEmptyIList(_roundLoops))
                        {
                            _roundLoops.ForEach(x => _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(new SimpleProfileModel(x), new AcPolygon(x, PV.Right, PV.Top))));
                        }
                        if (!CollectionUtils.IsNullOrEmptyIList(_hermiteSplineLoops))
                        {
                            _hermiteSplineLoops.ForEach(x => _closedLoopsOfFace.Add(new Tuple<SimpleProfileModel, AcPolygon>(new SimpleProfileModel(x), new AcPolygon(x, PV.Right, PV.Top))));
                        }
                    }
                }
                return _closedLoopsOfFace;
            }
        }

        public List<Curve> AdditionalCurves { get; set; } = new List<Curve>();

        private Line _leftToRightLine = null;

        /// <summary>
        /// Derived from ContourLoop and PV on first read. It stays cached through ApplyTransform or
        /// a new contour unless it is reset through the setter.
        /// </summary>
        public Line LeftToRightLine
        {
            get
            {
                if(_leftToRightLine == null)
                {
                    _leftToRightLine = ProfileCurveUtils.CalculateLeftToRightLineByFaceOriginAndCurves(ContourLoop, PV);
                }
                return _leftToRightLine;
            }
            set
            {
                _leftToRightLine = value;
            }
        }

        /// <summary>
        /// Keeps every face edge, shared ones included. Instead of FilterOutJoinedEdges, it relies
        /// on splitting at intersections and on RemoveCurvesWithDuplicates before the loop search.
        /// The short curve tolerance of the application is used throughout, including for the
        /// collinear join in FindLoops.
        /// </summary>
        public bool CalculateProfileFromPartsByCurves()
        {
            // Faces are ordered by centre along PV.Right, measured from the origin, and the
            // ordered list replaces FaceInfos.
            FaceInfos = FaceInfo.OrderFacesByDirectionByFaceCenter(FaceInfos, XYZ.Zero, PV.Right);
            // Order matters: faces are sorted left to right by centre before joints are collected,
            // so later steps see neighbours in that order.
            JoinedFacesInfo.CollectJoinedFacesByFullSideOrPartial(FaceInfos);

            DefineGeneralBoundings();

            List<Curve> allCurves = new List<Curve>();

            foreach (FaceInfo p in FaceInfos)
            {
                foreach (Edge e in p.EdgesAll)
                {
                    allCurves.Add(e.AsCurve());
                }
            }

            // Splitting at mutual intersections turns crossings and T-junctions into piece ends,
            // so the later end-neighbour counts in FindLoops see pieces that meet end to end.
            List<Curve> dividedLines = allCurves.DivideCurvesByIntersections(Doc.Application.ShortCurveTolerance);

            double tol = Doc.Application.ShortCurveTolerance;

            List<Curve> distinctLines = dividedLines.RemoveCurvesWithDuplicates(tol);
            List<Curve> notDefinedEdges = new List<Curve>();

            // The first loop returned is taken as the outer contour and every later loop as an
            // inner loop; FindLoops adds the contour first.
            List<List<Curve>> lBnC = FindLoops(distinctLines, ref notDefinedEdges, true, tol);

            if (!CollectionUtils.IsNullOrEmptyIList(lBnC))
            {
                ContourLoop = lBnC[0];
                // GetRange(1, Count - 1) is valid even for a single loop and then yields an empty
                // inner list, not an exception.
                InnerLoops = lBnC.GetRange(1, lBnC.Count - 1);
            }

            // Success means only that the contour closes within the short curve tolerance; inner
            // loops are not checked.
            return ContourLoop != null && ContourLoop.CheckIfLoopIsClosed(null, tol);
        }

        /// <summary>
        /// byFullConnectedSides chooses the joint collection: CollectJoinedFaces when true,
        /// CollectJoinedFacesByFullSideOrPartial when false. The joints found then decide which
        /// edges FilterOutJoinedEdges drops before FindLoops runs with its defaults, collinear
        /// joining on and a 0.0001 tolerance.
        /// </summary>
        public bool CalculateProfileFromParts(bool byFullConnectedSides = true)
        {
            FaceInfos = FaceInfo.OrderFacesByDirectionByFaceCenter(FaceInfos, XYZ.Zero, PV.Right);
            if (byFullConnectedSides)
            {
                JoinedFacesInfo.CollectJoinedFaces(FaceInfos);
            }
            else
            {
                JoinedFacesInfo.CollectJoinedFacesByFullSideOrPartial(FaceInfos);
            }


            DefineGeneralBoundings();

            // Only edges left after joint filtering become candidate curves, so edges shared by
            // neighbouring faces are kept out of the loop search.
            List<Edge> edges = FilterOutJoinedEdges();

            List<Curve> curves = edges.GetEdgesAsCurves();

            List<Curve> notDefinedEdges = new List<Curve>();

            List<List<Curve>> lBnC = FindLoops(curves, ref notDefinedEdges);

            if (!CollectionUtils.IsNullOrEmptyIList(lBnC))
            {
                ContourLoop = lBnC[0];
                InnerLoops = lBnC.GetRange(1, lBnC.Count - 1);
            }

            // Unlike the curve-based variant, closure is tested with the fixed 0.0001 tolerance
            // rather than the document's short curve tolerance.
            return ContourLoop != null && ContourLoop.CheckIfLoopIsClosed(null, 0.0001);
        }


        /// <summary>
        /// Public so the curve-based path can call it before CalculateProfileFromCurves, as
        /// AnalyzeProfileWithRespectToIntersectingOpenings does. A null or empty BP leaves
        /// CornerPoints unchanged.
        /// </summary>
        public void DefineGeneralBoundings()
        {
            // BP must be set before FindLoops runs, because FindLoops reads BP to choose the outer
            // curve and to test curves against the bounding planes.
            BP = DefineBoundingPlanesForFaces();
            if (BP != null && BP.NotEmpty)
            {
                // The corner points are read by index as bottom-left, top-left, top-right,
                // bottom-right; fewer than four points would throw here.
                List<XYZ> cornerPoints = BP.GetCornerPointsOfPlanesIntersectingPlane(P);
                if (!CollectionUtils.IsNullOrEmptyIList(cornerPoints))
                {
                    CornerPoints.BLP = cornerPoints[0];
                    CornerPoints.TLP = cornerPoints[1];
                    CornerPoints.TRP = cornerPoints[2];
                    CornerPoints.BRP = cornerPoints[3];
                }
            }
        }

        /// <summary>
        /// Returns null when neither source gives points or when any step throws. BP is then null
        /// for every later step that reads it.
        /// </summary>
        private BoundingPlanes DefineBoundingPlanesForFaces()
        {
            BoundingPlanes bP = null;

            try
            {
                // Face edges take priority; the stored contour loop is used only when no face
                // infos exist, as for analyzers built from curves.
                List<XYZ> contourLoopPoints = null;
                if (!CollectionUtils.IsNullOrEmptyIList(FaceInfos))
                {
                    // Points are gathered from the edges of the faces held by every FaceInfo, so
                    // the bounds cover the whole group and not a single part.
                    contourLoopPoints = FaceInfos
                        .Select(x => x.F).ToList()
                        .GetEdges()
                        .GetPoints();
                }
                else if(!CollectionUtils.IsNullOrEmptyIList(_contourLoop))
                {
                    contourLoopPoints = _contourLoop.GetPointsOfCurves(true,true);
                }

                if (!CollectionUtils.IsNullOrEmptyIList(contourLoopPoints))
                {
                    // Shared vertices are removed before the bounding planes are built from the
                    // point cloud.
                    contourLoopPoints = contourLoopPoints.GetDistinctPoints();
                    bP = BoundingPlanes.Create(contourLoopPoints, PV.FrameVectorsBase);
                }
            }
            catch { }

            return bP;
        }

        /// <summary>
        /// Keeps only edges not shared between faces. An edge is dropped when it is already
        /// accepted, when it matches any joint edge (only with more than one face), or when edges
        /// of other faces lie on it; in the last case the edge and those edges are all recorded as
        /// accepted so that later matches are skipped too.
        /// </summary>
        private List<Edge> FilterOutJoinedEdges()
        {
            // edges is the output; acceptedCurves only records curves that must be skipped from
            // now on.
            List<Edge> edges = new List<Edge>();
            List<Curve> acceptedCurves = new List<Curve>();
            for (int i = 0; i < FaceInfos.Count; i++)
            {
                for (int j = 0; j < FaceInfos[i].EdgesAll.Count; j++)
                {
                    Edge edge = FaceInfos[i].EdgesAll[j];
                    // Each edge is compared with every accepted curve, so the cost grows roughly
                    // with the square of the edge count.
                    if(acceptedCurves.Any(x => x.IsCurvesEqual(edge.AsCurve())))
                    {
                        continue;
                    }
                    else if (FaceInfos.Count > 1 && FaceInfos.Any(paf => paf.JoinedFaces.Any(jf => jf.JointEdge.AsCurve().IsCurvesEqualAnyDirection(edge.AsCurve()))))
                    {
                        continue;
                    }

                    List<Curve> innerCurves = new List<Curve>();
                    // For example, if edges of faces B and C both test as on the current edge of
                    // face A, both are collected. A's edge is then left out of the output, and all
                    // three are recorded as accepted, so B's and C's edges are skipped when their
                    // own faces are scanned.
                    for (int k = 0; k < FaceInfos.Count; k++)
                    {
                        if (k == i) continue;

                        for (int m = 0; m < FaceInfos[k].EdgesAll.Count; m++)
                        {
                            Edge joinedEdge = FaceInfos[k].EdgesAll[m];
                            if(acceptedCurves.Any(x => x.IsCurvesEqual(edge.AsCurve())))
                            {
                                continue;
                            }
                            else if (edge.AsCurve().IsOnCurve(joinedEdge.AsCurve()))
                            {
                                innerCurves.Add(joinedEdge.AsCurve());
                            }
                        }
                    }

                    if (!CollectionUtils.IsNullOrEmptyIList(innerCurves))
                    {
                        acceptedCurves.Add(edge.AsCurve());
                        acceptedCurves.AddRange(innerCurves);
                    }
                    else
                    {
                        // Only edges with no overlap and no joint match reach the output, and they
                        // keep the face order set by the sort done before this call.
                        edges.Add(edge);
                    }
                }
            }
            return edges;
        }

        /// <summary>
        /// Returns the outer contour first, then inner loops, then any two-arc loops whose arcs are
        /// not half circles. Unbound arcs and curves with zero or one end neighbour are moved into
        /// notDefinedEdges before the search. Any exception yields whatever was collected so far,
        /// possibly an empty list.
        /// </summary>
        private List<List<Curve>> FindLoops(List<Curve> allNotConnectedCurves, ref List<Curve> notDefinedEdges, bool joinCollinearCurves = true, double tolerance = 0.0001)
        {
            List<List<Curve>> loops = new List<List<Curve>>();

            try
            {
                if (joinCollinearCurves)
                {
                    // When joinCollinearCurves is set, the pool becomes the list returned by
                    // ConnectecConnectedParallelCurves. From here on, removals act on that
                    // returned list.
                    allNotConnectedCurves = allNotConnectedCurves.ConnectecConnectedParallelCurves();
                }

                // A curve with at most one connected neighbour cannot close a loop; full circles
                // are unbound arcs and are handled as round loops later.
                List<Curve> impossibleToTessellateCurves = allNotConnectedCurves.FindAll(x => (x is Arc && !x.IsBound) || CollectionUtils.IsNullOrEmptyIList(CurveUtils.GetConnectedCurvesOnEndsOfCurve(allNotConnectedCurves, x, tolerance)) || CurveUtils.GetConnectedCurvesOnEndsOfCurve(allNotConnectedCurves, x, tolerance).Count == 1);
                if (impossibleToTessellateCurves.Count() > 0)
                {
                    // Exactly the curves found above leave the list.
                    allNotConnectedCurves.RemoveAll(impossibleToTessellateCurves.Contains);
                    // notDefinedEdges is replaced, not appended to, so anything the caller passed
                    // in is dropped whenever at least one curve is set aside.
                    notDefinedEdges = impossibleToTessellateCurves.ToList();
                }

                // Needs BP from DefineGeneralBoundings. If no outer curve is chosen, no loops are
                // searched and the result is empty.
                Curve outerContourCurve = BP.FindOuterCurveByPriority(allNotConnectedCurves);
                if (outerContourCurve != null)
                {
                    // The contour is traced by CurvesAnalyzer.FindContourLoop, starting at the
                    // chosen outer curve and linking pieces within the given tolerance.
                    List<Curve> contourLoop = CurvesAnalyzer.FindContourLoop(outerContourCurve, allNotConnectedCurves, tolerance);
                    List<List<Curve>> innerLoopsCandidates = null;
                    if (!CollectionUtils.IsNullOrEmptyIList(contourLoop))
                    {
                        // Contour curves are taken out of the pool so that whatever is left can be
                        // searched for inner loops.
                        contourLoop.ForEach(x => allNotConnectedCurves.RemoveAll(c => c.IsCurvesEqual(x, tolerance)));
                        if (joinCollinearCurves)
                        {
                            contourLoop = contourLoop.ConnectecConnectedParallelCurves();
                        }

                        // Contour curves that do not lie on any bounding plane are notches cut
                        // into the outline; more than two such curves, at least one not fully
                        // inside the bounds, are treated as inner loops joined to the outline and
                        // removed from it.
                        List<Curve> curvesTouncBPlanes = contourLoop.FindAll(x => !BP.LiesOnAnyPlane(x, tolerance));

                        if (curvesTouncBPlanes.Count > 2 && curvesTouncBPlanes.Any(c => !BP.LiesCompletely(c, tolerance)))
                        {
                            innerLoopsCandidates = new List<List<Curve>>();
                            FindInnerLoops(curvesTouncBPlanes, ref innerLoopsCandidates, joinCollinearCurves);

                            if (!CollectionUtils.IsNullOrEmptyIList(innerLoopsCandidates) && innerLoopsCandidates.Any(x => !CollectionUtils.IsNullOrEmptyIList(x)))
                            {
                                // Notch curves that form candidate inner loops are removed from
                                // the contour with a fixed 0.0001 tolerance, whatever tolerance
                                // was passed in.
                                innerLoopsCandidates.ForEach(x => contourLoop.RemoveAll(c => x.Any(inner => c.IsCurvesEqual(inner, 0.0001))));
                            }
                        }

                        // Side splitting uses the contour after notch curves have been removed.
                        DefineBoundingCurvesForContour(contourLoop, tolerance);

                        loops.Add(contourLoop);

                        if (!CollectionUtils.IsNullOrEmptyIList(innerLoopsCandidates))
                        {
                            loops.AddRange(innerLoopsCandidates);
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(allNotConnectedCurves))
                        {
                            // Curves left in the pool after the contour is taken out are searched
                            // for further inner loops, which are appended after the notch loops.
                            FindInnerLoops(allNotConnectedCurves, ref loops, joinCollinearCurves, tolerance);
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(notDefinedEdges))
                        {
                            List<Curve> arcEdges = notDefinedEdges.FindAll(x => x is Arc && !x.IsBound);
                            if (!CollectionUtils.IsEmptyIList(arcEdges))
                            {
                                // Each unbound arc, a full circle, becomes its own round loop.
                                foreach(Curve c in arcEdges)
                                {
                                    notDefinedEdges.Remove(c);
                                    _roundLoops.Add(new List<Curve>() { c });
                                }
                            }

                            // Arcs are counted after full circles were taken out. Two or more arcs
                            // go to the arc-pair search; otherwise a leftover chain of at least
                            // two curves is tried as a spline loop.
                            if (!CollectionUtils.IsNullOrEmptyIList(notDefinedEdges) && notDefinedEdges.FindAll(x => x is Arc).Count() > 1)
                            {
                                List<List<Curve>> roundLoops = new List<List<Curve>>();
                                // Of the loops this search returns, only closed pairs of two arcs
                                // are kept below; any other loop it finds is discarded.
                                FindInnerLoops(notDefinedEdges, ref roundLoops, joinCollinearCurves, tolerance);
                                if (!CollectionUtils.IsNullOrEmptyIList(roundLoops))
                                {
                                    foreach (List<Curve> r in roundLoops)
                                    {
                                        // Only closed pairs of arcs are handled here. If either
                                        // arc spans half a circle (pi), the pair is a round loop;
                                        // otherwise it is kept as an ordinary inner loop.
                                        if (r.Count == 2 && r.All(x => x is Arc))
                                        {
                                            // For example, arcs spanning 3π/2 and π/2 both differ
                                            // from π, so the pair becomes an ordinary inner loop.
                                            // Two half circles spanning π each go to _roundLoops.
                                            if (!DoubleUtilities.IsDoublesEqual(CurveUtils.GetArcAngle(r[0] as Arc), Math.PI)
                                                && !DoubleUtilities.IsDoublesEqual(CurveUtils.GetArcAngle(r[1] as Arc), Math.PI))
                                            {
                                                loops.Add(r);
                                            }
                                            else
                                            {
                                                _roundLoops.Add(r);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (!CollectionUtils.IsNullOrEmptyIList(notDefinedEdges) && notDefinedEdges.Count > 1)
                            {
                                // Leftover curves are stored as one spline loop only if they close
                                // and are all Hermite splines.
                                if (notDefinedEdges.CheckIfLoopIsClosed(null, tolerance) && notDefinedEdges.All(x => x is HermiteSpline))
                                {
                                    // The list is stored as is, so the notDefinedEdges list
                                    // returned to the caller is the same object held in
                                    // _hermiteSplineLoops.
                                    _hermiteSplineLoops.Add(notDefinedEdges);
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return loops;
        }

        /// <summary>
        /// Returns either this analyzer alone or the new analyzers built from the outline re-cut by
        /// openings that cross it. When more than one analyzer results, each records this GUID as
        /// ParentGuid.
        /// </summary>
        public List<ContourAnalyzerByVectors> EvaluateOpeningsToIncludeOrRemakeProfileToGoInsideByOpening(Document doc, List<HostOpening> openings)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(openings))
            {
                // A shallow copy, so removing matched openings below does not change the caller's
                // list.
                List<HostOpening> localOpenings = openings.Select(x => x).ToList();

                // Rebuilding clears any inner, round and spline loops found by an earlier profile
                // calculation, before the matched openings are taken out.
                AddAnyInsideOpeningLoops(localOpenings);
                if(!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
                {
                    // Openings already matched as inner loops are excluded, so only the ones
                    // crossing the outline are analysed.
                    localOpenings.RemoveAll(ho => InnerLoops.Any(il => CurveArrayUtils.AreEqual(ho.ProfileCurves, il)));
                }

                if (!CollectionUtils.IsNullOrEmptyIList(localOpenings))
                {
                    // Null from the analysis, meaning no crossing, unclosed pieces or a failed
                    // profile, falls through to returning this analyzer with only its inner loops
                    // rebuilt.
                    List<ContourAnalyzerByVectors> cAs = AnalyzeProfileWithRespectToIntersectingOpenings(doc, localOpenings);
                    if (!CollectionUtils.IsNullOrEmptyIList(cAs))
                    {
                        // The full opening list, including those removed above, is given to each
                        // new analyzer to find its own inner openings.
                        List<HostOpening> ohClone = openings.Select(x => x).ToList();
                        foreach (ContourAnalyzerByVectors cA in cAs)
                        {
                            // A single result means the outline was re-cut without splitting, so
                            // no parent link is recorded.
                            if(cAs.Count > 1)
                            {
                                cA.ParentGuid = GUID;
                            }
                            // Inner openings are handed to the new analyzers only when this
                            // analyzer had inner loops after the rebuild above.
                            if(!CollectionUtils.IsNullOrEmptyIList(InnerLoops))
                            {
                                cA.AddAnyInsideOpeningLoops(ohClone);
                            }
                        }
                        return cAs;
                    }
                }
            }

            return new List<ContourAnalyzerByVectors>() { this };
        }

        /// <summary>
        /// Clears all inner, round and spline loops before rebuilding them, so only openings lying
        /// inside the current ContourLoop remain as inner loops.
        /// </summary>
        public void AddAnyInsideOpeningLoops(List<HostOpening> openings)
        {
            RoundLoops.Clear();
            InnerLoops.Clear();
            HermiteSplineLoops.Clear();


            // Each matching opening's ProfileCurves list is added itself, not a copy, so inner
            // loops share their curve lists with the openings.
            List<HostOpening> innerOpennings = openings.FindAll(x => CurveArrayUtils.IsLoopInsideLoopByCurveInsideCompletelyOrEndPoint(x.ProfileCurves, ContourLoop));
            if (!CollectionUtils.IsNullOrEmptyIList(innerOpennings))
            {
                InnerLoops.AddRange(innerOpennings.Select(x => x.ProfileCurves).ToList());
            }
        }

        /// <summary>
        /// Returns new analyzers for the material left after cutting the outline by openings that
        /// cross it. It returns null in every other case, including any exception.
        /// </summary>
        private List<ContourAnalyzerByVectors> AnalyzeProfileWithRespectToIntersectingOpenings(Document doc, List<HostOpening> openings)
        {
            try
            {
                List<HostOpening> intersectingHostOpenings = new List<HostOpening>();
                foreach (HostOpening oh in openings)
                {
                    int ci = 0;
                    for (; ci < ContourLoop.Count; ci++)
                    {
                        // An opening is added once, when it meets any contour curve.
                        var iPCwC = oh.ProfileCurves.GetIntersectionPointsAndCurvesWithCurve(ContourLoop[ci]);
                        if (!CollectionUtils.IsNullOrEmptyIList(iPCwC))
                        {
                            intersectingHostOpenings.Add(oh);
                            break;
                        }
                    }
                }

                if (!CollectionUtils.IsNullOrEmptyIList(intersectingHostOpenings))
                {
                    // The pool holds the opening curves followed by the contour curves. Both are
                    // split at mutual intersections, so crossing points become piece ends.
                    List<Curve> allCurves = new List<Curve>();
                    intersectingHostOpenings.ForEach(x => allCurves.AddRange(x.ProfileCurves));
                    allCurves.AddRange(ContourLoop.Select(x => x).ToList());

                    // The tolerance comes from this analyzer's Doc, while the doc argument is
                    // passed to the split.
                    List<Curve> dividedLines = allCurves.DivideCurvesByIntersections(Doc.Application.ShortCurveTolerance, doc);
                    if (!CollectionUtils.IsNullOrEmptyIList(dividedLines))
                    {
                        dividedLines = CurveArrayUtils.Distinct(dividedLines);

                        if (!CollectionUtils.IsNullOrEmptyIList(dividedLines))
                        {
                            // If dividing created no new pieces, nothing crosses the outline and
                            // null is returned.
                            if (dividedLines.Count != allCurves.Count)
                            {
                                // Pieces in front of any bounding plane, or inside an opening, are
                                // dropped; what remains bounds the material.
                                int rbf = dividedLines.RemoveAll(c => BP.AllPlanes.Any(p => p.IsCurveInFrontOfPlaneByAnyEndPoint(c)));
                                int rbo = dividedLines.RemoveAll(c => intersectingHostOpenings.Any(loop => CurveArrayUtils.IsCurveInsideLoopCompletelyOrEndPoint(c, loop.ProfileCurves, doc)));

                                // oc is what CurvesAnalyzer.FindCurvesOnCurves returns for the
                                // contour against all opening loops. It is passed to
                                // ConnectecConnectedParallelCurves and, when it is not empty,
                                // starts the per-opening removal below.
                                List<Curve> oc = CurvesAnalyzer.FindCurvesOnCurves(ContourLoop, intersectingHostOpenings.Select(x => x.ProfileCurves).ToList());
                                dividedLines = dividedLines.ConnectecConnectedParallelCurves(oc);


                                if (!CollectionUtils.IsNullOrEmptyIList(oc))
                                {
                                    foreach (var ho in intersectingHostOpenings)
                                    {
                                        List<Curve> listCurves = CurvesAnalyzer.FindCurvesOnCurves(ContourLoop, ho.ProfileCurves);
                                        if (!CollectionUtils.IsNullOrEmptyIList(listCurves))
                                        {
                                            if (ho.ProfileCurves.All(c => !BP.AllPlanes.Any(p => p.IsCurveInFrontOfPlaneByAnyEndPoint(c))))
                                            {
                                                // Contour segments that coincide with an opening
                                                // edge are removed only when the whole opening lies
                                                // within the bounding planes.
                                                dividedLines.RemoveAll(c => listCurves.Any(lc => CurveUtils.IsCurvesEqualAnyDirection(c, lc, 0.0001)));
                                            }
                                        }
                                    }
                                }
                                // Every leftover piece must close into a loop. Any unclosed
                                // remainder, or any loop whose profile fails, makes the whole
                                // result null.
                                List<Curve> newLoop = CurvesAnalyzer.FindContourLoop(dividedLines[0], dividedLines);
                                if (newLoop.CheckIfLoopIsClosed(null, 0.0001))
                                {
                                    List<List<Curve>> loops = new List<List<Curve>>() { newLoop };
                                    dividedLines.RemoveAll(c => newLoop.Any(lc => CurveUtils.IsCurvesEqualAnyDirection(c, lc, 0.0001)));
                                    // Remaining pieces are traced into further loops. Pieces that
                                    // cannot be closed stay in dividedLines, and the check below
                                    // then makes the result null.
                                    ProcessRemainingCurvesForContours(ref dividedLines, ref loops);
                                    if (CollectionUtils.IsNullOrEmptyIList(dividedLines))
                                    {
                                        List<ContourAnalyzerByVectors> cAs = new List<ContourAnalyzerByVectors>();
                                        foreach (List<Curve> cp in loops)
                                        {
                                            // PV.Right is passed as the left-to-right vector, so
                                            // the new analyzer's Left and Right match
                                            // this one.
                                            ContourAnalyzerByVectors cA = CreateContourAnalyzer(Doc, P, cp, PV.Right, PV.Top);
                                            // BP is built for each new loop before its profile,
                                            // because FindLoops reads BP. The profile is then
                                            // found with collinear joining turned off.
                                            cA.DefineGeneralBoundings();
                                            if (cA.CalculateProfileFromCurves(false))
                                            {
                                                // Ordering the sides lets
                                                // ConvertContourCurvesToArray later walk each new
                                                // outline in sequence.
                                                cA.MakeCurvesGoToRightAndTop();
                                                cAs.Add(cA);
                                            }
                                            else
                                            {
                                                // One loop that fails discards every analyzer made
                                                // so far in this call.
                                                return null;
                                            }
                                        }
                                        return cAs;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Recursively takes a closed loop from the first remaining piece. It stops without error
        /// when a loop does not close, leaving the pieces in dividedLines for the caller to find.
        /// </summary>
        private void ProcessRemainingCurvesForContours(ref List<Curve> dividedLines, ref List<List<Curve>> loops)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(dividedLines))
                {
                    List<Curve> newLoop = CurvesAnalyzer.FindContourLoop(dividedLines[0], dividedLines);
                    if (newLoop.CheckIfLoopIsClosed(null, 0.0001))
                    {
                        loops.Add(newLoop);
                        // Removal uses direction-independent equality, so a piece traced in
                        // reverse is still removed. Each closed loop removes at least one piece,
                        // so the recursion shrinks the list.
                        dividedLines.RemoveAll(c => newLoop.Any(lc => CurveUtils.IsCurvesEqualAnyDirection(c, lc, 0.0001)));

                        if (!CollectionUtils.IsNullOrEmptyIList(dividedLines))
                        {
                            ProcessRemainingCurvesForContours(ref dividedLines, ref loops);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Success here means only that some loop list was found; unlike the part-based variants,
        /// the contour is not tested for closure. BP must already be set by DefineGeneralBoundings.
        /// </summary>
        public bool CalculateProfileFromCurves(bool joinCollinearCurves = true)
        {
            try
            {
                // FindLoops may reassign its parameter, but the removals it makes act on this same
                // list, so _contourLoop can be emptied before it is replaced.
                List<Curve> finalCurves = _contourLoop;
                List<Curve> notDefinedEdges = new List<Curve>();
                List<List<Curve>> lBnC = FindLoops(finalCurves, ref notDefinedEdges, joinCollinearCurves, 0.0001);

                if (!CollectionUtils.IsNullOrEmptyIList(lBnC))
                {
                    ContourLoop = lBnC[0];
                    InnerLoops = lBnC.GetRange(1, lBnC.Count - 1);

                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Re-splits the stored contour into the four sides with the default 0.0001 tolerance, for
        /// example after ContourLoop or BP has changed.
        /// </summary>
        public bool DefineBoundingCurvesForContour()
        {
            return DefineBoundingCurvesForContour(_contourLoop);
        }
        private bool DefineBoundingCurvesForContour(List<Curve> contourLoop, double tolerance = 0.0001)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(contourLoop))
                {
                    // A shallow copy is handed on, so changes the helper makes to the list do not
                    // reach the caller's contour.
                    List<Curve> lastContourLoop = contourLoop.Select(x => x).ToList();
                    ProfileCurveModel pcm = ProfileCurveUtils.GetProfileCurveModelByBoundingPlanes(lastContourLoop, BP, tolerance, Doc);
                    // On null, or on an exception, the existing side lists are kept and false is
                    // returned.
                    if (pcm != null)
                    {
                        _leftSide = pcm.LeftSideCurves;
                        _rightSide = pcm.RightSideCurves;
                        _bottomSide = pcm.BottomCurves;
                        _topSide = pcm.TopCurves;
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Starts from a curve with exactly one end neighbour if there is one, else from the curve
        /// ending at the extreme point in the Right/Top directions. Recurses on the remaining
        /// curves after each loop found; it stops when a chain yields two or fewer curves and no
        /// arc.
        /// </summary>
        private void FindInnerLoops(List<Curve> curves, ref List<List<Curve>> loops, bool joinCollinearCurves, double tolerance = 0.0001)
        {
            if (joinCollinearCurves)
            {
                curves = curves.ConnectecConnectedParallelCurves();
            }

            XYZ lastInnerLoopPoint = curves.GetAllPoints().FindPoint(PV.Right, PV.Top);
            // A curve with exactly one end neighbour is the end of an open chain, so starting
            // there lets the trace follow the chain from one end.
            Curve curveByEndPointMatrchingPoint = curves.FirstOrDefault(x => !CollectionUtils.IsNullOrEmptyIList(CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, x, tolerance)) && CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, x, tolerance).Count == 1);
            if (curveByEndPointMatrchingPoint == null)
            {
                curveByEndPointMatrchingPoint = curves.GetCurveByEndPointEqualToPoint(lastInnerLoopPoint, tolerance);
            }

            // Two arcs that close form a circle-like loop and are added without ordering.
            if(curves.Count == 2 && curves.Any(x => x is Arc) && curves.CheckIfLoopIsClosed(null, tolerance))
            {
                loops.Add(curves);
            }
            else
            {

                List<Curve> orderedInnerLoop = CurvesAnalyzer.FindContourLoop(curveByEndPointMatrchingPoint, curves, tolerance);
                // If FindContourLoop returns null, the Any call throws a NullReferenceException.
                if ((!CollectionUtils.IsNullOrEmptyIList(orderedInnerLoop) && orderedInnerLoop.Count > 2) || orderedInnerLoop.Any(x => x is Arc))
                {
                    loops.Add(orderedInnerLoop);
                    // Traced curves are removed from the pool within the tolerance, so the
                    // recursion works on what is left. When a chain is not accepted, the remaining
                    // curves are left unsearched.
                    orderedInnerLoop.ForEach(x => curves.RemoveAll(c => c.IsCurvesEqual(x, tolerance)));
                    if (!CollectionUtils.IsNullOrEmptyIList(curves))
                    {
                        FindInnerLoops(curves, ref loops, joinCollinearCurves, tolerance);
                    }
                }
            }
        }

        /// <summary>
        /// ContourLoop, the side lists and all three loop lists are replaced by transformed copies.
        /// FaceInfos, CornerPoints, InnerContourCurves, the cached vector profile, the closed-loop
        /// pairs and LeftToRightLine are left as they were. Calling twice moves the geometry by
        /// both transforms, while AppliedTransform keeps only the last.
        /// </summary>
        public void ApplyTransform(Transform linkedTransfom)
        {
            AppliedTransform = linkedTransfom;

            if (PV != null)
            {
                // PV is changed in place through GetTransformTo; the other members are replaced by
                // transformed copies.
                PV.GetTransformTo(linkedTransfom);
            }

            if (!CollectionUtils.IsNullOrEmptyIList(ContourLoop))
            {
                ContourLoop = ContourLoop.GetCurvesTransformed(linkedTransfom);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(BottomSide))
            {
                BottomSide = BottomSide.GetCurvesTransformed(linkedTransfom);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(TopSide))
            {
                TopSide = TopSide.GetCurvesTransformed(linkedTransfom);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSide))
            {
                LeftSide = LeftSide.GetCurvesTransformed(linkedTransfom);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(RightSide))
            {
                RightSide = RightSide.GetCurvesTransformed(linkedTransfom);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(_innerLoops))
            {
                List<List<Curve>> transformedLoops = new List<List<Curve>>();
                _innerLoops.ForEach(x => transformedLoops.Add(x.GetCurvesTransformed(linkedTransfom)));
                _innerLoops = transformedLoops;
            }
            if (!CollectionUtils.IsNullOrEmptyIList(_roundLoops))
            {
                List<List<Curve>> transformedLoops = new List<List<Curve>>();
                _roundLoops.ForEach(x => transformedLoops.Add(x.GetCurvesTransformed(linkedTransfom)));
                _roundLoops = transformedLoops;
            }
            if (!CollectionUtils.IsNullOrEmptyIList(_hermiteSplineLoops))
            {
                List<List<Curve>> transformedLoops = new List<List<Curve>>();
                _hermiteSplineLoops.ForEach(x => transformedLoops.Add(x.GetCurvesTransformed(linkedTransfom)));
                _hermiteSplineLoops = transformedLoops;
            }

            if (BP != null)
            {
                // BP is transformed through its own method, and the same BP object is kept.
                BP.ApplyTransform(linkedTransfom);
            }

            if (P != null)
            {
                // The plane is rebuilt from its transformed origin and normal, so its in-plane
                // axes are not kept.
                P = PlaneUtils.NewPlane(linkedTransfom.OfVector(P.Normal), linkedTransfom.OfPoint(P.Origin));
            }
        }

        /// <summary>
        /// Used on each new analyzer from an opening cut, after its profile is found. Each side is
        /// replaced only when it is not empty, and an empty neighbour is still passed along as a
        /// reference side.
        /// </summary>
        public void MakeCurvesGoToRightAndTop()
        {
            // Each side is ordered against its neighbours in turn; later calls see sides already
            // reordered by earlier ones, so this order of calls matters.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSide)) LeftSide = ProfileCurveUtils.OrderedAndReversedCurves(LeftSide, BottomSide, RightSide);
            if (!CollectionUtils.IsNullOrEmptyIList(RightSide)) RightSide = ProfileCurveUtils.OrderedAndReversedCurves(RightSide, BottomSide, LeftSide);
            if (!CollectionUtils.IsNullOrEmptyIList(BottomSide)) BottomSide = ProfileCurveUtils.OrderedAndReversedCurves(BottomSide, LeftSide, TopSide);
            if (!CollectionUtils.IsNullOrEmptyIList(TopSide)) TopSide = ProfileCurveUtils.OrderedAndReversedCurves(TopSide, LeftSide, BottomSide);
        }

        public CurveArray ConvertContourCurvesToArray()
        {
            // Only the four side lists are appended. Inner, round and spline loops are not part of
            // the array.
            CurveArray cA = new CurveArray();

            // Appended in the order left, top, right, bottom, which follows the outline only if
            // each side was ordered first, as done by MakeCurvesGoToRightAndTop.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSide)) LeftSide.ForEach(c => cA.Append(c));
            if (!CollectionUtils.IsNullOrEmptyIList(TopSide)) TopSide.ForEach(c => cA.Append(c));
            if (!CollectionUtils.IsNullOrEmptyIList(RightSide)) RightSide.ForEach(c => cA.Append(c));
            if (!CollectionUtils.IsNullOrEmptyIList(BottomSide)) BottomSide.ForEach(c => cA.Append(c));

            return cA;
        }

        /// <summary>
        /// A curve matches a side when it equals a side curve in either direction, or when either
        /// curve lies on the other, using the helpers' default tolerances. NoSide results when
        /// nothing matches or every side is empty.
        /// </summary>
        public BelveTra.Geometry.PositionSide FindCurvePosition(Curve c)
        {
            // Sides are tested in the order left, right, bottom, top; a curve touching a corner
            // gets the first side that matches.
            if (!CollectionUtils.IsNullOrEmptyIList(LeftSide) && LeftSide.Any(x => (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x))) return PositionSide.Left;
            if (!CollectionUtils.IsNullOrEmptyIList(RightSide) && RightSide.Any(x => (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x))) return PositionSide.Right;
            if (!CollectionUtils.IsNullOrEmptyIList(BottomSide) && BottomSide.Any(x => (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x))) return PositionSide.Bottom;
            if (!CollectionUtils.IsNullOrEmptyIList(TopSide) && TopSide.Any(x => (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x))) return PositionSide.Top;
            else return PositionSide.NoSide;
        }

        /// <summary>
        /// Recomputes on every call and replaces any stored profile; an exception leaves the
        /// previous value in place. The result is what ProfileByV and the InnerContourCurves
        /// fallback read.
        /// </summary>
        public void CalculateProfileByVectors(Document doc = null, bool checkForOnlyOnSideBoundingPlanes = false, double curvesTolerance = 0.0001)
        {
            try
            {
                _profileByV = ProfileByVectorsAnalyzer.GetProfileByVectors(ContourLoop, P, PV, true, doc, checkForOnlyOnSideBoundingPlanes, curvesTolerance);
            }
            catch { }
        }
    }
}
