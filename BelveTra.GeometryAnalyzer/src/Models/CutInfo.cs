/*
 * Holds the faces that make up one cut on a host element's solid, together with the cut's type and
 * position, and provides static classifiers that decide the cut type from face counts, face kinds
 * (planar or cylindrical) and how the faces sit against bounding planes. Faces are gathered into
 * CutFaces and CutFacesOnSamePlanes, and AllFaces merges the two, removing GUID duplicates. The
 * DefinePosible... classifiers read CutFaces and Position, and most of them depend on
 * CheckIfCutGoesThrough, which maps faces to side positions through
 * HostSolidData.BF.FindCutPositions. So HostSolidData must be set, and Position should be set,
 * before those methods can return anything useful. The clean-cut checks test whether a slightly
 * shifted copy of a face's plane crosses edges of other faces, and most static methods swallow
 * exceptions and fall back to Undifiend, None or false.
 */
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;

namespace BelveTra.GeometryAnalyzer.Models
{
    /// <summary>
    /// Instances are created with the empty constructor and filled field by field; nothing here
    /// checks that MainFace is one of CutFaces or that Position matches the faces.
    /// </summary>
    public class CutInfo
    {
        #region Props
        /// <summary>
        /// Stays Undifiend until a caller assigns a value; the classifier methods below return a
        /// CutType and do not write this field.
        /// </summary>
        public CutType Type = CutType.Undifiend;
        /// <summary>
        /// The classifiers and CheckIfCutGoesThrough branch on this value; with None, the
        /// three-argument CheckIfCutGoesThrough skips both side branches and can only succeed
        /// through the Left/Right fallback.
        /// </summary>
        public CutPosition Position = CutPosition.None;
        /// <summary>
        /// RemoveFaces resets this to the first remaining face of AllFaces, so it can become null
        /// when no faces are left, and MainFacePlane then throws.
        /// </summary>
        public FaceInfo MainFace;
        public List<FaceInfo> UndifiendCutFaces { get; set; } = new List<FaceInfo>();
        /// <summary>
        /// The classifiers count and type-check only this list; faces kept only in
        /// CutFacesOnSamePlanes never affect the face-count rules.
        /// </summary>
        public List<FaceInfo> CutFaces = new List<FaceInfo>();
        /// <summary>
        /// May hold faces that are also in CutFaces; AllFaces drops those repeats by GUID.
        /// </summary>
        public List<FaceInfo> CutFacesOnSamePlanes = new List<FaceInfo>();
        public List<FaceInfo> AddedFacesDuringParse = new List<FaceInfo>();
        #endregion


        #region ParsedDataProps
        /// <summary>
        /// Needed by CheckIfCutGoesThrough (which returns false while it is null) and by
        /// GetCutPosition (whose null dereference is caught and becomes None).
        /// </summary>
        public IParsedElement HostSolidData { get; set; } = null;

        // Property for get All CutFaces and CutFacesOnSamePlanes
        public List<FaceInfo> AllFaces
        {
            // Builds a new list on every read, so changing the returned list never changes the
            // cut, and each read costs a GUID scan per extra face.
            get
            {
                List<FaceInfo> allFaces = new List<FaceInfo>();

                allFaces.AddRange(CutFaces);

                foreach (var cF in CutFacesOnSamePlanes)
                {
                    // Only faces from CutFacesOnSamePlanes are filtered, so repeats inside
                    // CutFaces survive. Example: CutFaces {A,B} and CutFacesOnSamePlanes {B,C,C}
                    // give {A,B,C}.
                    if(allFaces.All(fi => fi.GUID != cF.GUID))
                    {
                        allFaces.Add(cF); 
                    }
                }

                return allFaces;
            }
        }

        // Property for get All CutFaces and CutFacesOnSamePlanes edges
        public List<Edge> AllFacesEdges { get => AllFaces?.SelectMany(fi => fi.EdgesAll)?.ToList(); }

        public Element CuttingElement { get; set; }
        public bool IsDummyCut { get; set; }
        /// <summary>
        /// Dereferences MainFace without a null check, so it throws once RemoveFaces has emptied
        /// the cut.
        /// </summary>
        public Plane MainFacePlane { get => MainFace.P; }
        #endregion
        #region Constructors

        public CutInfo() { }
        #endregion
        #region Override
        public override string ToString()
        {
            // The count comes from AllFaces, so faces shared by both lists are counted once.
            return $"Type - {Type}, Faces count - {AllFaces.Count}";
        }
        #endregion

