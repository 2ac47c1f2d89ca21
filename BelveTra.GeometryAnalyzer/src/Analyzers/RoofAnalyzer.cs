/*
 * Builds roof-edge beam models from the faces of a host and places framing family instances for
 * them in the Revit document. The two Analyze methods gather contour curves from either the
 * selected face or every face on the host's layer. Those curves are deduplicated and, when TLinked
 * is set, moved by its inverse. AnalyzeProfileEdges then joins the curves and looks up the faces
 * sharing each edge. Each edge with two usable faces becomes a RoofBeamM whose top angles come
 * from CalculateTopAngles and, for hip and valley rafters, whose end angles come from
 * CalculateEndAngles. InserBeamTest picks a family symbol for each beam, inserts it, and passes it
 * to ApplyBeamParameters, which writes the computed angles into instance parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.Utilities;
using BelveTra.Repository;
using System.Xml.Serialization;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public class RoofAnalyzer
    {
        /// <summary>
        /// Supplies the selected face, all faces, the layer, TLinked and the document; most methods
        /// dereference it without a null check, so it must be set before any analysis runs.
        /// </summary>
        public HostM HostModel { get; set; }
        public List<HostM> ConnectedHostModels { get; set; }
        /// <summary>
        /// Returns null while HostModel is null, so anything reaching DocH.Doc needs a host.
        /// </summary>
        private DocumentContainer DocH
        {
            get
            {
                if (HostModel != null)
                    return HostModel.DocH;

                return null;
            }
        }
        /// <summary>
        /// Skipped by XML serialization; the constructor overwrites the initializer with its
        /// argument, which is null when the caller omits it.
        /// </summary>
        [XmlIgnore] public List<object> SelectedHostInUiWhichLeadedToFormingThisObject = new List<object>();

        /// <summary>
        /// Filled only by AnalyzeProfileEdges; this class only adds to it, so analysing twice on
        /// one instance appends a second set of beams.
        /// </summary>
        public List<RoofBeamM> RoofEdgeBeams = new List<RoofBeamM>();
        public RoofAnalyzer(HostM hostM, List<object> selectedHostInUiWhichLeadedToFormingThisObject = null)
        {
            HostModel = hostM;
            SelectedHostInUiWhichLeadedToFormingThisObject = selectedHostInUiWhichLeadedToFormingThisObject;
        }

        /// <summary>
        /// Проанализировать выбранную грань для создания смещений.
        /// </summary>
        public bool AnalyzeSelectedFaceForBeamTypes()
        {
            // Returns true as soon as a non-empty profile was collected, even when no beam
            // resulted; beams are inserted right away, and any exception makes the result false.
            try
            {
                var hostFace = HostModel.SelectedFace;
                List<Curve> profile = CollectProfileCurvesFromHostFaces(new List<HostFaceM>() { hostFace });
                if (!CollectionUtils.IsNullOrEmptyIList(profile))
                {
                    AnalyzeProfileEdges(profile);
                    if (!CollectionUtils.IsNullOrEmptyIList(RoofEdgeBeams))
                    {
                        // Candidate symbols are line-based, not generic models, and sorted by
                        // name, so the first name-filtered match in InserBeamTest is the
                        // alphabetically first one.
                        var beamTypes = BeamUtils.GetValidBeamTypes(DocH.Doc,
                            allowGenericModel: false,
                            onlyLineBased: true,
                            orderByName: true);

                        // Each beam is inserted on its own; a failure inside InserBeamTest is
                        // caught there and does not stop the others.
                        RoofEdgeBeams.ForEach(x => InserBeamTest(x, beamTypes));
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }


        /// <summary>
        /// Проанализировать все грани по типу выбранной для создания для них смещений.
        /// </summary>
        public bool AnalyzeLayerFacesForBeamTypes()
        {
            try
            {
                // Takes every host face whose Layer equals the host's layer; unlike the
                // selected-face variant this only analyses, so InsertRoofBeamsTest must be called
                // afterwards to place beams.
                var lFaces = HostModel.HostAllFaces.FindAll(x => x.Layer == HostModel.Layer);
                var profiles = CollectProfileCurvesFromHostFaces(lFaces);
                if (!CollectionUtils.IsNullOrEmptyIList(profiles))
                {
                    AnalyzeProfileEdges(profiles);
                    return true;
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Places beams for whatever RoofEdgeBeams already holds, so it belongs after
        /// AnalyzeLayerFacesForBeamTypes; with an empty list it does nothing.
        /// </summary>
        public void InsertRoofBeamsTest()
        {
            if (!CollectionUtils.IsNullOrEmptyIList(RoofEdgeBeams))
            {

                var beamTypes = BeamUtils.GetValidBeamTypes(DocH.Doc,
                    allowGenericModel: false,
                    onlyLineBased: true,
                    orderByName: true);

                RoofEdgeBeams.ForEach(x => InserBeamTest(x, beamTypes));
            }
        }
        // Проанализировать рёбра.
        private void AnalyzeProfileEdges(List<Curve> profileEdges)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(profileEdges))
            {
                // Joins the collected curves and drops redundant ones, so an edge split across
                // several faces' contours is analysed as one curve.
                var profiles = CurveArrayUtils.ConnectAndRemoveRedundantLines(profileEdges.Select(x => x).ToList());
                foreach (Curve c in profiles)
                {
                    // An edge found on a single face is a boundary of the whole surface and cannot
                    // become a beam, hence the count check below.
                    List<HostFaceM> hfs = HostModel.FindFacesByEdgeCurveInFace(c);

                    if (!CollectionUtils.IsNullOrEmptyIList(hfs) && hfs.Count > 1)
                    {
                        var beam = AnalyzeEdgeForRoofBeam(c, hfs);
                        if (beam != null)
                        {
                            RoofEdgeBeams.Add(beam);
                        }
                    }
                }

                if (!CollectionUtils.IsNullOrEmptyIList(RoofEdgeBeams))
                {
                    // End angles are recalculated only after the loop, because each beam needs the
                    // complete list of other beams to compare against.
                    RoofEdgeBeams.ForEach(x => x.RecalculateEndAnglesInRegardWithOtherBeams(RoofEdgeBeams, DocH.Doc));
                }
            }
        }

        /// <summary>
        /// Проанализировать ребро грани на полные данные для построения смещения - коннекция грани, профиля, тип смещения, углы сторон и концов.
        /// </summary>
        public RoofBeamM AnalyzeEdgeForRoofBeam(Curve c, List<HostFaceM> connectedFaces)
        {
            // With more than two faces on an edge, only the first face for each distinct FaceI.N
            // is kept. For example, three faces where two share FaceI.N reduce to two. If all
            // three share it, one face remains, indexing the second face fails inside
            // CalculateTopAngles's catch, and null is returned.
            if (connectedFaces.Count > 2)
            {
                var filteredFaces = new List<HostFaceM>();
                foreach (var f in connectedFaces)
                {
                    if (!filteredFaces.Any(x => x.FaceI.N.IsAlmostEqualTo(f.FaceI.N)))
                    {
                        filteredFaces.Add(f);
                    }
                }
                connectedFaces = filteredFaces;
            } 


            double rlta = 0;
            double lta = 0;
            double rta = 0;
            HostFaceM leftF = null;
            HostFaceM rightF = null;
            
            // Outputs stay at zero and null when the geometry cannot be resolved; the null faces
            // are what the check below keys on.
            CalculateTopAngles(c, connectedFaces,
                out rlta, out lta, out rta, out leftF, out rightF);


            if (leftF != null && rightF != null)
            {
                RoofBeamM newOne = new RoofBeamM();
                // LC is the edge reoriented along the positive direction from VectorUtils, so
                // later start and end points follow that direction rather than the original
                // curve's.
                newOne.LC = CurveUtils.MakeCurveGoDirection(c,
                    VectorUtils.GetVectorOfCurveByToPositiveDirection(c));
                newOne.TLinked = HostModel.TLinked;
                newOne.LeftFace = leftF;
                newOne.RightFace = rightF;

                //// Поставить углы из вычислений.
                newOne.BeamInfo.SlopeAngle =
                    AngleUtils.SlopeAngle(VectorUtils.GetVectorOfCurveByToPositiveDirection(c));
                newOne.BeamInfo.RLTA = rlta;
                newOne.BeamInfo.LTA = lta;
                newOne.BeamInfo.RTA = rta;


                // DefineBeamType must run before the type test and before
                // RecalculateTopAnglesByBeamType, both of which depend on RoofbeamType.
                newOne.DefineBeamType();
                if (newOne.RoofbeamType == RoofBeamType.HipRafter || newOne.RoofbeamType == RoofBeamType.ValleyRafter)
                {
                    CalculateEndAngles(newOne);
                }

                newOne.RecalculateTopAnglesByBeamType();


                return newOne;
            }
            return null;
        }




        /// <summary>
        /// Measures the faces' directions around the edge at its midpoint. Each face's direction
        /// comes from GetVectorToFaceInsideFromPointAndLine, using the midpoint of that face's copy
        /// of the edge and the face plane's line in the cross plane. vZ is the vertical, projected
        /// into the cross plane, as a reference.
        /// </summary>
        private void CalculateTopAngles(Curve c, List<HostFaceM> connectedFaces, out double rlta, out double lta, out double rta,
            out HostFaceM leftF, out HostFaceM rightF)
        {
            // Resetting every output first means an exception anywhere below leaves zeros and null
            // faces, which AnalyzeEdgeForRoofBeam reads as no beam.
            rlta = 0;
            lta = 0;
            rta = 0;
            leftF = null;
            rightF = null;
            try
            {
                var middlePoint = CurveUtils.GetMiddlePointOfCurve(c);
                var cv = VectorUtils.GetVectorOfCurveByToPositiveDirection(c);

                var pleft = PlaneUtils.NewPlane(cv, middlePoint);
                // Projects a point ten units above the midpoint onto the cross plane; the
                // resulting vector from the midpoint is the upward reference used for lta and rta.
                XYZ vZ = VectorUtils.GetVector(middlePoint, ProjectionUtils.PointProjectionOnPlane(pleft, middlePoint + (XYZ.BasisZ * 10)));

                var p1 = PlaneUtils.NewPlane(connectedFaces[0].FaceI.N, middlePoint);
                var p2 = PlaneUtils.NewPlane(connectedFaces[1].FaceI.N, middlePoint);

                var l1 = IntersectionUtils.PlanePlaneIntersection(pleft, p1);
                var l2 = IntersectionUtils.PlanePlaneIntersection(pleft, p2);

                var c1 = connectedFaces[0].FaceI.FindEdgeCurve(c);
                var v1 = FaceUtils.GetVectorToFaceInsideFromPointAndLine(CurveUtils.GetMiddlePointOfCurve(c1), l1, connectedFaces[0].FaceI.F, DocH.Doc.Application.ShortCurveTolerance);
                var c2 = connectedFaces[1].FaceI.FindEdgeCurve(c);
                var v2 = FaceUtils.GetVectorToFaceInsideFromPointAndLine(CurveUtils.GetMiddlePointOfCurve(c2), l2, connectedFaces[1].FaceI.F, DocH.Doc.Application.ShortCurveTolerance);

                if (v1 != null && v2 != null)
                {
                    XYZ lV = null;
                    XYZ rV = null;

                    DefineLeftRightSideFacesInRespectToConnectionCurve(cv, v1, v2,
                        connectedFaces[0], connectedFaces[1], ref leftF, ref rightF, ref lV, ref rV);

                    if (lV != null && rV != null)
                    {
                        // AngleOnPlaneTo measures counter-clockwise around cv in the range zero to
                        // two pi. The angle lV to vZ plus vZ to rV therefore equals rlta when the
                        // sum is below two pi. Example: lta 1.0 and rta 1.2 give rlta 2.2.
                        rlta = lV.AngleOnPlaneTo(rV, cv);
                        lta = lV.AngleOnPlaneTo(vZ, cv);
                        rta = vZ.AngleOnPlaneTo(rV, cv);
                    }

                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Orders the two faces by the angle from the edge direction to each face's vector,
        /// measured around that face's FaceI.N. The smaller angle becomes left. Example: ang1 pi/2
        /// and ang2 3pi/2 make f1 left. Equal angles fall to the else branch, so f2 becomes left.
        /// </summary>
        private void DefineLeftRightSideFacesInRespectToConnectionCurve(XYZ connectionCurveVectorPositive,
            XYZ v1, XYZ v2, HostFaceM f1, HostFaceM f2,
            ref HostFaceM leftF, ref HostFaceM rightF,
             ref XYZ lV, ref XYZ rV)
        {
            try
            {
                double ang1 = connectionCurveVectorPositive.AngleOnPlaneTo(v1, f1.FaceI.N);
                double ang2 = connectionCurveVectorPositive.AngleOnPlaneTo(v2, f2.FaceI.N);
                if (ang1 < ang2)
                {
                    leftF = f1;
                    rightF = f2;
                    lV = v1;
                    rV = v2;

                }
                else
                {
                    leftF = f2;
                    rightF = f1;
                    lV = v2;
                    rV = v1;
                }
            }
            catch
            {

            }
        }

        // Рассчитать углы среза торцов балки.
        private void CalculateEndAngles(RoofBeamM rb)
        {
            // Длина контура не равна 4 из-за того что при коннекте могут быть взяты внутренние рёбра. Поэтому для правильной обработки
            // нужно перебирать не equals-сравнением, а по точкам и по вектору.

            var leftFaceFirstLineStart = rb.LeftFace.HostFaceProfileByVectors.ContourLoop.FindAll(
                x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 0)));
            #region Left face first line (start)
            // Contour curves of the left face touching the beam's start point; they are matched by
            // shared end point rather than equality because the joined contour can include inner
            // edges.
            if (!CollectionUtils.IsNullOrEmptyIList(leftFaceFirstLineStart))
            {
                Curve angleC = null;
                double horizontalAngleStartLeft = 0;
                // The left face passes PositionSide.Start at both beam ends and the right face
                // passes PositionSide.End, so side here follows the face, not the beam end.
                rb.BeamInfo.LSAO = CalculateEndAngle(
                   rb.LC, leftFaceFirstLineStart,
                   PositionSide.Start, rb.LeftFace, ref angleC, ref horizontalAngleStartLeft);
                rb.BeamInfo.LSAHO = horizontalAngleStartLeft;
                // The chosen contour curve is kept alongside the angle because
                // RecalculateStartAnglesForSlopedVerticalCut later builds vectors from LSAC and
                // RSAC.
                rb.LSAC = angleC;
            }
            #endregion

            var rightFaceFirstLineStart = rb.RightFace.HostFaceProfileByVectors.ContourLoop.FindAll(
                x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 0)));
            #region Right face first line (start)
            if (!CollectionUtils.IsNullOrEmptyIList(rightFaceFirstLineStart))
            {
                Curve angleC = null;
                double horizontalAngleStartRight = 0;
                rb.BeamInfo.RSAO = CalculateEndAngle(
                   rb.LC, rightFaceFirstLineStart,
                   PositionSide.End, rb.RightFace, ref angleC, ref horizontalAngleStartRight);
                rb.BeamInfo.RSAHO = horizontalAngleStartRight;
                rb.RSAC = angleC;
            }
            #endregion

            // Same lookup at the beam's other end point, index 1, filling the end angles.
            var leftFaceSecondStart = rb.LeftFace.HostFaceProfileByVectors.ContourLoop.FindAll(
                x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 1)));
            #region Left face second line (end)
            if (!CollectionUtils.IsNullOrEmptyIList(leftFaceSecondStart))
            {
                Curve angleC = null;
                double horizontalAngleEndLeft = 0;
                rb.BeamInfo.LEAO = CalculateEndAngle(
                   rb.LC, leftFaceSecondStart,
                   PositionSide.Start, rb.LeftFace, ref angleC, ref horizontalAngleEndLeft);
                rb.BeamInfo.LEAHO = horizontalAngleEndLeft;
                rb.LEAC = angleC;
            }
            #endregion

            var rightFaceSecondStart = rb.RightFace.HostFaceProfileByVectors.ContourLoop.FindAll(
                x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 1)));
            #region Right face second line (end)
            if (!CollectionUtils.IsNullOrEmptyIList(rightFaceSecondStart))
            {
                Curve angleC = null;
                double horizontalAngleEndRight = 0;
                rb.BeamInfo.REAO = CalculateEndAngle(
                   rb.LC, rightFaceSecondStart,
                   PositionSide.End, rb.RightFace, ref angleC, ref horizontalAngleEndRight);
                rb.BeamInfo.REAHO = horizontalAngleEndRight;
                rb.REAC = angleC;
            }
            #endregion
        }

        /// <summary>
        /// Among curves meeting the beam at one end, picks the one with the smallest rotated angle
        /// from CalculateEndAngleRotatedAndHorizontal. It skips the beam line itself and any curve
        /// lying on it or containing it. Because the comparison is less-or-equal, ties go to the
        /// later curve; for example, angles 0.4, 0.2, 0.2 select the third curve. Exceptions from
        /// one curve only skip that curve.
        /// </summary>
        public static double CalculateEndAngle(Curve lc, List<Curve> curvesInEnd, PositionSide side,
            HostFaceM hostFace, ref Curve angleCurve, ref double horizontalAngle, bool exludeZeroAngles = false)
        {
            try
            {
                double minAngle = double.MaxValue;
                bool found = false;

                foreach (var c in curvesInEnd)
                {
                    try
                    {

                        // Если кривая из учёта - игнорировать.
                        if (!CurveUtils.IsCurvesEqualAnyDirection(c, lc, 0.0001))
                        {
                            // Если на этой прямой лежит edgeLine, то игнорировать тоже.
                            if (!CurveUtils.IsOnCurve(c, lc, 0.001)
                                && !CurveUtils.IsOnCurve(lc, c, 0.001))
                            {
                                double angle = 0;
                                double angleHorizontal = 0;
                                if (RoofBeamM.CalculateEndAngleRotatedAndHorizontal(lc: lc, c: c, side: side, hostSide: hostFace,
                                    angle: out angle, horAngle: out angleHorizontal))
                                {
                                    // Only when the caller asks does a zero angle get skipped;
                                    // every call in this class leaves that flag false.
                                    if (exludeZeroAngles && DoubleUtilities.IsDoublesEqual(angle, 0.0))
                                    {
                                        continue;
                                    }
                                    if (DoubleUtilities.IsLessOrEqual(angle, minAngle))
                                    {
                                        found = true;
                                        minAngle = angle;
                                        angleCurve = c;
                                        horizontalAngle = angleHorizontal;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }

                


                // With no candidate the result is 0 and the ref arguments stay as passed, which is
                // indistinguishable from a real zero angle except that angleCurve is still null.
                if (found)
                {
                    return minAngle;
                }
            }
            catch
            {

            }
            return 0;
        }
        /// <summary>
        /// Собрать контура из граней.
        /// </summary>
        private List<Curve> CollectProfileCurvesFromHostFaces(List<HostFaceM> hostFaces)
        {
            // Null or empty input yields null, while faces without contours yield an empty list;
            // callers treat both as nothing to analyse.
            if (!CollectionUtils.IsNullOrEmptyIList(hostFaces))
            {
                List<Curve> profileCurves = new List<Curve>();
                foreach (HostFaceM hfm in hostFaces)
                {
                        // Если массив контуров не пуст.
                        if (hfm.HostFaceProfileByVectors != null && !CollectionUtils.IsNullOrEmptyIList(hfm.HostFaceProfileByVectors.ContourLoop))
                        {

                            // Проверить каждый контур. Если его нет ещё в списке, то добавить в список.
                            foreach (Curve c in hfm.HostFaceProfileByVectors.ContourLoop)
                            {
                                // Если существует хоть один контур, одинаковый с текущим, то ничего не делать, иначе добавить - одинаковых не будет.
                                if (!profileCurves.Any(x => CurveUtils.IsCurvesEqualAnyDirection(x, c, 0.0001)))
                                {
                                    profileCurves.Add(c);
                                }
                            }
                        }
                    
                }

                if (!CollectionUtils.IsNullOrEmptyIList(profileCurves))
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(profileCurves) && HostModel.TLinked != null)
                    {
                        // Deduplication happens before this step, in the faces' own coordinates;
                        // the whole list is then moved by the inverse of TLinked.
                        profileCurves = TransformUtils.GetCurvesTransformed(profileCurves, HostModel.TLinked.Inverse);
                    }
                }
                return profileCurves;
            }

            return null;
        }


        public void InserBeamTest(RoofBeamM beam, List<FamilySymbol> beamTypes)
        {
            try
            {
                // Only hip and valley rafters continue past this check; other beam types are left
                // without an instance.
                if(beam.RoofbeamType != RoofBeamType.HipRafter && beam.RoofbeamType != RoofBeamType.ValleyRafter)
                {
                    return;
                }
                string hipRafterName = "M_Roof_Frame_Hip Rafter";
                string valleyRafterName = "M_Roof_Frame Valley Rafter";
                string ridgeBimName = "M_Rafter_Ridge Beam";
                string roofBimName = "M_Rafter_Roof Beam";
                string commonRafterName = "M_Rafter_Common Rafter";
                string trimmerRafterName = "M_Rafter_Trimmer";

                List<string> name_start = new List<string>();


                if(beam.RoofbeamType == RoofBeamType.HipRafter)
                {
                    name_start.Add(hipRafterName);
                }
                else if(beam.RoofbeamType == RoofBeamType.ValleyRafter)
                {
                    name_start.Add(valleyRafterName);
                }
                else if (beam.RoofbeamType == RoofBeamType.RidgeBeam)
                {
                    name_start.Add(ridgeBimName);
                }
                else if (beam.RoofbeamType == RoofBeamType.TrimmerRafter)
                {
                    name_start.Add(trimmerRafterName);
                }
                else if(beam.RoofbeamType == RoofBeamType.RoofBeam)
                {
                    name_start.Add(roofBimName);
                    name_start.Add(commonRafterName);
                }
                else
                {
                    name_start.Add(commonRafterName);
                }

                if (CollectionUtils.IsNullOrEmptyIList(name_start))
                {
                    return;
                }


                // Keeps beam types matching the listed names and wood as structural material; the
                // list is non-empty for every type reaching here, so the emptiness check above
                // never returns.
                var filtered = ElementFilterUtils.FilterOutFamilySymbols(beamTypes, name_start, null, Autodesk.Revit.DB.Structure.StructuralMaterialType.Wood);

                if (!CollectionUtils.IsNullOrEmptyIList(filtered))
                {
                    // Uses the first match; LCTransformed is cast with as, so a non-line curve
                    // arrives at Insert as null.
                    var inst = BeamUtils.Insert(DocH.Doc, beam.LCTransformed as Line, filtered[0], false);
                    ApplyBeamParameters(beam, inst);
                }
            }
            catch
            {

            }
        }



        /// <summary>
        /// Collects parameter values by name and writes them in one call at the end. A later
        /// assignment to the same key replaces an earlier one, which is how the sloped-cut
        /// recalculation overrides the start angles. A null or invalid instance is ignored.
        /// </summary>
        public void ApplyBeamParameters(RoofBeamM beam, FamilyInstance beamInstance)
        {
            if (beamInstance != null && beamInstance.Id != ElementId.InvalidElementId)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                if (beam.RoofbeamType == RoofBeamType.RidgeBeam)
                {
                    // A ridge with RLTA equal to pi gets no cut flags. Otherwise exactly one flag
                    // is true. Example: RLTA 3.5 sets Cut_Top_Out true and Cut_Top_In false.
                    if (!Utilities.DoubleUtilities.IsDoublesEqual(beam.BeamInfo.RLTA, Math.PI))
                    {
                        parameters["Cut_Top_Out"] = beam.BeamInfo.RLTA > Math.PI;
                        parameters["Cut_Top_In"] = beam.BeamInfo.RLTA < Math.PI;
                        parameters["Ch_RTA"] = beam.BeamInfo.RTA;
                        parameters["Ch_LTA"] = beam.BeamInfo.LTA;
                    }
                }
                else if (beam.RoofbeamType == RoofBeamType.TrimmerRafter)
                {
                    // The left face is checked first; when neither face is on a non-roof layer, no
                    // angle entries are added for a trimmer.
                    if (beam.LeftFace.Layer != LayerType.ROOF)
                    {
                        parameters["Ch_LTA"] = beam.BeamInfo.LTA;
                        parameters["Ch_RTA"] = 0.0;
                    }
                    else if (beam.RightFace.Layer != LayerType.ROOF)
                    {
                        parameters["Ch_LTA"] = 0.0;
                        parameters["Ch_RTA"] = beam.BeamInfo.RTA;
                    }
                }
                else if (beam.RoofbeamType == RoofBeamType.HipRafter || beam.RoofbeamType == RoofBeamType.ValleyRafter)
                {
                    parameters["#Slope_T_Angle_Right"] = beam.BeamInfo.RTA;
                    parameters["#Slope_T_Angle_Left"] = beam.BeamInfo.LTA;

                    parameters["Slope_Angle_End_Left"] = beam.BeamInfo.LEAH;
                    parameters["Slope_Angle_End_Right"] = beam.BeamInfo.REAH;

                    parameters["Slope_Angle_Start_Left"] = beam.BeamInfo.LSAH;
                    parameters["Slope_Angle_Start_Right"] = beam.BeamInfo.RSAH;
                }


                // All three slope names receive the same value, so families using any of these
                // names get the slope.
                parameters["Slope_Angle"] = beam.BeamInfo.SlopeAngle;
                parameters["Slope Angle Start"] = beam.BeamInfo.SlopeAngle;
                parameters["Slope Angle End"] = beam.BeamInfo.SlopeAngle;

                // Recalculation runs only when the symbol has Vertical_Start_Cut and its value is
                // false.
                if (ParameterUtilsAc.GetParameter(beamInstance.Symbol, "Vertical_Start_Cut") != null)
                {
                    if (!ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(beamInstance.Symbol, "Vertical_Start_Cut"))
                    {
                        RecalculateStartAnglesForSlopedVerticalCut(beamInstance, beam, parameters);
                    }
                }



                ParameterUtilsAc.SetParameterValues(beamInstance, parameters);
            }
        }



        /// <summary>
        /// Replaces the start angles in parameters for a beam whose start cut is not vertical;
        /// exceptions leave the dictionary as it was.
        /// </summary>
        private void RecalculateStartAnglesForSlopedVerticalCut(FamilyInstance beamInstance, RoofBeamM beam, Dictionary<string, object> parameters)
        {
            try
            {
                // Угол наклона балки.
                double slopeAngle = beam.BeamInfo.SlopeAngle;
                // Угол между ориентацией балки грани и горизонталью (вверх от горизонтали).
                double aX = beam.GetRightSlope();
                double relTopAngleC = beam.BeamInfo?.RSAH ?? 0d;

                // Example: slope 0.5, aX pi/4 and RSAH pi/2 give atan(1/1) = 0.785, so rTopAngle
                // is about -0.285. With RSAH zero the division yields infinity in doubles and atan
                // gives pi/2.
                double rTopAngle = slopeAngle - Math.Atan(Math.Tan(aX) / Math.Sin(relTopAngleC));

                XYZ startP = CurveUtils.GetEndPoint(beam.LCTransformed, 0);
                XYZ vP = VectorUtils.GetVectorOfCurveFromEndPoint(beam.LCTransformed, 0);
                XYZ vectPlaneNormal1 = new XYZ(vP.X, vP.Y, 0);
                // The cross product of the beam direction with its horizontal part is horizontal
                // and perpendicular to the beam in plan; for a level beam it is zero.
                XYZ vCut = VectorUtils.GetCrossProduct(vP, vectPlaneNormal1).Normalize(); // Ось балки повёрнутая на угол угла отреза.
                XYZ rotatedP2 = startP + vP;
                // Rotating a point one beam-direction ahead about vCut by rTopAngle gives the
                // tilted direction whose cross product with vCut serves as the measuring plane for
                // both angles.
                rotatedP2 = TransformUtils.GetPointRotated(rotatedP2, startP, vCut, rTopAngle);
                XYZ rotatedDirection = VectorUtils.GetVector(startP, rotatedP2).Normalize();
                XYZ rotatedProjectedVector = VectorUtils.GetCrossProduct(rotatedDirection, vCut).Normalize();
                XYZ lV = VectorUtils.GetVectorFromPoint(beam.LSAC, startP, true);
                XYZ rV = VectorUtils.GetVectorFromPoint(beam.RSAC, startP, true);
                // Folds the angle to its distance from pi/2 on either side. Example: 2.0 becomes
                // 2.0 - 1.571 = 0.429, and 1.0 becomes 1.571 - 1.0 = 0.571.
                double lta_new = vP.AngleOnPlaneTo(lV, rotatedProjectedVector);

                if (lta_new > Math.PI / 2)
                {
                    lta_new = lta_new - Math.PI / 2;
                }
                else if (lta_new < Math.PI / 2)
                {
                    lta_new = (Math.PI / 2) - lta_new;
                }

                // The right angle is measured from rV to the beam direction, the reverse order of
                // the left one, before the same folding.
                double rta_new = rV.AngleOnPlaneTo(vP, rotatedProjectedVector);
                if (rta_new > Math.PI / 2)
                {
                    rta_new = rta_new - Math.PI / 2;
                }
                else if (rta_new < Math.PI / 2)
                {
                    rta_new = (Math.PI / 2) - rta_new;
                }
                // These entries overwrite the start angles and start slope set earlier, since
                // SetParameterValues runs only after this method returns.
                parameters["Slope_Angle_Start_Left"] = lta_new;
                parameters["Slope_Angle_Start_Right"] = rta_new;
                parameters["Slope Angle Start"] = rTopAngle;
            }
            catch
            {

            }
        }
    }
}
