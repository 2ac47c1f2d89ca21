/*
 * Models one roof beam line between a left and a right roof face and works out its cut angles.
 * DefineBeamType classifies the beam from three inputs: where the transformed centerline lies on
 * each face's profile, the faces' layer types, and the RLTA angle in BeamInfo.
 * RecalculateTopAnglesByBeamType and RecalculateEndAnglesInRegardWithOtherBeams both branch on
 * that type, so the classification must run first. The end-angle step for hips and valleys matches
 * this beam's end curves against the other beams in the list. All results are written into the
 * CurveInfo held in BeamInfo, and several methods swallow exceptions, leaving values unchanged or
 * zero.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.GeometryAnalyzer.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.Models
{
    public class RoofBeamM
    {
        /// <summary>
        /// Stays Undefined until DefineBeamType finds a matching case; both recalculation methods
        /// do nothing for Undefined.
        /// </summary>
        private RoofBeamType _roofbeamType = RoofBeamType.Undefined;
        /// <summary>
        /// Backing curve read by LC and by LCTransformed, which DefineBeamType uses for the face
        /// position tests.
        /// </summary>
        private Curve _lc;
        /// <summary>
        /// Starts as an empty CurveInfo so the angle methods have an object to read and write
        /// unless BeamInfo is replaced.
        /// </summary>
        private CurveInfo _beamInfo = new CurveInfo();
        
        /// <summary>
        /// Transformation of the curves including all Linked Transformation
        /// </summary>
        public Transform TLinked { get; set; }

        /// <summary>
        /// Definição do tipo de liberação entre as curvas de início e final do cumeeira, 
        /// identificada pelas funções que começam em FindBeamCurveAndDefineConnectVector.
        /// </summary>
        public CurvesConnectionType ConnectionType { get; set; } = CurvesConnectionType.AreEqual;

        /// <summary>
        /// Tipo de viga: cumeeira, espigão, água furtada...
        /// </summary>
        public RoofBeamType RoofbeamType
        {
            get { return _roofbeamType; }
            set { _roofbeamType = value; }
        }

        /// <summary>
        /// Curva central da cumeeira.
        /// </summary>
        public Curve LC
        {
            get { return _lc; }
            set { _lc = value; }
        }

        /// <summary>
        /// LC transformed with linked transformation
        /// </summary>
        public Curve LCTransformed
        {
            get
            {
                // Without a linked transform the stored curve itself is returned; otherwise
                // CreateTransformed builds a new curve on every read.
                Curve crv = _lc;
                if(TLinked != null)
                {
                    crv = crv.CreateTransformed(TLinked);
                }
                return crv;
            }
        }

        /// <summary>
        /// Face da cobertura posicionada à esquerda da cumeeira
        /// </summary>
        public HostFaceM LeftFace { get; set; }
        /// <summary>
        /// Face da cobertura posicionada à direita da cumeeira
        /// </summary>
        public HostFaceM RightFace { get; set; }
        /// <summary>
        /// Segmento de Linha Central do Lado Direito.
        /// </summary>
        public Curve RSAC { get; set; }
        /// <summary>
        /// Segmento de Linha Central do Lado Esquerdo.
        /// </summary>
        public Curve LSAC { get; set; }
        /// <summary>
        /// Segmento de Linha Central do Final do Lado Direito.
        /// </summary>
        public Curve REAC { get; set; }
        /// <summary>
        /// Segmento de Linha Central do Final do Lado Esquerdo.
        /// </summary>
        public Curve LEAC { get; set; }

        /// <summary>
        /// Informações geométricas relativas a Linha Central da cumeeira
        /// </summary>
        public CurveInfo BeamInfo
        {
            get { return _beamInfo; }
            set { _beamInfo = value; }
        }

        /// <summary>
        /// Definição do Tipo de cumeeira, identificada pela propriedades das faces e sua incidencia na cumeeira
        /// </summary>
        public void DefineBeamType()
        {
            // Any exception, such as a missing face or profile, is swallowed and leaves the
            // current type unchanged.
            try
            {
                var leftType = LeftFace.Layer;
                var rightType = RightFace.Layer;
                // Positions are taken against the transformed centerline so they are in the same
                // coordinates as the host face profiles.
                var leftPosition = LeftFace.HostFaceProfileByVectors.FindCurvePosition(LCTransformed);
                var rightPosition = RightFace.HostFaceProfileByVectors.FindCurvePosition(LCTransformed);

                // The centerline lies on the top edge of both faces, so the faces meet at a peak.
                if (leftPosition == PositionSide.Top && rightPosition == PositionSide.Top)
                {
                    _roofbeamType = RoofBeamType.Ridge; //cristal
                    return;
                }

                // Top on one face and bottom on the other means one face continues from the other
                // at a change of pitch.
                if (leftPosition == PositionSide.Bottom && rightPosition == PositionSide.Top || leftPosition == PositionSide.Top && rightPosition == PositionSide.Bottom)
                {
                    _roofbeamType = RoofBeamType.SlopeChangeLine;
                    return;
                }


                // A valley-slope layer on either side together with a sideways position on either
                // face marks a rake edge.
                bool isLeftValleyAndRightIsHorizontal2 =
                    (leftType == LayerType.ValleySlope || rightType == LayerType.ValleySlope)
                    && ((leftPosition == PositionSide.Right
                        || leftPosition == PositionSide.Left
                        || rightPosition == PositionSide.Right
                        || rightPosition == PositionSide.Left));

                if (isLeftValleyAndRightIsHorizontal2)
                    {
                        _roofbeamType = RoofBeamType.Rake;
                        return;
                    }

                // Neither face is a valley slope, so the inner angle RLTA decides: e.g. RLTA = π/2
                // gives Valley, while RLTA = 3π/2 or exactly π (within tolerance) gives Hip. When
                // a valley-slope layer is present but no face reports Left or Right, no case
                // matches and the type is left as it was.
                if (leftType != LayerType.ValleySlope && rightType != LayerType.ValleySlope)
                {
                    if (BeamInfo.RLTA < Math.PI && !DoubleUtilities.IsDoublesEqual(BeamInfo.RLTA, Math.PI))
                    {
                        _roofbeamType = RoofBeamType.Valley;
                        return;
                    }
                    _roofbeamType = RoofBeamType.Hip;
                    return;
                }
                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recálculo dos ângulos superiores para adequação ao tipo de cumeeira.
        /// O recálculo deve considerar os 4 valores possíveis, do lado esquerdo e direito na extremidade e no segmento de linha reto até a base.
        /// </summary>
        public void RecalculateTopAnglesByBeamType()
        {
            if (_roofbeamType == RoofBeamType.Ridge)
            {
                _beamInfo.LTA = RecalculateTopAngles(_beamInfo.LTA);
                _beamInfo.RTA = RecalculateTopAngles(_beamInfo.RTA);
                _beamInfo.LTA = RecalculateTopAngles(_beamInfo.LTA);
                _beamInfo.RTA = RecalculateTopAngles(_beamInfo.RTA);
            }
            else if (_roofbeamType == RoofBeamType.Hip)
            {
                _beamInfo.LTA = RecalculateTopAngles(_beamInfo.LTA);
                _beamInfo.RTA = RecalculateTopAngles(_beamInfo.RTA);
                _beamInfo.LTA = RecalculateTopAngles(_beamInfo.LTA);
                _beamInfo.RTA = RecalculateTopAngles(_beamInfo.RTA);
            }
            else if (_roofbeamType == RoofBeamType.Valley)
            {
                _beamInfo.LTA = RecalculateTopAngles(_beamInfo.LTA);
                _beamInfo.RTA = RecalculateTopAngles(_beamInfo.RTA);
            }

            else if (_roofbeamType == RoofBeamType.SlopeChangeLine)
            {
                _beamInfo.LTA = RecalculateTopAngles(_beamInfo.LTA);
                _beamInfo.RTA = RecalculateTopAngles(_beamInfo.RTA);
            }
            else if (_roofbeamType == RoofBeamType.Rake)
            {
                _beamInfo.LTA = RecalculateTopAngles(_beamInfo.LTA);
                _beamInfo.RTA = RecalculateTopAngles(_beamInfo.RTA);
            }
        }

        /// <summary>
        /// Folds a top angle into its complement: 30° (π/6) becomes π/2 − π/6 = π/3, and 120°
        /// (2π/3) becomes π − 2π/3 = π/3. Angles above π pass through unchanged. Both comparisons
        /// use the DoubleUtilities tolerance, so exactly π/2 gives 0.
        /// </summary>
        private double RecalculateTopAngles(double angleTop)
        {
            if (DoubleUtilities.IsLessOrEqual(angleTop, Math.PI / 2))
            {
                angleTop = Math.PI / 2 - angleTop;
            }
            else if (DoubleUtilities.IsLessOrEqual(angleTop, Math.PI))
            {
                angleTop = Math.PI - angleTop;
            }
            return angleTop;
        }

        /// <summary>
        /// Recálculo dos ângulos laterais para adequação ao tipo de cumeeira.
        /// </summary>
        public void RecalculateEndAnglesInRegardWithOtherBeams(List<RoofBeamM> roofEdgeBeams, Document doc)
        {
            // Only hips and valleys have end angles that depend on neighbouring beams; for every
            // other type this call changes nothing.
            if (_roofbeamType == RoofBeamType.Hip || _roofbeamType == RoofBeamType.Valley)
            {
                if (_roofbeamType == RoofBeamType.Hip)
                {
                    RecalculateHipEndAngles(roofEdgeBeams, doc);
                }
                else if (_roofbeamType == RoofBeamType.Valley)
                {
                    RecalculateValleyEndAngles(roofEdgeBeams);
                }
            }
        }

        /// <summary>
        /// Side angles become complements of their originals, e.g. LSAO = π/6 gives LSA = π/3. A
        /// zero original counts as "no side angle" and leaves the current value.
        /// </summary>
        private void RecalculateHipEndAngles(List<RoofBeamM> roofEdgeBeams, Document doc)
        {
            //Para HIP sloped eave

            if (!DoubleUtilities.IsDoublesEqual(BeamInfo.LSAO, 0))
            {
                BeamInfo.LSA = (Math.PI / 2) - BeamInfo.LSAO;
                BeamInfo.LSAH = (Math.PI / 2) - BeamInfo.LSAHO;
            }
            if (!DoubleUtilities.IsDoublesEqual(BeamInfo.RSAO, 0))
            {
                BeamInfo.RSA = (Math.PI / 2) - BeamInfo.RSAO;
                BeamInfo.RSAH = (Math.PI / 2) - BeamInfo.RSAHO;
            }

            //Para HIP empenas
            if (!DoubleUtilities.IsDoublesEqual(BeamInfo.LEAO, 0) && !DoubleUtilities.IsDoublesEqual(BeamInfo.REAO, 0))
            {
                // Looks for a neighbour whose opposite end curve coincides with this beam's end
                // curve (either direction, tolerance 0.0001) and whose centerline touches this
                // one, meaning the two beams share a gable edge.
                if (roofEdgeBeams != null &&
                    (roofEdgeBeams.Any(x => LEAC.IsCurvesEqualAnyDirection(x.REAC, 0.0001)
                                            && CurveUtils.AreConnected(LC, x.LC))
                     || roofEdgeBeams.Any(x => REAC.IsCurvesEqualAnyDirection(x.LEAC, 0.0001)
                                               && CurveUtils.AreConnected(LC, x.LC))))
                {
                    //Buscar viga conectada no edge esquerdo da hip
                    RoofBeamM h1 = roofEdgeBeams.Find(x => LEAC.IsCurvesEqualAnyDirection(x.REAC, 0.0001)
                                                            && CurveUtils.AreConnected(LC, x.LC));

                    if (h1 != null)
                    {
                        // Projects the left end curve vertically onto the right face's plane, then
                        // measures the end angle on that face. The results are set so that REA +
                        // LEA = π, e.g. endAngle = π/6 gives REA = π/3 and LEA = 2π/3.
                        Curve opositeCurve1 = CreateOpositeCurveOnFaceByVerticalIntersection(LEAC, RightFace.FaceI.P);
                        if (opositeCurve1 != null)
                        {
                            if (CalculateEndAngleRotatedAndHorizontal(
                                LC,
                                opositeCurve1,
                                PositionSide.Left, RightFace,
                                out double endAngle, out double endAngleHorizontal))
                            {
                                BeamInfo.REA = (Math.PI / 2) - endAngle;
                                BeamInfo.REAH = (Math.PI / 2) - endAngleHorizontal;
                                BeamInfo.LEA = Math.PI - BeamInfo.REA;
                                BeamInfo.LEAH = Math.PI - BeamInfo.REAH;
                            }
                        }
                    }

                    //Buscar viga conectada no edge direito da hip
                    RoofBeamM h2 = roofEdgeBeams.Find(x => REAC.IsCurvesEqualAnyDirection(x.LEAC, 0.0001)
                                                            && CurveUtils.AreConnected(LC, x.LC));

                    if (h2 != null)
                    {
                        // Mirror of the left case, measured on the left face. When both neighbours
                        // are found, these values overwrite the ones just set from the left side.
                        Curve opositeCurve2 = CreateOpositeCurveOnFaceByVerticalIntersection(REAC, LeftFace.FaceI.P);
                        if (opositeCurve2 != null)
                        {
                            if (CalculateEndAngleRotatedAndHorizontal(
                                LC,
                                opositeCurve2,
                                PositionSide.Right, LeftFace,
                                out double endAngle, out double endAngleHorizontal))
                            {
                                BeamInfo.LEA = (Math.PI / 2) - endAngle;
                                BeamInfo.LEAH = (Math.PI / 2) - endAngleHorizontal;
                                BeamInfo.REA = Math.PI - BeamInfo.LEA;
                                BeamInfo.REAH = Math.PI - BeamInfo.LEAH;
                            }
                        }
                    }
                }
                else
                {
                    // If no neighbour shares a gable edge, a beam whose centerline coincides with
                    // an end curve is looked up instead.
                    RoofBeamM h3 = roofEdgeBeams?.Find(x => LEAC.IsCurvesEqualAnyDirection(x.LC, 0.0001));
                    RoofBeamM h4 = roofEdgeBeams?.Find(x => REAC.IsCurvesEqualAnyDirection(x.LC, 0.0001));
                    // A hip or valley lying on the end curve takes half of the original end angle.
                    // For example, LEAO = π/2 gives LEA = π/2 − π/4 = π/4 and REA = π − π/4 =
                    // 3π/4.
                    if (h3 != null && (h3.RoofbeamType == RoofBeamType.Hip || h3.RoofbeamType == RoofBeamType.Valley))
                    {
                        BeamInfo.LEA = (Math.PI / 2) - BeamInfo.LEAO / 2;
                        BeamInfo.REA = Math.PI - BeamInfo.LEAO / 2;
                        BeamInfo.LEAH = (Math.PI / 2) - BeamInfo.LEAHO / 2;
                        BeamInfo.REAH = Math.PI - BeamInfo.LEAHO / 2;
                    }
                    else if (h4 != null && (h4.RoofbeamType == RoofBeamType.Hip || h4.RoofbeamType == RoofBeamType.Valley))
                    {
                        BeamInfo.REA = (Math.PI / 2) - BeamInfo.REAO / 2;
                        BeamInfo.LEA = Math.PI - BeamInfo.REAO / 2;
                        BeamInfo.REAH = (Math.PI / 2) - BeamInfo.REAHO / 2;
                        BeamInfo.LEAH = Math.PI - BeamInfo.REAHO / 2;
                    }
                    else
                    {
                        // With no such neighbour, each end keeps a zero angle if it had none;
                        // otherwise it becomes π minus half its original.
                        if (!DoubleUtilities.IsDoublesEqual(BeamInfo.LEA, 0))
                        {
                            BeamInfo.LEA = Math.PI - BeamInfo.LEAO / 2;
                            BeamInfo.LEAH = Math.PI - BeamInfo.LEAHO / 2;
                        }
                        if (!DoubleUtilities.IsDoublesEqual(BeamInfo.REA, 0))
                        {
                            BeamInfo.REA = Math.PI - BeamInfo.REAO / 2;
                            BeamInfo.REAH = Math.PI - BeamInfo.REAHO / 2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the point where LC meets the given curve and steps 10 units along the reversed
        /// vector that VectorUtils gives for that curve at that point. It then drops a vertical (Z)
        /// line through the stepped point onto the given plane and returns the line from the
        /// connection point to the hit. Returns null when there is no intersection or any step
        /// throws.
        /// </summary>
        public Curve CreateOpositeCurveOnFaceByVerticalIntersection(Curve curveToAnalyze, Plane facePlaneOfOpositeCurve)
        {
            try
            {
                XYZ vecEndingPoint = VectorUtils.GetVectorFromPoint(
                    curveToAnalyze,
                    CurveUtils.GetConnectionPoint(LC, curveToAnalyze, 0.0001)).Negate();

                XYZ p1RayCenter = CurveUtils.GetConnectionPoint(LC, curveToAnalyze, 0.0001) + vecEndingPoint * 10;
                XYZ vecRay = Autodesk.Revit.DB.XYZ.BasisZ;

                XYZ endPointOnOpositeCurve = IntersectionUtils.CurvePlaneIntersection(
                    LineUtils.NewLineUnbound(p1RayCenter, vecRay),
                    facePlaneOfOpositeCurve, true);

                if (endPointOnOpositeCurve != null)
                {
                    return LineUtils.NewLine(CurveUtils.GetConnectionPoint(LC, curveToAnalyze, 0.0001), endPointOnOpositeCurve, true);
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// The valley side angle is π/2 minus the supplement of the original, which equals LSAO −
        /// π/2. For example, LSAO = 2π/3 gives π/6. Originals of 0 or π are treated as having no
        /// slope and are skipped.
        /// </summary>
        private void RecalculateValleyEndAngles(List<RoofBeamM> roofEdgeBeams)
        {
            //Para VALLEY com perfil slope
            if (!DoubleUtilities.IsDoublesEqual(BeamInfo.LSAO, 0) && !DoubleUtilities.IsDoublesEqual(BeamInfo.LSAO, Math.PI))
            {
                BeamInfo.LSA = (Math.PI / 2) - (Math.PI - BeamInfo.LSAO);
                BeamInfo.LSAH = (Math.PI / 2) - (Math.PI - BeamInfo.LSAHO);
            }

            if (!DoubleUtilities.IsDoublesEqual(BeamInfo.RSAO, 0) && !DoubleUtilities.IsDoublesEqual(BeamInfo.RSAO, Math.PI))
            {
                BeamInfo.RSA = (Math.PI / 2) - (Math.PI - BeamInfo.RSAO);
                BeamInfo.RSAH = (Math.PI / 2) - (Math.PI - BeamInfo.RSAHO);
            }

            //Para VALLEY empenas
            if (!DoubleUtilities.IsDoublesEqual(BeamInfo.LEAO, 0))
            {
                // A hip or valley lying on the left end curve halves the original end angle, as
                // for hips; otherwise the plain complement is used, e.g. LEAO = π/3 gives π/6.
                RoofBeamM h1 = roofEdgeBeams?.Find(x => LEAC.IsCurvesEqualAnyDirection(x.LC, 0.0001));
                if (h1 != null && (h1.RoofbeamType == RoofBeamType.Hip || h1.RoofbeamType == RoofBeamType.Valley))
                {
                    BeamInfo.LEA = (Math.PI / 2) - BeamInfo.LEAO / 2;
                    BeamInfo.LEAH = (Math.PI / 2) - BeamInfo.LEAHO / 2;
                }
                else
                {
                    BeamInfo.LEA = (Math.PI / 2) - BeamInfo.LEAO;
                    BeamInfo.LEAH = (Math.PI / 2) - BeamInfo.LEAHO;
                }
            }

            if (!DoubleUtilities.IsDoublesEqual(BeamInfo.REAO, 0))
            {
                // The right end is treated the same way as the left, using REAC and the right-end
                // originals.
                RoofBeamM h1 = roofEdgeBeams?.Find(x => REAC.IsCurvesEqualAnyDirection(x.LC, 0.0001));
                if (h1 != null && (h1.RoofbeamType == RoofBeamType.Hip || h1.RoofbeamType == RoofBeamType.Valley))
                {
                    BeamInfo.REA = (Math.PI / 2) - BeamInfo.REAO / 2;
                    BeamInfo.REAH = (Math.PI / 2) - BeamInfo.REAHO / 2;
                }
                else
                {
                    BeamInfo.REA = (Math.PI / 2) - BeamInfo.REAO;
                    BeamInfo.REAH = (Math.PI / 2) - BeamInfo.REAHO;
                }
            }

            // An end that has neither an angle nor an end curve takes the supplement of the other
            // end's freshly computed angle. This runs after both ends are processed so the other
            // value is already final.
            if (DoubleUtilities.IsDoublesEqual(BeamInfo.LEAO, 0) && LEAC == null && !DoubleUtilities.IsDoublesEqual(BeamInfo.REAO, 0))
            {
                BeamInfo.LEA = Math.PI - BeamInfo.REA;
                BeamInfo.LEAH = Math.PI - BeamInfo.REAH;
            }

            if (DoubleUtilities.IsDoublesEqual(BeamInfo.REAO, 0) && REAC == null && !DoubleUtilities.IsDoublesEqual(BeamInfo.LEAO, 0))
            {
                BeamInfo.REA = Math.PI - BeamInfo.LEA;
                BeamInfo.REAH = Math.PI - BeamInfo.LEAH;
            }
        }

        /// <summary>
        /// Finds where lc and c connect and takes the vector each curve gives at that point.
        /// AngleOnPlaneTo measures counter-clockwise about the face normal (0 to 2π), so the vector
        /// order is swapped by side and by whether the connection is at lc's origin, keeping the
        /// sense consistent. The horizontal angle uses the Z axis instead. Returns true only if the
        /// rotated angle is at most π; both outputs start at zero, but after a false result they
        /// may still hold computed values.
        /// </summary>
        public static bool CalculateEndAngleRotatedAndHorizontal(Curve lc, Curve c, PositionSide side, HostFaceM hostSide,
            out double angle, out double horAngle)
        {
            angle = 0;
            horAngle = 0;
            try
            {
                var lineConnection = LineConection.Undefined;
                var po = CurveUtils.GetConnectionPointAndPosition(lc, c, out lineConnection);
                // Requires a connection point and a connection kind other than the enum's zero
                // value.
                if (po != null && lineConnection != 0)
                {
                    XYZ v1 = VectorUtils.GetVectorFromPoint(lc, po);
                    XYZ v2 = VectorUtils.GetVectorFromPoint(c, po);

                    if (v2 != null)
                    {
                        if (side == PositionSide.Right)
                        {
                            if (lineConnection == LineConection.Origin)
                            {
                                angle = v1.AngleOnPlaneTo(v2, hostSide.FaceI.N);
                                horAngle = AngleUtils.HorAngleOnPlane(v1, v2, Autodesk.Revit.DB.XYZ.BasisZ,
                                    null);
                            }
                            else
                            {
                                angle = v2.AngleOnPlaneTo(v1, hostSide.FaceI.N);
                                horAngle = AngleUtils.HorAngleOnPlane(v2, v1, Autodesk.Revit.DB.XYZ.BasisZ,
                                    null);
                            }
                        }
                        else if (side == PositionSide.Left)
                        {
                            if (lineConnection == LineConection.Origin)
                            {
                                angle = v2.AngleOnPlaneTo(v1, hostSide.FaceI.N);
                                horAngle = AngleUtils.HorAngleOnPlane(v2, v1, Autodesk.Revit.DB.XYZ.BasisZ,
                                    null);
                            }
                            else
                            {
                                angle = v1.AngleOnPlaneTo(v2, hostSide.FaceI.N);
                                horAngle = AngleUtils.HorAngleOnPlane(v1, v2, Autodesk.Revit.DB.XYZ.BasisZ,
                                    null);
                            }
                        }


                        if (DoubleUtilities.IsLessOrEqual(angle, Math.PI))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

   
        /// <summary>
        /// Pitch of the left face, or of the right face when the left is missing. It is the angle
        /// between the face's bottom-to-top vector and that vector flattened to Z = 0: e.g. (1, 0,
        /// 1) against (1, 0, 0) gives π/4. Returns 0 when neither face is set or the calculation
        /// throws.
        /// </summary>
        public double GetRoofSlope()
        {
            try
            {
                if (LeftFace != null)
                {
                    return AngleUtils.GetMinAngle(
                        PointUtils.GetXYZWithZ(LeftFace.FaceVectors.BottomToTop, 0), 
                        LeftFace.FaceVectors.BottomToTop);
                }
                else if (RightFace != null)
                {
                   return AngleUtils.GetMinAngle(
                        PointUtils.GetXYZWithZ(RightFace.FaceVectors.BottomToTop, 0),
                        RightFace.FaceVectors.BottomToTop);
                }
            }
            catch
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// Same pitch calculation limited to the left face; returns 0 without it or on error.
        /// </summary>
        public double GetLeftSlope()
        {
            try
            {
                if (LeftFace != null)
                {
                    return AngleUtils.GetMinAngle(
                        PointUtils.GetXYZWithZ(LeftFace.FaceVectors.BottomToTop, 0), 
                        LeftFace.FaceVectors.BottomToTop);
                }
            }
            catch
            {
                // ignored
            }

            return 0;
        }

        /// <summary>
        /// Same pitch calculation limited to the right face; returns 0 without it or on error.
        /// </summary>
        public double GetRightSlope()
        {
            try
            {
                if (RightFace != null)
                {
                    return AngleUtils.GetMinAngle(
                        PointUtils.GetXYZWithZ(RightFace.FaceVectors.BottomToTop, 0),
                        RightFace.FaceVectors.BottomToTop);
                }
            }
            catch
            {
                // ignored
            }

            return 0;
        }
    }



}
