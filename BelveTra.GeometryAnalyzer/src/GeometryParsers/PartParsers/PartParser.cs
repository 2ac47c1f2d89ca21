/*
 * Turns one Revit Part into a ParsedSheat, a description of a flat panel with its faces, bounding
 * planes, profile and cuts. The Part's position vectors are cloned and given a transform. The
 * visible solids are extracted under that transform and their faces are collected. The faces yield
 * the bounding planes, the profile contour, the corner points on the datum plane and the bounding
 * faces. Initial cuts are then gathered in a fixed order, hosted detail elements first and
 * geometry second, and passed to the chained cut parser. Every failed step and every caught
 * exception makes Provide return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.HelperClasses;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces.CuttingDetailFacesParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers.PartProfileProvider;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SlotCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts.CltPanelsConnectionDovetailMortises;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers
{
    /// <summary>
    /// Holds only injected collaborators and one flag, so a single instance can parse many parts in
    /// turn; each call builds its own ParsedSheat and keeps no per-part state in fields.
    /// </summary>
    public class PartParser : IPartParser
    {
        DocumentContainer _docH { get; set; }
        IPartProfileByVectorsProvider _partProfileByVectorsProvider { get; set; }
        ISolidExtractor _solidsExtractor { get; set; }
        IValueProvider<List<Solid>, List<FaceInfo>> _facesCollector { get; set; }
        IBoundingPlanesParser _boundaryPlanesParser { get; set; }
        IValueProvider<Element, IBoundingFacesParser> _boundaryFacesParserProvider { get; set; }
        /// <summary>
        /// Called once per part with the finished bounding planes, after the corner points are set
        /// and before any cut is collected, so cut parsing sees the start plane it chooses.
        /// </summary>
        Action<BoundingPlanes> _setStartPlaneFunc { get; set; }
        ICutsPrecollector _initialCutsCollector { get; set; }
        /// <summary>
        /// Copied onto every produced BoundingPlanes right after the start-plane callback runs.
        /// </summary>
        bool _leftRightPlanesByLeftSidePosition { get; set; }
        ICuttingDetailFacesParser _cuttingDetailFacesParser { get; set; }
        IChainedCutsParser _cutsParser { get; set; }
        /// <summary>
        /// Optional: the null-conditional call in Provide skips it, so pv keeps whatever
        /// AppliedTransform it had after cloning.
        /// </summary>
        IPositionVectorsAppliedTransformCalculator _positionVectorsAppliedTransformCalculator { get; set; }

        /// <summary>
        /// Stores the collaborators as given; only the profile provider is built here, from the
        /// document container, rather than injected.
        /// </summary>
        public PartParser(DocumentContainer docH, ISolidExtractor solidsExtractor, IValueProvider<List<Solid>, List<FaceInfo>> facesCollector, IBoundingPlanesParser boundaryPlanesParser, IValueProvider<Element, IBoundingFacesParser> boundaryFacesParserProvider, Action<BoundingPlanes> setStartPlaneFunc, ICutsPrecollector initialCutsCollector, IChainedCutsParser cutsParser, ICuttingDetailFacesParser cuttingDetailFacesParser, IPositionVectorsAppliedTransformCalculator positionVectorsAppliedTransformCalculator, bool leftRightPlanesByLeftSidePosition)
        {
            _docH = docH;
            _partProfileByVectorsProvider = new PartProfileByVectorsProvider(_docH);
            _solidsExtractor = solidsExtractor;
            _facesCollector = facesCollector;
            _boundaryPlanesParser = boundaryPlanesParser;
            _boundaryFacesParserProvider = boundaryFacesParserProvider;
            _setStartPlaneFunc = setStartPlaneFunc;
            _initialCutsCollector = initialCutsCollector;
            _cutsParser = cutsParser;
            _cuttingDetailFacesParser = cuttingDetailFacesParser;
            _positionVectorsAppliedTransformCalculator = positionVectorsAppliedTransformCalculator;
            _leftRightPlanesByLeftSidePosition = leftRightPlanesByLeftSidePosition;
        }

        /// <summary>
        /// Returns null when no faces are found, when bounding planes, the profile or the corner
        /// points cannot be derived, or when any exception is thrown, since the catch block
        /// swallows it. The args object is changed as a side effect: its BP is overwritten.
        /// </summary>
        public IParsedSheat Provide(PartParserArgs partParserArgs)
        {
            try
            {
                var part = partParserArgs.P;
                var elementPV = partParserArgs.PV;
                // The transform is applied to the clone pv, while the caller's vectors are kept
                // and stored on the result as ElementPv.
                PositionVectors pv = elementPV.Clone();
                _positionVectorsAppliedTransformCalculator?.ApplyTransform(pv);
                // Solids are taken already moved by the applied transform, and GetVisibleSolids is
                // passed as the filter for which solids count.
                var joinedSolids = _solidsExtractor.Get(part, pv.AppliedTransform, SolidUtilities.GetVisibleSolids);
                var allParsedFaces = _facesCollector.Provide(joinedSolids);
                if (allParsedFaces.IsNullOrEmptyIList())
                {
                    return null;
                }
                var parsedBoundingPlanes = _boundaryPlanesParser.Parse(pv, allParsedFaces, pv.AppliedTransform); //-> boundary planes are already transformed - no needed to transform them
                if (parsedBoundingPlanes == null)
                {
                    return null;
                }

                // The profile provider gets the whole args object, so the new bounding planes must
                // be assigned to it before the call.
                partParserArgs.BP = parsedBoundingPlanes;
                var profile = _partProfileByVectorsProvider.Provide(partParserArgs);
                if (profile == null)
                {
                    return null;
                }
                // Unlike the bounding planes, the profile comes back untransformed, so it is moved
                // here, and only when the transform differs from identity.
                if (pv.AppliedTransform != Transform.Identity)
                {
                    profile.ApplyTransform(pv.AppliedTransform);
                }

                // The datum plane is copied and then moved into the same space as the bounding
                // planes, so that the intersections below compare geometry in one frame.
                var datumPlane = partParserArgs.DatumPlane.Copy();
                //move datum plane to applied transform
                if (pv.AppliedTransform != Transform.Identity)
                {
                    datumPlane = datumPlane.ApplyTransform(pv.AppliedTransform);
                }

                var boundaryFaces = CollectPartBoundingFaces(part, profile, pv, parsedBoundingPlanes, allParsedFaces, partParserArgs.FrameVectorsFliped);
                // Corner points are where the bounding planes meet the datum plane. The four
                // entries are read by index below, so a list with one to three points throws, and
                // Provide returns null.
                var cornerPoints = parsedBoundingPlanes.GetCornerPointsOfPlanesIntersectingPlane(datumPlane);
                if (cornerPoints.IsNullOrEmptyIList())
                {
                    return null;
                }

                parsedBoundingPlanes.BLP = cornerPoints[0];
                parsedBoundingPlanes.TLP = cornerPoints[1];
                parsedBoundingPlanes.TRP = cornerPoints[2];
                parsedBoundingPlanes.BRP = cornerPoints[3];

                // BP and BpByElementPv are set to the same BoundingPlanes object here, so a later
                // change to one shows in the other.
                var parsedSheat = new ParsedSheat(partParserArgs.P)
                {
                    ElementPv = partParserArgs.PV,
                    PV = pv,
                    Faces = allParsedFaces,
                    BP = parsedBoundingPlanes,
                    BpByElementPv = parsedBoundingPlanes,
                    BF = boundaryFaces,
                    ProfileContour = profile,
                    JoinedSolid = joinedSolids.FirstOrDefault()
                };
                _setStartPlaneFunc.Invoke(parsedSheat.BP);
                parsedSheat.BP.LeftRightPlanesByLeftSidePosition = _leftRightPlanesByLeftSidePosition;

                // Hosted cuts must be added first, because CollectInitialCutsByGeometry reads
                // InitialCutouts to find the faces that belong to detail-driven cuts.
                var initialCutsByHostingElements = CollectHostedElementsAsCommands(parsedSheat);
                parsedSheat.InitialCutouts.AddRange(initialCutsByHostingElements);

                var initialCutsByGeometry = CollectInitialCutsByGeometry(parsedSheat, partParserArgs);
                parsedSheat.InitialCutouts.AddRange(initialCutsByGeometry);

                // The chained parser runs only when at least one initial cutout exists; otherwise
                // Cuts stays as ParsedSheat leaves it.
                if (!parsedSheat.InitialCutouts.IsNullOrEmptyIList())
                {
                    //at this point parsed sheat cuts are still null (not analyzed yet)
                    var rawCuts = _cutsParser.AnalyzeElementForCuts(parsedSheat);
                    if (!rawCuts.IsNullOrEmptyIList())
                    {
                        var cuts = new List<ICut>();
                        if (!rawCuts.IsNullOrEmptyIList())
                        {
                            // Keeps the first of each set of cuts for which AreEqual holds,
                            // compared against the cuts already kept, so order is kept and later
                            // duplicates are dropped. Cuts is assigned only when something
                            // remains.
                            foreach (var cut in rawCuts)
                            {
                                if (!cuts.Any(x => x.AreEqual(cut)))
                                {
                                    cuts.Add(cut);
                                }
                            }
                        }
                        if (!cuts.IsNullOrEmptyIList())
                            parsedSheat.Cuts = cuts;
                    }
                }

                return parsedSheat;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Side faces come from an element-specific bounding-faces parser. The other boundary faces
        /// are found by building a solid from the profile's outer loop and inner loops. Any
        /// original face lying on that solid's faces, and not already a bounding face, is appended
        /// to UndefinedSideBoundingFaces.
        /// </summary>
        private BoundingFaces CollectPartBoundingFaces(Part part, ProfileByVectors profileContour, PositionVectors pv, BoundingPlanes bp, List<FaceInfo> allFacesCur, bool frameVectorsFliped)
        {
            // Only faces that lie on one of the side bounding planes go to the element-specific
            // parser.
            var planesOnSides = allFacesCur.FindAll(x => bp.FaceIsOnSidePlane(x));
            var boundingFaces = _boundaryFacesParserProvider.Provide(part).Parse(pv, bp, planesOnSides);

            //find remaining boundary faces
            var allPlaneContours = new List<List<Curve>>() { profileContour.ContourLoopStartingFromLeftSide };
            if (!profileContour.InnerClosedLoops.IsNullOrEmptyIList())
            {
                allPlaneContours.AddRange(profileContour.InnerClosedLoops);
            }
            // The solid is built along the table-side vector, negated when the frame vectors are
            // flipped, over the distance between the TableSide and TopSide planes, which is the
            // panel thickness.
            var solid = SolidUtilities.GetInflatedSolid(allPlaneContours, !frameVectorsFliped ? pv.TableSide : pv.TableSide.Negate(), bp.TableSide.DistanceTo(bp.TopSide), false);
            var solidFaces = _facesCollector.Provide(new List<Solid>() { solid });
            var remainderFaces = allFacesCur.FindAll(fi => solidFaces.Any(f => f.F.IsOnFace(fi.F, false)));
            // GUID matching keeps a face from appearing both as a defined side face and as an
            // undefined one.
            remainderFaces.RemoveAll(x => boundingFaces.AllBoundingFaces.Any(bf => bf.GUID == x.GUID));
            // The element-specific parser may leave this list null, so it is created before the
            // remainder faces are appended.
            if (boundingFaces.UndefinedSideBoundingFaces == null)
            {
                boundingFaces.UndefinedSideBoundingFaces = new List<FaceInfo>();
            }
            boundingFaces.UndefinedSideBoundingFaces.AddRange(remainderFaces);

            return boundingFaces;
        }

        /// <summary>
        /// Classifies each hosted or cutting element by the first check it passes, so the order of
        /// the checks decides the type when an element could match several. Elements that match
        /// none are ignored. If an exception occurs, the cuts found so far are returned.
        /// </summary>
        private List<CutInfo> CollectHostedElementsAsCommands(ParsedSheat parsedSheat)
        {
            var cuts = new List<CutInfo>();
            try
            {
                var foundElements = GetHostedElements(parsedSheat.E);
                if (!foundElements.IsNullOrEmptyIList())
                {
                    foreach (var hostedCutByElement in foundElements)
                    {
                        if (SlotCutParserByDetail.IsSlotCutElement(hostedCutByElement))
                        {
                            cuts.Add(new CutInfo() { CuttingElement = hostedCutByElement, Type = CutType.SlotByDetail });
                            continue;
                        }
                        if (DrillCutByDetailParser.IsDrillElement(hostedCutByElement))
                        {
                            cuts.Add(new CutInfo() { CuttingElement = hostedCutByElement, Type = CutType.DrillByDetail });
                            continue;
                        }
                        if (DovetailMortiseOnSideByDetailCutParser.IsDovetailMortiseOnSideCutElement(hostedCutByElement))
                        {
                            cuts.Add(new CutInfo() { CuttingElement = hostedCutByElement, Type = CutType.DovetailMortiseOnSideByDetail });
                            continue;
                        }
                        if (DovetailMortiseAlongSideByDetailCutParser.IsDovetailMortiseAlongSideCutElement(hostedCutByElement))
                        {
                            cuts.Add(new CutInfo() { CuttingElement = hostedCutByElement, Type = CutType.DovetailMortiseAlongSideByDetail });
                            continue;
                        }
                        // Mortises are taken only when the element is also hosted by, or nested
                        // in, this part, a condition the other four types do not need.
                        if (MortiseByMortiseDetailCutParser.IsMortiseElement(hostedCutByElement as FamilyInstance) && CutsByDetailsHelperUtils.IsHostedOrNested(parsedSheat.E, hostedCutByElement))
                        {
                            cuts.Add(new CutInfo() { CuttingElement = hostedCutByElement, Type = CutType.RoundedTenonMortise });
                            continue;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return cuts;
        }

        /// <summary>
        /// Faces produced by detail-driven cuts are removed from the candidate pool, so the
        /// geometry collector does not report them a second time. The geometry cuts, plus any
        /// optional contour cuts, are then grouped by shared planes. Any exception yields an empty
        /// list.
        /// </summary>
        private List<CutInfo> CollectInitialCutsByGeometry(ParsedSheat parsedSheat, PartParserArgs partParserArgs)
        {
            try
            {
                // A new list is built so that removing candidates does not change
                // parsedSheat.Faces.
                var facesForCuts = parsedSheat.Faces.Select(x => x).ToList();
                var facesInCutsByDetails = new List<FaceInfo>();
                if (!parsedSheat.InitialCutouts.IsNullOrEmptyIList())
                {
                    foreach (var initialCut in parsedSheat.InitialCutouts)
                    {
                        // Entries with no element, or of type LongitudinalRipCut, get no detail
                        // faces and contribute nothing to the exclusion list.
                        if (initialCut.CuttingElement == null)
                            continue;
                        if (initialCut.Type == CutType.LongitudinalRipCut)
                            continue;

                        var e = initialCut.CuttingElement;
                        // For an element nested inside a hosted one, faces are taken from its
                        // parent SuperComponent instead.
                        if (CutsByDetailsHelperUtils.IsNestedInsideHosted(parsedSheat.E, initialCut.CuttingElement))
                        {
                            e = (initialCut.CuttingElement as FamilyInstance).SuperComponent;
                        }
                        var facesFlat = _cuttingDetailFacesParser.AnalyzeDetailForFaces(parsedSheat, e, parsedSheat.PV.AppliedTransform);
                        if (!facesFlat.IsNullOrEmptyIList())
                        {
                            initialCut.CutFaces = facesFlat;
                            facesInCutsByDetails.AddRange(facesFlat);
                        }
                    }
                    if (!facesInCutsByDetails.IsNullOrEmptyIList())
                    {
                        // Faces that CheckIfFacePlaneCutIsClean accepts, with tolerance 0.00985,
                        // are kept in the pool for geometric detection; only the remaining detail
                        // faces are excluded.
                        facesInCutsByDetails.RemoveAll(x => CutInfo.CheckIfFacePlaneCutIsClean(x, facesForCuts, 0.00985));
                        facesForCuts.RemoveAll(x => facesInCutsByDetails.Any(fi => fi.GUID == x.GUID));
                    }
                }

                var initialCutsByGeometry = _initialCutsCollector.CollectPossibleCuts(parsedSheat, facesForCuts);
                if (initialCutsByGeometry == null)
                {
                    initialCutsByGeometry = new List<CutInfo>();
                }

                // Start and end cuts whose first face normal is parallel to BP.Right, in either
                // direction, are dropped. This reads CutFaces[0], so a cut with no faces throws,
                // and the method returns an empty list.
                initialCutsByGeometry.RemoveAll(ic => (ic.Type == CutType.StartCut || ic.Type == CutType.EndCut) && ic.CutFaces[0].N.AreEqualInAnyDirection(parsedSheat.BP.Right));

                // Clean contour cuts and contour cutouts are added only when the caller asks for
                // them through the args flags.
                if (partParserArgs.TrimPanelContour)
                {
                    initialCutsByGeometry.AddRange(CollectPartContourCuts(parsedSheat, facesForCuts));
                }

                if (partParserArgs.AnalyzePanelContourForCuts)
                {
                    initialCutsByGeometry.AddRange(CollectPartContourCutouts(parsedSheat, facesForCuts));
                }

                // Every cut, including those that already had a host, is pointed at this sheet
                // before grouping.
                initialCutsByGeometry.ForEach(x => x.HostSolidData = parsedSheat);

                return ConnectCutsOnSamePlane(parsedSheat, initialCutsByGeometry);
            }
            catch (Exception)
            {
            }
            return new List<CutInfo>();
        }

        #region Borders
        /// <summary>
        /// Candidate faces that are bounding faces become cutouts. Clean-cut faces and top-side and
        /// table-side faces are left out, and the rest are grouped into sets of joined faces, one
        /// cut per group.
        /// </summary>
        private List<CutInfo> CollectPartContourCutouts(ParsedSheat parsedSheat, List<FaceInfo> facesForCuts)
        {
            var boundaryCuts = new List<CutInfo>();

            try
            {
                if (!facesForCuts.IsNullOrEmptyIList())
                {
                    var cleanCutFaces = CutInfo.FindCleanCutFaces(facesForCuts, parsedSheat.Faces, parsedSheat.BP);
                    var boundaryFaces = facesForCuts.FindAll(x => parsedSheat.BF.AllBoundingFaces.Any(cf => cf.GUID == x.GUID));
                    var facesForCutout = boundaryFaces.FindAll(x => !cleanCutFaces.Any(cf => cf.GUID == x.GUID));
                    facesForCutout = facesForCutout.FindAll(x => !parsedSheat.BF.TopSideFaces.Any(cf => cf.GUID == x.GUID));
                    facesForCutout = facesForCutout.FindAll(x => !parsedSheat.BF.TableSideFaces.Any(cf => cf.GUID == x.GUID));

                    var faceGroupList = FaceInfo.GroupByJoinedFaces(facesForCutout);
                    if (!faceGroupList.IsNullOrEmptyIList())
                    {
                        foreach (var faceGroup in faceGroupList)
                        {
                            CutInfo cut = new CutInfo() { HostSolidData = parsedSheat };
                            cut.CutFaces = faceGroup;
                            var cutPosition = CutInfo.GetCutPosition(cut);
                            // A group whose position works out as None is skipped rather than
                            // added without a position.
                            if (cutPosition == CutPosition.None)
                            {
                                //wrong calc
                                continue;
                            }
                            cut.Position = cutPosition;
                            // Sorting by area ascending and taking the last item picks the largest
                            // bounding face at that position; the result is null when that
                            // position has no faces.
                            cut.MainFace = parsedSheat.BF.GetFacesByPosition(cutPosition)?.OrderBy(x => x.F.Area)?.LastOrDefault();
                            boundaryCuts.Add(cut);
                        }
                    }
                }
            }
            catch
            {
            }

            return boundaryCuts;
        }

        /// <summary>
        /// Splits the clean cut faces in two. Faces whose line of intersection with the table plane
        /// runs parallel to BP.Right become along-side cuts; all others become start or end cuts.
        /// Any exception returns the cuts built so far.
        /// </summary>
        private List<CutInfo> CollectPartContourCuts(ParsedSheat parsedSheat, List<FaceInfo> facesForCuts)
        {
            var boundaryCuts = new List<CutInfo>();
            try
            {
                var cleanCutFaces = CutInfo.FindCleanCutFaces(facesForCuts, parsedSheat.Faces, parsedSheat.BP);
                if (!cleanCutFaces.IsNullOrEmptyIList())
                {
                    var alongsideCutFaces = cleanCutFaces.FindAll(fi => fi.PlaneByCenter.Intersect(parsedSheat.BP.TableSide).Direction.AreEqualInAnyDirection(parsedSheat.BP.Right));
                    if (!alongsideCutFaces.IsNullOrEmptyIList())
                    {
                        // Along-side faces are removed first, so no face produces both an
                        // along-side cut and a start or end cut.
                        cleanCutFaces.RemoveAll(x => alongsideCutFaces.Any(along => along.GUID == x.GUID));
                        alongsideCutFaces.ForEach(fi => boundaryCuts.Add(CreateAlongSideCut(parsedSheat.BP, fi)));
                    }
                    if (!cleanCutFaces.IsNullOrEmptyIList())
                    {
                        cleanCutFaces.ForEach(fi => boundaryCuts.Add(CreateCleanCut(parsedSheat.BP, fi)));
                    }
                }
            }
            catch
            {
            }
            return boundaryCuts;
        }

        private CutInfo CreateAlongSideCut(BoundingPlanes bp, FaceInfo fi)
        {
            // The face normal is projected onto the table plane, so the position is found from its
            // in-plane direction only.
            var aln = VectorUtils.GetVectorOnPlane(fi.N, bp.TableSide);
            var cut = new CutInfo();
            cut.MainFace = fi;
            cut.Position = bp.FindPositionByNormal(aln);
            cut.CutFaces = new List<FaceInfo>() { fi };
            cut.Type = CutType.AlongSideCut;
            return cut;
        }

        /// <summary>
        /// Boundary cut forms an end of the beam
        /// </summary>
        private CutInfo CreateCleanCut(BoundingPlanes bp, FaceInfo fi)
        {
            // The angle is measured in the table plane, around the top normal, from the fence-side
            // normal to the projected face normal. An angle of π/2 is at most π, so the cut
            // becomes StartCut on the Left. An angle of 3π/2 makes it EndCut on the Right. An
            // angle of exactly π counts as a start.
            var fn = VectorUtils.GetVectorOnPlane(fi.N, bp.TableSide);
            var forwardDirToNormalAngle = bp.FenceSide.Normal.AngleOnPlaneTo(fn, bp.TopSide.Normal);
            var cut = new CutInfo();
            cut.MainFace = fi;
            cut.CutFaces = new List<FaceInfo>() { fi };
            if (forwardDirToNormalAngle.IsLessOrEqual(System.Math.PI))
            {
                cut.Type = CutType.StartCut;
                cut.Position = CutPosition.Left;
            }
            else
            {
                cut.Type = CutType.EndCut;
                cut.Position = CutPosition.Right;
            }
            return cut;
        }
        #endregion Borders

        #region Group Overlapped Cuts
        /// <summary>
        /// Groups the cuts greedily by index. Cut j joins cut i's group when both have the same
        /// number of faces, every face of i has a face of j on the same plane, and the segment
        /// between each pair of matching face centres crosses no other face of the part. Only the
        /// first cut of each group is returned, with the others' faces added to its
        /// CutFacesOnSamePlanes. If an exception occurs, the input list is returned unchanged.
        /// </summary>
        private List<CutInfo> ConnectCutsOnSamePlane(ParsedSheat parsedSheat, List<CutInfo> initialCuts)
        {
            try
            {
                var initialCutGroups = new List<List<CutInfo>>();
                // Holds indices already placed in a group. Index i is added before the inner loop,
                // so j never pairs a cut with itself or with an earlier group's member.
                var used = new List<int>();
                for (int i = 0; i < initialCuts.Count; i++)
                {
                    if (used.Any(x => x == i))
                    {
                        continue;
                    }
                    used.Add(i);
                    var cutGroup = new List<CutInfo>() { initialCuts[i] };
                    for (int j = 0; j < initialCuts.Count; j++)
                    {
                        if (used.Any(x => x == j))
                        {
                            continue;
                        }
                        if (initialCuts[i].CutFaces.Count != initialCuts[j].CutFaces.Count)
                        {
                            continue;
                        }
                        if (!initialCuts[i].CutFaces.All(x => initialCuts[j].CutFaces.Any(y => PlaneUtils.IsTheSamePlane(x.PlaneByCenter, y.PlaneByCenter))))
                        {
                            continue;
                        }
                        var overlaps = true;
                        // The loop stops at the first face pair that is blocked, so a single
                        // blocked pair keeps j out of the group.
                        foreach (var fi in initialCuts[i].CutFaces)
                        {
                            var matchingFace = initialCuts[j].CutFaces.Find(x => PlaneUtils.IsTheSamePlane(x.PlaneByCenter, fi.PlaneByCenter));
                            if (matchingFace != null)
                            {
                                var l = LineUtils.NewLineBound(fi.C, matchingFace.C);
                                // The two faces being joined are left out of the test, since the
                                // segment starts and ends on them and would otherwise always count
                                // as crossing.
                                overlaps = !CutParsingHelperUtils.IsIntersectingFaces(l, parsedSheat.Faces.FindAll(x => x.GUID != fi.GUID && x.GUID != matchingFace.GUID));
                            }
                            else
                            {
                                overlaps = false;
                            }
                            if (!overlaps)
                            {
                                break;
                            }
                        }
                        if (!overlaps)
                        {
                            continue;
                        }
                        used.Add(j);
                        cutGroup.Add(initialCuts[j]);
                    }
                    initialCutGroups.Add(cutGroup);
                }

                var res = new List<CutInfo>();
                foreach (var gr in initialCutGroups)
                {
                    for (int i = 1; i < gr.Count; i++)
                    {
                        // For example, a group of three cuts returns the first cut, holding the
                        // AllFaces of the second and third; those two do not appear in the result.
                        gr[0].CutFacesOnSamePlanes.AddRange(gr[i].AllFaces);
                    }
                    res.Add(gr[0]);
                }
                return res;
            }
            catch (Exception)
            {
            }
            return initialCuts;
        }
        #endregion Group Overlapped Cuts

        /// <summary>
        /// Collects the elements hosted by the given element, then adds the solid cutting elements
        /// and the void-cutting instances. Each batch is filtered by UniqueId against what has been
        /// gathered before it.
        /// </summary>
        public static List<Element> GetHostedElements(Element host)
        {
            var hostedElements = ElementInfoCS.GetHostedElements(host, false);
            hostedElements.AddRange(SolidUtilities.GetSolidCuttingElements(host).FindAll(x => !hostedElements.Any(e => e.UniqueId == x.UniqueId)));
            hostedElements.AddRange(SolidUtilities.GetInstanceVoidCuttingElements(host).FindAll(x => !hostedElements.Any(e => e.UniqueId == x.UniqueId)));
            return hostedElements;
        }
    }
}
