/*
 * Builds a `RoofAnalyzer` for one connected pair of roof hosts, describing the beam along their
 * shared edge. The host with the greater maximum ridge height becomes the analyzed host and the
 * other becomes its connected host. The connection curve and both connection faces are analyzed
 * into one roof edge beam. Its end angles are then measured from the face edges meeting each end
 * of that beam curve. Sash and angle beam types get extra angle corrections. Any failure or
 * missing step returns null instead of an analyzer.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.SplitExtentions.Selection.RoofsProviders
{
    public class ConnectedRoofsAnalyzerProvider : IValueProvider<ConnectedHostSplitModels, RoofAnalyzer>
    {
        private DocumentContainer _docH;

        public ConnectedRoofsAnalyzerProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        /// <summary>
        /// Returns an analyzer holding exactly one edge beam, or null when the ridge heights cannot
        /// choose a main host, the edge analysis yields no beam, or an exception is thrown.
        /// </summary>
        public RoofAnalyzer Provide(ConnectedHostSplitModels item)
        {
            try
            {
                HostSplitM main = null; HostSplitM secondary = null;
                HostFaceM mainFace = null, secondaryFace = null;
                // Leaves `main` and `secondary` null when either ridge height is zero, which makes
                // this method return null.
                DefineMainHost(item, ref main, ref secondary, ref mainFace, ref secondaryFace);

                if (main != null && secondary != null)
                {
                    // The analyzer is built on the main host and on the UI selection that produced
                    // that host.
                    var roofAnalyzer = new RoofAnalyzer(main.HostModel, main.SelectedHostInUiWhichLeadedToFormingThisObject.Cast<object>().ToList());

                    roofAnalyzer.ConnectedHostModels = new List<HostM> { secondary.HostModel };
                    // The faces are passed in the item's own order, `ConnectionFace1` then
                    // `ConnectionFace2`, whichever host was chosen as main.
                    var rb = roofAnalyzer.AnalyzeEdgeForRoofBeam(item.ConnectionCurve, new List<HostFaceM> { item.ConnectionFace1, item.ConnectionFace2 });
                    if (rb != null)
                    {
                        rb.ConnectionType = item.ConnectionType;
                        // End angles are computed before the beam is added, so the analyzer never
                        // holds a beam whose end angles have not been filled in.
                        CalculateEndAngles(rb);
                        roofAnalyzer.RoofEdgeBeams.Add(rb);
                        return roofAnalyzer;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// For each end of the beam curve `LC` (end index 0, then end index 1), finds the left-face
        /// and right-face edges that meet the curve at that point. From those edges it computes an
        /// angle, a horizontal angle and the edge used. Left-face results at end 0 go into `LSAO`,
        /// `LSAHO` and `LSAC`, and the other three combinations fill the matching fields. When no
        /// edge touches an end on a face, that side's fields keep their previous values.
        /// </summary>
        private void CalculateEndAngles(RoofBeamM rb)
        {
            List<Curve> curvesLeft = EdgeUtils.GetEdgesAsCurves(rb.LeftFace.FaceI.EdgesAll);
            List<Curve> curvesRight = EdgeUtils.GetEdgesAsCurves(rb.RightFace.FaceI.EdgesAll);

            // Only edges sharing the end-0 point of `LC` are candidates. `CalculateEndAngle` picks
            // among them and reports the chosen curve through `curve`.
            List<Curve> curvesLeftStart = curvesLeft.FindAll(x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 0)));
            if (!CollectionUtils.IsNullOrEmptyIList(curvesLeftStart))
            {
                Curve curve = null;
                double curveAngleAsHorizontal = 0;
                rb.BeamInfo.LSAO = RoofAnalyzer.CalculateEndAngle(rb.LC, curvesLeftStart, PositionSide.Left, rb.LeftFace, ref curve, ref curveAngleAsHorizontal, true);
                rb.BeamInfo.LSAHO = curveAngleAsHorizontal;
                rb.LSAC = curve;
            }
            var curvesRightStart = curvesRight.FindAll(x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 0)));
            if (!CollectionUtils.IsNullOrEmptyIList(curvesRightStart))
            {
                Curve curve = null;
                double curveAngleAsHorizontal = 0;
                rb.BeamInfo.RSAO = RoofAnalyzer.CalculateEndAngle(rb.LC, curvesRightStart, PositionSide.Right, rb.RightFace, ref curve, ref curveAngleAsHorizontal, true);
                rb.BeamInfo.RSAHO = curveAngleAsHorizontal;
                rb.RSAC = curve;
            }

            // Same search at end index 1 of `LC`, filling the `LEAO`/`LEAHO`/`LEAC` and
            // `REAO`/`REAHO`/`REAC` fields.
            List<Curve> curvesLeftEnd = curvesLeft.FindAll(x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 1)));
            if (!CollectionUtils.IsNullOrEmptyIList(curvesLeftEnd))
            {
                Curve curve = null;
                double curveAngleAsHorizontal = 0;
                rb.BeamInfo.LEAO = RoofAnalyzer.CalculateEndAngle(rb.LC, curvesLeftEnd, PositionSide.Left, rb.LeftFace, ref curve, ref curveAngleAsHorizontal, true);
                rb.BeamInfo.LEAHO = curveAngleAsHorizontal;
                rb.LEAC = curve;
            }
            var curvesRightEnd = curvesRight.FindAll(x => CurveUtils.AreConnectedInEndPoint(x, rb.LC, CurveUtils.GetEndPoint(rb.LC, 1)));
            if (!CollectionUtils.IsNullOrEmptyIList(curvesRightEnd))
            {
                Curve curve = null;
                double curveAngleAsHorizontal = 0;
                rb.BeamInfo.REAO = RoofAnalyzer.CalculateEndAngle(rb.LC, curvesRightEnd, PositionSide.Right, rb.RightFace, ref curve, ref curveAngleAsHorizontal, true);
                rb.BeamInfo.REAHO = curveAngleAsHorizontal;
                rb.REAC = curve;
            }

            // No other beams are passed in, so this adjustment sees only this beam and the
            // document.
            rb.RecalculateEndAnglesInRegardWithOtherBeams(null, _docH.Doc);

            // The type-specific corrections run after the general recalculation, so their values
            // are the ones left on the beam.
            if (rb.RoofbeamType == ElementUtils.RoofBeamType.Sash)
                this.RecalculateStartAngleByEndIfNeeded(rb);

            if (rb.RoofbeamType == ElementUtils.RoofBeamType.Angle)
            {
                RecalculateEndAnglesByAngleCurves(rb);
            }         
        }

        /// <summary>
        /// Runs only when both `LEAO` and `REAO` are non-zero. Each available end edge is projected
        /// onto the opposite face's plane by vertical intersection, and its rotated and horizontal
        /// angles are measured against `LC`. One measurement sets both end angles: one side gets
        /// π/2 − angle and the other gets π minus that, so the two are always supplementary. For
        /// example, a rotated angle of 0.3 gives `REA` = 1.5708 − 0.3 = 1.2708 and `LEA` = 3.1416 −
        /// 1.2708 = 1.8708.
        /// </summary>
        private void RecalculateEndAnglesByAngleCurves(RoofBeamM rb)
        {
            // If either end angle is effectively zero, the end angles are left as they are.
            if (!DoubleUtilities.IsDoublesEqual(rb.BeamInfo.LEAO, 0) &&
                !DoubleUtilities.IsDoublesEqual(rb.BeamInfo.REAO, 0))
            {
                // With both edges available, both projections must succeed or nothing changes.
                if (rb.LEAC != null && rb.REAC != null)
                {
                    var curveLeft = rb.CreateOpositeCurveOnFaceByVerticalIntersection(rb.LEAC, rb.RightFace.FaceI.P);
                    var curveRight = rb.CreateOpositeCurveOnFaceByVerticalIntersection(rb.REAC, rb.LeftFace.FaceI.P);
                    if (curveLeft != null && curveRight != null)
                    {
                        double angleLeftRot = 0, angleLeftHor = 0, angleRightRot = 0, angleRightHor = 0;
                        if (RoofBeamM.CalculateEndAngleRotatedAndHorizontal(
                                rb.LC, curveLeft, PositionSide.Right, rb.RightFace, out angleLeftRot, out angleLeftHor) &&
                            RoofBeamM.CalculateEndAngleRotatedAndHorizontal(
                                rb.LC, curveRight, PositionSide.Left, rb.LeftFace, out angleRightRot, out angleRightHor))
                        {
                            // The side with the smaller horizontal angle is the one that sets the
                            // pair of angles.
                            if (angleLeftHor < angleRightHor)
                            {
                                rb.BeamInfo.REA = Math.PI / 2 - angleLeftRot;
                                rb.BeamInfo.REAH = Math.PI / 2 - angleLeftHor;
                                rb.BeamInfo.LEA = Math.PI - rb.BeamInfo.REA;
                                rb.BeamInfo.LEAH = Math.PI - rb.BeamInfo.REAH;
                            }
                            else
                            {
                                rb.BeamInfo.LEA = Math.PI / 2 - angleRightRot;
                                rb.BeamInfo.LEAH = Math.PI / 2 - angleRightHor;
                                rb.BeamInfo.REA = Math.PI - rb.BeamInfo.LEA;
                                rb.BeamInfo.REAH = Math.PI - rb.BeamInfo.LEAH;
                            }
                        }
                    }
                }
                else if (rb.LEAC != null)
                {
                    // With only the left end edge, its projection on the right face sets `REA` and
                    // `REAH`, and `LEA` and `LEAH` are their supplements.
                    var curveLeft = rb.CreateOpositeCurveOnFaceByVerticalIntersection(rb.LEAC, rb.RightFace.FaceI.P);
                    if (curveLeft != null)
                    {
                        double angleLeftRot = 0, angleLeftHor = 0;
                        if (RoofBeamM.CalculateEndAngleRotatedAndHorizontal(
                                rb.LC, curveLeft, PositionSide.Right, rb.RightFace, out angleLeftRot, out angleLeftHor))
                        {
                            rb.BeamInfo.REA = Math.PI / 2 - angleLeftRot;
                            rb.BeamInfo.REAH = Math.PI / 2 - angleLeftHor;
                            rb.BeamInfo.LEA = Math.PI - rb.BeamInfo.REA;
                            rb.BeamInfo.LEAH = Math.PI - rb.BeamInfo.REAH;
                        }
                    }
                }
                else if (rb.REAC != null)
                {
                    // With only the right end edge, its projection on the left face sets `LEA` and
                    // `LEAH`, and `REA` and `REAH` are their supplements.
                    var curveRight = rb.CreateOpositeCurveOnFaceByVerticalIntersection(rb.REAC, rb.LeftFace.FaceI.P);
                    if (curveRight != null)
                    {
                        double angleRightRot = 0; double angleRightHor = 0;
                        if (RoofBeamM.CalculateEndAngleRotatedAndHorizontal(
                                rb.LC, curveRight, PositionSide.Left, rb.LeftFace, out angleRightRot, out angleRightHor))
                        {
                            rb.BeamInfo.LEA = Math.PI / 2 - angleRightRot;
                            rb.BeamInfo.LEAH = Math.PI / 2 - angleRightHor;
                            rb.BeamInfo.REA = Math.PI - rb.BeamInfo.LEA;
                            rb.BeamInfo.REAH = Math.PI - rb.BeamInfo.LEAH;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For sash beams, a start angle of 0 or 180 is replaced with the end angle on the same
        /// side, provided that end angle is non-zero. End angles above π/2 are shifted by −π. For
        /// example, `LEA` = 2.0 gives `LSA` = 2.0 − 3.1416 = −1.1416, while `LEA` = 1.0 is copied
        /// unchanged.
        /// </summary>
        private void RecalculateStartAngleByEndIfNeeded(RoofBeamM rb)
        {
            if (AngleUtils.Is0Or180(rb.BeamInfo.LSA) &&
                !DoubleUtilities.IsDoublesEqual(rb.BeamInfo.LEA, 0))
            {
                if (rb.BeamInfo.LEA > Math.PI / 2)
                {
                    rb.BeamInfo.LSA = rb.BeamInfo.LEA - Math.PI;
                    rb.BeamInfo.LSAH = rb.BeamInfo.LEAH - Math.PI;
                }
                else
                {
                    rb.BeamInfo.LSA = rb.BeamInfo.LEA;
                    rb.BeamInfo.LSAH = rb.BeamInfo.LEAH;
                }
            }

            // The right side follows the same rule, using `RSA` and `REA`.
            if (AngleUtils.Is0Or180(rb.BeamInfo.RSA) &&
                !DoubleUtilities.IsDoublesEqual(rb.BeamInfo.REA, 0))
            {
                if (rb.BeamInfo.REA > Math.PI / 2)
                {
                    rb.BeamInfo.RSA = rb.BeamInfo.REA - Math.PI;
                    rb.BeamInfo.RSAH = rb.BeamInfo.REAH - Math.PI;
                }
                else
                {
                    rb.BeamInfo.RSA = rb.BeamInfo.REA;
                    rb.BeamInfo.RSAH = rb.BeamInfo.REAH;
                }
            }
        }

        /// <summary>
        /// Compares the maximum ridge height of both hosts. The higher one, or `HostSplitM1` on a
        /// tie, becomes `main`, and its connection face becomes `mainFace`. For example, heights 12
        /// and 10 make `HostSplitM1` main.
        /// </summary>
        private void DefineMainHost(ConnectedHostSplitModels item, ref HostSplitM main, ref HostSplitM secondary, ref HostFaceM mainFace, ref HostFaceM secondaryFace)
        {
            double h1 = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(item.HostSplitM1.HostModel.HostElement, BuiltInParameter.ACTUAL_MAX_RIDGE_HEIGHT_PARAM);
            double h2 = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(item.HostSplitM2.HostModel.HostElement, BuiltInParameter.ACTUAL_MAX_RIDGE_HEIGHT_PARAM);

            // A zero height on either host leaves every ref argument unchanged.
            if (!DoubleUtilities.IsDoublesEqual(h1,0) && !DoubleUtilities.IsDoublesEqual(h2,0))
            {
                if (DoubleUtilities.IsMoreOrEqual(h1, h2))
                {
                    main = item.HostSplitM1;
                    secondary = item.HostSplitM2;
                    mainFace = item.ConnectionFace1;
                    secondaryFace = item.ConnectionFace2;
                }
                else
                {
                    main = item.HostSplitM2;
                    secondary = item.HostSplitM1;
                    mainFace = item.ConnectionFace2;
                    secondaryFace = item.ConnectionFace1;
                }
            }
        }
    }
}