        #region Pseudo_Methods
        /// <summary>
        /// Faces are matched by GUID, not by reference. A null argument throws inside the try on
        /// the first predicate call and is swallowed before either list changes.
        /// </summary>
        public void RemoveFaces(List<FaceInfo> faces)
        {
            try
            {
                CutFaces?.RemoveAll(cf => faces.Any(fi => fi.GUID == cf.GUID));
                CutFacesOnSamePlanes?.RemoveAll(cf => faces.Any(fi => fi.GUID == cf.GUID));

                // When MainFace is null, MainFace?.GUID is null, so this matches only if some
                // removed face itself has a null GUID.
                if (faces.Any(fi => fi.GUID == MainFace?.GUID))
                {
                    // This runs after the removals, so the new main face cannot be one of the
                    // faces just removed. CutFaces come first in AllFaces, so one of them is
                    // preferred.
                    MainFace = AllFaces.FirstOrDefault();
                }
            }
            catch { }
        }
        /// <summary>
        /// Search Clean Cut Faces on Board Core Planes
        /// </summary>
        /// <param name="facesToSearchIn"></param>
        /// <param name="allGeometryFaces"></param>
        /// <param name="bp"></param>
        /// <returns></returns>
        public static List<FaceInfo> FindCleanCutFaces(List<FaceInfo> facesToSearchIn, List<FaceInfo> allGeometryFaces, BoundingPlanes bp)
        {
            // Stays empty when either list is null or empty, or when anything below throws.
            List<FaceInfo> cleanCutFaces = new List<FaceInfo>();

            try
            {
                if (!facesToSearchIn.IsNullOrEmptyIList() && !allGeometryFaces.IsNullOrEmptyIList())
                {
                    // A face is kept when its PlaneByCenter has a non-null intersection with both
                    // bp.TableSide and bp.TopSide and it passes CheckIfFacePlaneCutIsClean against
                    // every geometry face. Unlike IsCleanCutFace, there is no planar-face test and
                    // no fence-line test here.
                    cleanCutFaces = facesToSearchIn.FindAll(fi => (fi.PlaneByCenter.Intersect(bp.TableSide) != null
                                                    && fi.PlaneByCenter.Intersect(bp.TopSide) != null
                                    && CheckIfFacePlaneCutIsClean(fi, allGeometryFaces)));
                }
            }
            catch { }

            return cleanCutFaces;
        }
        // Methods for Define if Cut Face a End Cut by #Lines intersection with corePlanes.
        public static bool IsCleanCutFace(FaceInfo fI, BoundingPlanes bp, List<FaceInfo> facesAll)
        {
            // Starts true, but every rejecting branch sets false; only a face that passes each
            // gate can reach CheckIfFacePlaneCutIsClean.
            bool isCleanCut = true;

            try
            {
                // Non-planar faces, such as cylindrical ones, are rejected at once.
                if (fI.F is PlanarFace)
                {
                    // A face whose normal is parallel to the Back, Front, Top or Bottom normal
                    // lies parallel to one of those bounding planes and is rejected.
                    if (!(fI.PlaneByCenter.Normal.AreParallel(bp.Back.Normal)  ||
                          fI.PlaneByCenter.Normal.AreParallel(bp.Front.Normal) ||
                          fI.PlaneByCenter.Normal.AreParallel(bp.Top.Normal)   ||
                          fI.PlaneByCenter.Normal.AreParallel(bp.Bottom.Normal)))
                    {
                        // The face plane must cross bp.Back; a null line sends the face to the
                        // false branch.
                        var headingLine = IntersectionUtils.PlanePlaneIntersection(fI.PlaneByCenter, bp.Back);
                        if (headingLine != null)
                        {
                            // Each of the four fence lines is intersected with the face plane, and
                            // a null result means that line has no intersection.
                            var tableFenceL       = IntersectionUtils.CurvePlaneIntersection(bp.TableFenceL, fI.PlaneByCenter, true);
                            var tableFenceOpostL  = IntersectionUtils.CurvePlaneIntersection(bp.TableFenceOpositeL, fI.PlaneByCenter, true);
                            var boardTopFenceL    = IntersectionUtils.CurvePlaneIntersection(bp.BoardTopFenceL, fI.PlaneByCenter, true);
                            var boardTopOpFenceL  = IntersectionUtils.CurvePlaneIntersection(bp.BoardTopOpositeFenceL, fI.PlaneByCenter, true);

                            //Count corePlane-Plane intersection points.
                            //Should be == 4. In case of cut faces parallel to bounding planes etc.
                            // less value.
                            if(!(tableFenceL != null && CurveUtils.IsOnCurveAndNotEndPoint(bp.TableFenceL, tableFenceL, 0.0001)
                                 && tableFenceOpostL != null && CurveUtils.IsOnCurveAndNotEndPoint(bp.TableFenceOpositeL, tableFenceOpostL, 0.0001)
                                 && boardTopFenceL != null && CurveUtils.IsOnCurveAndNotEndPoint(bp.BoardTopFenceL, boardTopFenceL, 0.0001)
                                 && boardTopOpFenceL != null && CurveUtils.IsOnCurveAndNotEndPoint(bp.BoardTopOpositeFenceL, boardTopOpFenceL, 0.0001)))
                            {
                                // The condition above is negated, so this check runs when at least
                                // one of the four fence lines has no hit strictly inside it
                                // (tolerance 0.0001). A plane that crosses all four lines at
                                // interior points goes to the else branch and is marked not clean.
                                isCleanCut = CheckIfFacePlaneCutIsClean(fI, facesAll);
                            }
                            else
                            {
                                isCleanCut = false;
                            }
                        }
                        else
                        {
                            isCleanCut = false;
                        }
                    }
                    else
                    {
                        isCleanCut = false;
                    }
                }
                else
                {
                    isCleanCut = false;
                }
            }
            catch
            {
                // Any exception from the geometry utilities counts as not clean.
                isCleanCut = false;
            }

            return isCleanCut;
        }
        /// <summary>
        /// Returns false once any edge of another face reaches past the test plane. An edge counts
        /// when it crosses the plane away from its endpoints, or when it ends on the plane and a
        /// connected edge of the same face has a point in front of it. Faces with the same GUID, or
        /// coplanar with fI, are skipped.
        /// </summary>
        public static bool CheckIfFacePlaneCutIsClean(FaceInfo fI, List<FaceInfo> facesAll, double planeOffsetInFaceNormalDir = 0.00985)
        {
            bool isCleanCut = true;

            try
            {
                // The test plane is the face plane moved planeOffsetInFaceNormalDir along its
                // normal. Example: origin (0,0,0) and normal (1,0,0) give the plane x = 0.00985,
                // so only geometry reaching at least that far on the normal side can trip the
                // test.
                var fiPlane = PlaneUtils.NewPlane(fI.PlaneByCenter.Normal, fI.PlaneByCenter.Origin + fI.PlaneByCenter.Normal * planeOffsetInFaceNormalDir);
                foreach (var f in facesAll)
                {
                    if(fI.GUID != f.GUID)
                    {
                        // Faces that IsTheSamePlane reports as coplanar through their P members
                        // are ignored entirely, edges included.
                        if (PlaneUtils.IsTheSamePlane(fI.P, f.P))
                            continue;

                        foreach (var e in f.EdgesAll)
                        {
                            var inters = IntersectionUtils.CurvePlaneIntersection(e.AsCurve(), fiPlane, false);
                            if(inters != null)
                            {
                                var ep0 = CurveUtils.GetEndPoint(e.AsCurve(), 0);
                                var ep1 = CurveUtils.GetEndPoint(e.AsCurve(), 1);

                                // Edges lying in the test plane within 0.001 are skipped, because
                                // their intersection point is not a single crossing.
                                if(!PlaneUtils.LineLiesOnThePlane(fiPlane, e.AsCurve(), 0.001))
                                {
                                    // An intersection away from both endpoints (tolerance 0.0001)
                                    // means the edge passes through the test plane. The break
                                    // leaves the edge loop, and the check at the end of the face
                                    // loop then leaves that loop too.
                                    if (!ep0.IsTwoPointsEqualByDoubleComparison(inters, 0.0001) && !ep1.IsTwoPointsEqualByDoubleComparison(inters, 0.0001))
                                    {
                                        // Cut Face was Cleared by P-L intersection
                                        isCleanCut = false;
                                        break;
                                    }
                                    else
                                    {
                                        if (ep0.IsTwoPointsEqualByDoubleComparison(inters, 0.0001) || ep1.IsTwoPointsEqualByDoubleComparison(inters, 0.0001))
                                        {
                                            // When the intersection matches ep0 that endpoint is
                                            // used; otherwise ep1.
                                            XYZ endPoint = ep0.IsTwoPointsEqualByDoubleComparison(inters, 0.0001) ? ep0 : ep1;
                                            // Looks only among the edges of the same face f for
                                            // curves that share this endpoint.
                                            var connectedCurves = f.EdgesAll.GetEdgesAsCurves().GetConnectedCurveOnEndPoint(e.AsCurve(), endPoint);
                                            if(!connectedCurves.IsNullOrEmptyIList())
                                            {
                                                foreach(var connectedCurve in connectedCurves)
                                                {
                                                    // Connected curves lying in the plane (tolerance
                                                    // 0.017) are ignored. Example: with the test plane x
                                                    // = 0.00985 and normal +x, a connected curve running
                                                    // to (0.5,0,0) has a point in front and fails the
                                                    // cut, while one running to (-0.5,0,0) does not.
                                                    if(!PlaneUtils.IsCurveOnPlane(fiPlane, connectedCurve, 0.017))
                                                    {
                                                        var connectedCurvePoints = connectedCurve.GetCurvePoints(true, false);
                                                        if(connectedCurvePoints.Any(p => PlaneUtils.IsPointInFrontOfPlaneByNormal(p, fiPlane, true, 0.017)))
                                                        {
                                                            isCleanCut = false;
                                                            break;
                                                        }
                                                    }
                                                }

                                                // Carries the break out of the connected-curve loop
                                                // and into the edge loop.
                                                if(!isCleanCut)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Stops scanning the remaining faces once one edge has disqualified the
                        // cut.
                        if(!isCleanCut)
                        {
                            break;
                        }
                    }
                }
            }
            catch { isCleanCut = false; }

            // Also true when facesAll holds nothing but fI or is empty; a null facesAll throws in
            // the foreach and becomes false.
            return isCleanCut;
        }

        /// <summary>
        /// True only for a clean cut face whose plane meets both bp.TableSide and bp.FenceSide in
        /// lines that intersect each other; every other case falls through to false.
        /// </summary>
        public static bool IsCutFaceIsEndCut(FaceInfo fI, BoundingPlanes bp, List<FaceInfo> facesAll)
        {
            if (IsCleanCutFace(fI, bp, facesAll))
            {
                // Builds its own plane from fI.N and fI.C instead of using PlaneByCenter, as
                // IsCleanCutFace does.
                Plane cutPlane = PlaneUtils.NewPlane(fI.N, fI.C);

                Plane tSPl = bp.TableSide;
                Line tSF = IntersectionUtils.PlanePlaneIntersection(cutPlane, tSPl);

                if (tSF != null)
                {
                    Plane fSPl = bp.FenceSide;
                    Line fSF = IntersectionUtils.PlanePlaneIntersection(cutPlane, fSPl);

                    if (fSF != null)
                    {
                        // A null point from GetLinesIntersectionPoint means the two trace lines do
                        // not meet, so the method returns false.
                        if (tSF.GetLinesIntersectionPoint(fSF) != null)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        //Only for planar cut faces
        public static CutType DefinePosibleLapOrBirdCutTypeByFaces(IParsedBeam BeamData, CutInfo cut)
        {
            CutType computedCutType = CutType.Undifiend;

            try
            {
                // Gate: every cut face must be planar, there must be 2, 3 or 5 faces, and the
                // position must be one of the four long sides. Otherwise the result stays
                // Undifiend, even when the cut goes through.
                if (cut.CutFaces.All(x => x.F is PlanarFace) && (cut.CutFaces.Count == 2 || cut.CutFaces.Count == 3 || cut.CutFaces.Count == 5)
                    && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide))
                {
                    //#1 Side Cut
                    if (CheckIfCutGoesThrough(cut))
                    {
                        //We need to check if cut planar face existence.
                        //Bir's mouth cut should not have cut planar face.
                        if (cut.CutFaces.Count == 2 && !IsAnyCutFaceParallelToCutPosition(BeamData, cut))
                        {
                            // Cut has 2 faces (1 planar 1 on Topside) and it ends on Topside. It's Bird's mouth cut
                            // Lap cut should have cut face. BirdsMouth not.
                            computedCutType = CutType.BirdsMouth;
                        }
                        else
                        {
                            // Cut has 3 faces (2 planar 1 on Topside) and it ends on the Side. It's Lap cut
                            computedCutType = CutType.SeatCut;
                        }
                    }
                }
            }
            catch 
            {
                // Covers a null cut, a null HostSolidData reached through BF, and failures in
                // FindCutPositions.
                computedCutType = CutType.Undifiend;
            }

            return computedCutType;
        }

        /// <summary>
        /// Compares normals, not plane positions. It first checks against the bounding plane for
        /// the cut's position, then against the faces BF.GetFacesByPosition returns for that
        /// position. Example: two faces, one whose normal equals the position plane's normal,
        /// return true at the first test.
        /// </summary>
        public static bool IsAnyCutFaceParallelToCutPosition(IParsedElement BeamData, CutInfo cut)
        {
            // Check if the face has parallel face on cut side
            // If we dont find any then we check the faces found on the cut position.
            try
            {
                CutPosition cutPosition = cut.Position;
                // GetBoundingPlaneByPosition on BeamData.BP supplies the reference normal; an
                // exception here lands in the empty catch and gives false.
                var cutPositionPlane = BeamData.BP.GetBoundingPlaneByPosition(cutPosition);

                if (cut.CutFaces.Any(cf => cutPositionPlane.Normal.IsAlmostEqualTo(cf.N)))
                {
                    return true;
                }
                else
                {
                    // Fallback, used only when no cut face matched the bounding-plane normal; a
                    // null or empty list leaves the method returning false.
                    List<FaceInfo> cutPosFaces = BeamData.BF.GetFacesByPosition(cutPosition);

                    if (!cutPosFaces.IsNullOrEmptyIList())
                    {
                        return cut.CutFaces.Any(cf => cutPosFaces.Any(cpf => cpf.N.IsAlmostEqualTo(cf.N)));
                    }
                }
            }
            catch
            {

            }
            return false;// Returns False if neither method verifies Cut Face plane normal is equal to Cut Position plane normal
        }

        // Mortise & Tenon Cut Recognition
        public CutType DefinePosibleOpeningCutTypeByFaces() => DefinePosibleOpeningCutTypeByFaces(this);

        /// <summary>
        /// The path depends on whether FaceInfo.IsClosedLoopOnMainFace reports a closed loop of
        /// CutFaces on MainFace. With a closed loop, the type comes from the face count and the
        /// cylindrical/planar mix. Without one, only a three-face planar cut that goes through and
        /// has perpendicular neighbours is recognised.
        /// </summary>
        public static CutType DefinePosibleOpeningCutTypeByFaces(CutInfo cut)
        {
            CutType computedCutType = CutType.Undifiend;
            List<Edge> lines;
            try
            {
                lines = null;
                bool isClosedLoopOnMainFace = FaceInfo.IsClosedLoopOnMainFace(cut.MainFace, cut.CutFaces, ref lines);

                if (isClosedLoopOnMainFace)
                {
                    // The rules are tested in order. Example: 3 faces with 2 cylindrical give
                    // RoundOpening whatever the third face is, while 4 faces with 2 cylindrical
                    // and 2 planar fail this rule and reach the Mortise rule.
                    if ((cut.CutFaces.Count == 2 && cut.CutFaces.All(x => x.F is CylindricalFace))
                        || (cut.CutFaces.Count == 3 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 2))
                    {
                        // Round Opening
                        computedCutType = CutType.RoundOpening;
                    }
                    else if ((cut.CutFaces.Count == 4 && cut.CutFaces.All(x => x.F is PlanarFace)) || cut.CutFaces.Count == 5 && cut.CutFaces.All(x => x.F is PlanarFace))
                    {
                        // Rectangular Opening
                        computedCutType = CutType.RectangularOpening;
                    }
                    else if ((cut.CutFaces.Count == 4 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 2 && cut.CutFaces.Count(x => x.F is PlanarFace) == 2) 
                            || (cut.CutFaces.Count == 5 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 2 && cut.CutFaces.Count(x => x.F is PlanarFace) == 3))
                    {
                        // Mortise Cut
                        computedCutType = CutType.Mortise;
                    }
                    else if ((cut.CutFaces.Count == 8 && cut.CutFaces.Count(x => x.F is PlanarFace) == 8)
                            || (cut.CutFaces.Count == 8 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 4 && cut.CutFaces.Count(x => x.F is PlanarFace) == 4)
                            || (cut.CutFaces.Count == 9 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 4 && cut.CutFaces.Count(x => x.F is PlanarFace) == 5))
                    {
                        // Reached for 8 all-planar faces, for 8 faces split 4 cylindrical and 4
                        // planar, or for 9 faces with 4 cylindrical and 5 planar; any other count
                        // leaves Undifiend.
                        computedCutType = CutType.MortiseRadius;
                    }
                }
                else
                {
                    // An open cut needs exactly 3 planar faces, must pass CheckIfCutGoesThrough
                    // (which needs HostSolidData) and must have perpendicular connected faces.
                    if (cut.CutFaces.Count == 3 && cut.CutFaces.Count(x => x.F is PlanarFace) == 3 && CheckIfCutGoesThrough(cut) && FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces))
                    {
                        computedCutType = CutType.RectangularOpening;
                    }
                }

            }
            catch
            {
                // A null MainFace or CutFaces that makes the helpers throw ends here as Undifiend.
                computedCutType = CutType.Undifiend;
            }

            return computedCutType;
        }

        // For lap Cuts with Cut Face and None closed loop on faces
        public static CutType DefinePosibleHousingCutTypeByFaces(CutInfo cut)
        {
            CutType computedCutType = CutType.Undifiend;

            try
            {
                // The same side-position gate as the lap/bird classifier, but limited to 3 or 4
                // planar faces.
                if (cut.CutFaces.All(x => x.F is PlanarFace) 
                   && (cut.CutFaces.Count == 3 || cut.CutFaces.Count == 4)
                    && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide))
                {
                    //Check if cut goes through if not.
                    //Should be all faces perpendiculr
                    if (!CheckIfCutGoesThrough(cut) && FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces))
                    {
                        // The opposite of the lap/bird rule: a housing must not go through, and
                        // its connected faces must be perpendicular to each other.
                        computedCutType = CutType.Housing;
                    }
                }
            }
            catch
            {
                computedCutType = CutType.Undifiend;
            }
            return computedCutType;
        }

        /// <summary>
        /// Check if the cut and it's faces goes through the element(cuts all sides, like end cut)
        /// </summary>
        /// <param name="cut"></param>
        /// <param name="ifAllSidesThenFalse"></param>
        /// <returns></returns>
        public static bool CheckIfCutGoesThrough(CutInfo cut, bool ifAllSidesThenFalse = false)
        {
            //Method checks cut for being ending cut (cut goes through element with one of it's faces)
            if (cut != null && cut.HostSolidData != null)
            {
                // Uses AllFaces, so same-plane faces count toward the sides touched; the ref
                // overload below uses CutFaces only.
                List<CutPosition> allSides = cut.HostSolidData.BF.FindCutPositions(cut.AllFaces);
                // With the flag set, a cut that touches all four long sides is reported as not
                // going through.
                if (ifAllSidesThenFalse && allSides.Any(x => x == CutPosition.TopSide) &&
                        allSides.Any(x => x == CutPosition.TableSide) && allSides.Any(x => x == CutPosition.FenceOpSide) &&
                        allSides.Any(x => x == CutPosition.FenceSide))
                {
                    return false;
                }

                // Works on a copy, so cut.Position is left unchanged and any recalculated position
                // is thrown away.
                CutPosition cutPos = cut.Position;
                return CheckIfCutGoesThrough(cut, allSides, ref cutPos, false);
            }

            return false;
        }

        /// <summary>
        /// Works for planar Cuts (no checking in CutData)
        /// </summary>
        /// <param name="cut"></param>
        /// <param name="recalculatedPosition"></param>
        /// <returns></returns>
        public static bool CheckIfCutGoesThrough(CutInfo cut, ref CutPosition recalculatedPosition)
        {
            //Method checks cut for being ending cut (cut goes through element with one of it's faces)
            if (cut != null && cut.HostSolidData != null)
            {
                // Uses only CutFaces, unlike the overload above.
                List<CutPosition> allSides = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                // Reset first, so the caller always gets cut.Position or its recalculated value,
                // never the value it passed in.
                recalculatedPosition = cut.Position;
                return CheckIfCutGoesThrough(cut, allSides, ref recalculatedPosition, false);
            }

            return false;
        }

        /// <summary>
        /// Decides whether the faces touch the side pair across from the cut's side, then tries the
        /// same side pair. Example: Position FenceSide with sides {FenceSide, FenceOpSide,
        /// TableSide} is not through on the first test, passes the second, and currentCutPos
        /// becomes TableSide.
        /// </summary>
        public static bool CheckIfCutGoesThrough(CutInfo cut, List<CutPosition> allSides, ref CutPosition currentCutPos, bool checkIfAllSidesContainCurrentPos = false)
        {
            //Method checks cut for being ending cut (cut goes through element with one of it's faces)

            bool isEndCut = false;

            try
            {
                // On a fence side, the cut goes through when its faces reach both TopSide and
                // TableSide.
                if (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide)
                {
                    //Check if cut was really on FenceSide
                    isEndCut = (allSides.Any(x => x == CutPosition.TopSide) && allSides.Any(x => x == CutPosition.TableSide));

                    if (!isEndCut)
                    {
                        isEndCut = (allSides.Any(x => x == CutPosition.FenceOpSide) && allSides.Any(x => x == CutPosition.FenceSide));

                        // Here currentCutPos is rewritten even when isEndCut is false. Example:
                        // sides {FenceSide, TableSide} give false with TableSide.
                        if (allSides.Any(x => x == CutPosition.TableSide))
                        {
                            currentCutPos = CutPosition.TableSide;
                        }
                        else if (allSides.Any(x => x == CutPosition.TopSide))
                        {
                            currentCutPos = CutPosition.TopSide;
                        }
                    }
                    else
                    {
                        // Every call in this class passes false, so this re-pick never runs from
                        // here.
                        if (checkIfAllSidesContainCurrentPos)
                        {
                            CutPosition cP = currentCutPos;
                            if (!allSides.Any(s => s == cP))
                            {
                                if (allSides.Any(x => x == CutPosition.FenceOpSide))
                                {
                                    currentCutPos = CutPosition.FenceOpSide;
                                }
                                else if (allSides.Any(x => x == CutPosition.FenceSide))
                                {
                                    currentCutPos = CutPosition.FenceSide;
                                }
                            }
                        }
                    }
                }
                else if (cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
                {
                    //Check if cut was really on TableSide
                    isEndCut = (allSides.Any(x => x == CutPosition.FenceOpSide) && allSides.Any(x => x == CutPosition.FenceSide));

                    if (!isEndCut)
                    {
                        isEndCut = (allSides.Any(x => x == CutPosition.TableSide) && allSides.Any(x => x == CutPosition.TopSide));

                        // Unlike the fence branch, the position is moved to a fence side only when
                        // this second test passes.
                        if (isEndCut)
                        {
                            if (allSides.Any(x => x == CutPosition.FenceOpSide))
                            {
                                currentCutPos = CutPosition.FenceOpSide;
                            }
                            else if (allSides.Any(x => x == CutPosition.FenceSide))
                            {
                                currentCutPos = CutPosition.FenceSide;
                            }
                        }
                    }
                }

                // A fallback for faces mapped to both Left and Right, reached only when nothing
                // above proved a through cut. At least one other side must also be present.
                if (!isEndCut && cut.HostSolidData != null && (allSides.Any(x => x == CutPosition.Left) && allSides.Any(x => x == CutPosition.Right)))
                {
                    //We need parced Data to confirm this, because axis may be not aligned with Width and Depth
                    // In this case Left and right sides are undefined

                    //So now we have all sides as left right and we can search if any is not left and not right - this side is cut position.
                    if (allSides.Any(x => x != CutPosition.Left && x != CutPosition.Right))
                    {
                        //Find All Lines that created by connections between two faces (this lines laying on the face(TopSide Or TableSide)
                        var facesLines = FaceInfo.FindAllConectionEdges(cut.AllFaces);
                        // With no connection edges the fallback stops and isEndCut stays false.
                        if (!facesLines.IsNullOrEmptyIList())
                        {
                            var linesAsCurves = facesLines.AsCurves();

                            foreach (Curve cl in linesAsCurves)
                            {
                                // The curve is cloned before MakeUnbound, so extending it to an
                                // infinite line leaves the connection edge unchanged.
                                Curve c1 = cl.Clone();
                                c1.MakeUnbound();

                                // An extended connection line that crosses any host face away from
                                // its edges makes the method return false directly.
                                if (BelveTra.GeometryAnalyzer.GeometryParsers.Cuts.CutParsingHelperUtils.IsLineIntersectingAnyFaceNotOnEdge(c1, cut.HostSolidData.Faces))
                                {
                                    // Lines  intersect faces - so - faces not overlap at the Side(Left Or Right)
                                    return false;
                                }
                            }

                            // All faces overlap all from one side (Left Or Right)
                            isEndCut = true;
                        }
                    }
                }
            }
            catch { }

            // When an exception occurs, the value set before it is returned.
            return isEndCut;
        }
        #endregion
        #region Static_Methods
        /// <summary>
        /// Method for getting opposite position for the cutPosition
        /// </summary>
        /// <param name="cutPosition"></param>
        /// <returns></returns>
        public static CutPosition GetOpositePosition(CutPosition cutPosition)
        {
            // Swaps each side with the one facing it; None and any other value come back
            // unchanged.
            switch (cutPosition)
            {
                case CutPosition.Left:
                    {
                        return CutPosition.Right;
                    }
                case CutPosition.Right:
                    {
                        return CutPosition.Left;
                    }
                case CutPosition.FenceSide:
                    {
                        return CutPosition.FenceOpSide;
                    }
                case CutPosition.FenceOpSide:
                    {
                        return CutPosition.FenceSide;
                    }
                case CutPosition.TopSide:
                    {
                        return CutPosition.TableSide;
                    }
                case CutPosition.TableSide:
                    {
                        return CutPosition.TopSide;
                    }
            }

            return cutPosition;
        }

        /// <summary>
        /// Method For Getting Left Position by cutPosition (by orientation of cutPosition)
        /// </summary>
        /// <param name="cutPosition"></param>
        /// <returns></returns>
        public static CutPosition GetLeftCutPosition(CutPosition cutPosition)
        {
            // Maps the four long sides in a cycle: FenceSide, TableSide, FenceOpSide, TopSide,
            // then back to FenceSide, so applying it four times returns the input. Left, Right and
            // None come back unchanged.
            switch (cutPosition)
            {
                case CutPosition.FenceSide:
                    {
                        return CutPosition.TableSide;
                    }
                case CutPosition.FenceOpSide:
                    {
                        return CutPosition.TopSide;
                    }
                case CutPosition.TopSide:
                    {
                        return CutPosition.FenceSide;
                    }
                case CutPosition.TableSide:
                    {
                        return CutPosition.FenceOpSide;
                    }
            }
            return cutPosition;
        }

        /// <summary>
        /// Helper Method for group cut faces by normals and then we can create CutInfo objects and add them to the element info.
        /// </summary>
        /// <param name="cut"></param>
        /// <returns></returns>
        public static List<List<FaceInfo>> GroupCutFacesByNormal(CutInfo cut)
        {
            // A null cut gives a null list, which the overload below turns into an empty result.
            return GroupCutFacesByNormal(cut?.CutFaces);
        }

        /// <summary>
        /// Helper Method for group cut faces by normals and then we can create CutInfo objects and add them to the element info.
        /// </summary>
        /// <param name="cutFaces"></param>
        /// <returns></returns>
        public static List<List<FaceInfo>> GroupCutFacesByNormal(List<FaceInfo> cutFaces)
        {
            // A greedy grouping: each face not yet placed starts a group, and later unplaced faces
            // whose normal matches the seed's in either direction (tolerance 0.0001) join it.
            // Faces are compared to the seed only. Example: normals A(0,0,1), B(1,0,0), C(0,0,-1)
            // give [[A,C],[B]].
            List<List<FaceInfo>> groupedFaces = new List<List<FaceInfo>>();

            if (cutFaces != null)
            {
                List<string> addedFaceGuids = new List<string>();

                foreach (var cF in cutFaces)
                {
                    // A repeated GUID is skipped, so a face listed twice lands in one group only.
                    if (!addedFaceGuids.Any(x => x == cF.GUID))
                    {
                        addedFaceGuids.Add(cF.GUID);
                        List<FaceInfo> groupedFacesByNormal = new List<FaceInfo>() { cF };

                        foreach (var cF1 in cutFaces)
                        {
                            if (!addedFaceGuids.Any(x => x == cF1.GUID))
                                if (cF.N.IsVectorsEqualAnySideByPointCompare(cF1.N, 0.0001))
                                {
                                    addedFaceGuids.Add(cF1.GUID);
                                    groupedFacesByNormal.Add(cF1);
                                }
                        }

                        groupedFaces.Add(groupedFacesByNormal);
                    }
                }
            }

            return groupedFaces;
        }

        /// <summary>
        /// Picks one side out of those the faces touch. Several sides resolve through a fixed rule
        /// table. Null HostSolidData, an exception, an empty list or an unmatched mix such as
        /// {TopSide, Left} give None.
        /// </summary>
        public static CutPosition GetCutPosition(CutInfo cut)
        {
            try
            {
                List<CutPosition> cutSides = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);

                if (!cutSides.IsNullOrEmptyIList())
                {
                    // When every face maps to the same side, that side is the answer.
                    if (cutSides.All(cs => cs == cutSides.FirstOrDefault()))
                    {
                        return cutSides.FirstOrDefault();
                    }
                    else
                    {
                        //Create Tuple of Cut Positions and Corresponding Planes
                        List<Tuple<CutPosition, Plane>> cutPositionsAndPlanes = new List<Tuple<CutPosition, Plane>>();

                        foreach (var cs in cutSides)
                        {
                            cutPositionsAndPlanes.Add(Tuple.Create(cs, cut.HostSolidData.BP.GetBoundingPlaneByPosition(cs)));
                        }

                        //All cut side planes are on the same plane
                        if (cutPositionsAndPlanes.All(cp => cp.Item2.Normal.AreEqualInAnyDirection(cutPositionsAndPlanes[0].Item2.Normal, 0.0001)))
                        {
                            return cutSides.FirstOrDefault();
                        }
                        else if (cutSides.Any(x => x == CutPosition.TableSide) && cutSides.Any(x => x == CutPosition.TopSide) && cutSides.Any(x => x == CutPosition.FenceSide))
                        {
                            //Fench side is a main cut position
                            return CutPosition.FenceSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.TableSide) && cutSides.Any(x => x == CutPosition.TopSide) && cutSides.Any(x => x == CutPosition.FenceOpSide))
                        {
                            return CutPosition.FenceOpSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceSide) && cutSides.Any(x => x == CutPosition.FenceOpSide) && cutSides.Any(x => x == CutPosition.TopSide))
                        {
                            return CutPosition.TopSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceSide) && cutSides.Any(x => x == CutPosition.FenceOpSide) && cutSides.Any(x => x == CutPosition.TableSide))
                        {
                            return CutPosition.TableSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.TableSide) && cutSides.Any(x => x == CutPosition.TopSide) && cutSides.Any(x => x == CutPosition.Left))
                        {
                            return CutPosition.TopSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.TableSide) && cutSides.Any(x => x == CutPosition.TopSide) && cutSides.Any(x => x == CutPosition.Right))
                        {
                            return CutPosition.TopSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceSide) && cutSides.Any(x => x == CutPosition.FenceOpSide) && cutSides.Any(x => x == CutPosition.Left))
                        {
                            return CutPosition.FenceSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceSide) && cutSides.Any(x => x == CutPosition.FenceOpSide) && cutSides.Any(x => x == CutPosition.Right))
                        {
                            return CutPosition.FenceSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceSide) && cutSides.Any(x => x == CutPosition.TableSide))
                        {
                            return CutPosition.TableSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceOpSide) && cutSides.Any(x => x == CutPosition.TableSide))
                        {
                            return CutPosition.TableSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceSide) && cutSides.Any(x => x == CutPosition.TopSide))
                        {
                            return CutPosition.TopSide;
                        }
                        else if (cutSides.Any(x => x == CutPosition.FenceOpSide) && cutSides.Any(x => x == CutPosition.TopSide))
                        {
                            return CutPosition.TopSide;
                        }
                    }
                }
            }
            catch { }

            // Also reached when none of the rules above matches the mix of sides.
            return CutPosition.None;
        }
        #endregion
    }
}
