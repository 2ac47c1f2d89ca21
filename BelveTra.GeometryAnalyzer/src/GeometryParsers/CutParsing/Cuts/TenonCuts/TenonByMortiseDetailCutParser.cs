/*
 * Turns a mortise-type detail family instance that cuts a beam into cut records. For most details,
 * it builds one Tenon from the detail's CNC parameters and the beam's side planes. For a "shoulder
 * mortise" detail, it builds SeatCut records from the faces the detail cut into the beam.
 * Calculate chooses the path by the detail's command name, then sends any drill details nested in
 * the same element to the injected drill parser. CreateTenonByCombinedCuts finds the cut faces
 * aligned with the detail's width and length axes, finds the beam face that joins them, and passes
 * each face pair to CreateTenonsSideCut, which emits one to three seat cuts depending on an angle
 * to the fence side. A separate static pair of helpers moves BP's Left and Right planes outward to
 * reach the corner points of "mortise" rounded tenons, and every method falls back to an empty
 * list, null or the current BP when an exception is thrown.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts
{
    /// <summary>
    /// Implements ICutParser for mortise-type details; an instance only holds the optional drill
    /// parser, while the static helpers can be called without one.
    /// </summary>
    public class TenonByMortiseDetailCutParser : ICutParser
    {
        /// <summary>
        /// Receives the drill cuts found inside the same detail; when null, Calculate skips drill
        /// extraction entirely.
        /// </summary>
        private ICutParser _drillByDetailParser;

        public TenonByMortiseDetailCutParser(ICutParser drillByDetailParser)
        {
            _drillByDetailParser = drillByDetailParser;
        }

        /// <summary>
        /// Returns an empty list when the cutting element is null or not a mortise element. Any
        /// exception thrown along the way also yields a fresh empty list, discarding tenons already
        /// collected.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                var results = new List<ICut>();

                // The `as FamilyInstance` cast yields null for other element types, which
                // IsMortiseElement receives as is.
                if(cut.CuttingElement != null &&
                    MortiseByMortiseDetailCutParser.IsMortiseElement(cut.CuttingElement as FamilyInstance))
                {
                    var commandName = CutsByDetailsHelperUtils.GetDetailCommandName(cut.CuttingElement);

                    // The command name is lower-cased before matching, so "Shoulder Mortise" and
                    // "shoulder mortise" take the same branch.
                    switch (commandName.ToLower())
                    {
                        case "shoulder mortise":
                            // A Left cut position maps to Positive orientation and every other
                            // position, including Unknown, maps to Negative; this choice later
                            // decides which side is fence and which is table.
                            var tenons = CreateTenonByCombinedCuts(
                                beam, cut, cut.Position == CutPosition.Left
                                    ? VectorDirection.Positive : VectorDirection.Negative);

                            if (!CollectionUtils.IsNullOrEmptyIList(tenons))
                            {
                                results.AddRange(tenons);
                            }
                            break;

                        default:
                            // Any other command name yields a single tenon computed from the
                            // detail's own location and CNC parameters, with the same
                            // Left-to-Positive mapping.
                            var tenon = CreateTenonFromElement(beam, cut.CuttingElement as FamilyInstance,
                                cut.Position == CutPosition.Left
                                ? VectorDirection.Positive : VectorDirection.Negative);
                            if (tenon != null)
                            {
                                results.Add(tenon);
                            }
                            break;
                    }

                    // Drill details are pulled from the same family instance after the tenon, so
                    // the result list holds tenon or seat cuts first and drill cuts after them.
                    if (_drillByDetailParser != null)
                    {
                        var drills = DrillCutByDetailParser.ExtractDrillDetailsCuts(cut.CuttingElement as FamilyInstance);
                        if (!CollectionUtils.IsNullOrEmptyIList(drills))
                        {
                            foreach (var dr in drills)
                            {
                                // Each extracted drill CutInfo is parsed against the same beam,
                                // and every drill's cuts are appended in extraction order.
                                results.AddRange(_drillByDetailParser.Calculate(beam, dr));
                            }
                        }
                    }
                }

                return results;
            }
            catch { }

            return new List<ICut>();
        }

        /// <summary>
        /// Builds one Tenon, or returns null when the beam or detail is null, the location is null,
        /// "CNC Length" is zero, no side plane or position is found, or either side plane is
        /// missing. All points and directions are moved by the beam's applied transform first, so
        /// the Tenon is expressed in the beam's frame.
        /// </summary>
        public static Tenon CreateTenonFromElement(
            IParsedElement beamM, FamilyInstance tenon, VectorDirection orientation)
        {
            try
            {
                if (beamM != null && tenon != null)
                {
                    var transform = Transform.Identity;

                    // The identity transform is kept unless PV carries a different
                    // AppliedTransform, in which case every detail point and vector below passes
                    // through it.
                    if (beamM.PV.AppliedTransform != Transform.Identity)
                    {
                        transform = beamM.PV.AppliedTransform;
                    }

                    var location = transform.OfPoint(
                        CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon));

                    // "CNC Length" is read from the instance or its type; a zero length causes an
                    // early null return at the next check.
                    var tLenght = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Length"));

                    if (location != null && !DoubleUtilities.IsDoublesEqual(0, tLenght))
                    {
                        var lenghtDirection = transform.OfVector(
                            CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon));
                        var widthDirection = transform.OfVector(
                            CutsByDetailsHelperUtils.GetDetailWidthDirection(tenon));

                        // The start point lies half the length behind the connector along the
                        // length direction. For example, with "CNC Length" = 0.4, the start point
                        // is 0.2 behind the location.
                        var startP = location + lenghtDirection.Negate() * (tLenght / 2);

                        // Picks the beam side plane whose direction is closest to the reversed
                        // length direction. The Left normal is passed for Positive orientation and
                        // the Right normal for Negative.
                        var cutPositionPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(
                                    lenghtDirection.Negate(),
                                    orientation == VectorDirection.Positive ?
                                    beamM.BP.Left.Normal : beamM.BP.Right.Normal);

                        if (cutPositionPlane != null)
                        {
                            // An Unknown position stops the build and returns null.
                            var position = beamM.BP.FindPositionByNormal(cutPositionPlane.Normal);

                            if (position != CutPosition.Unknown)
                            {
                                Plane leftP = null;
                                Plane rightP = null;

                                // Fills leftP and rightP by reference for the chosen cut plane;
                                // both must be found before a Tenon is created.
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane,
                                    ref leftP, ref rightP);

                                if (leftP != null && rightP != null)
                                {
                                    var tCut = new Tenon();

                                    tCut.Orientation = orientation;

                                    tCut.Point = startP;
                                    // The opposite point comes from the mortise helper,
                                    // transformed the same way as the location.
                                    tCut.PointOposite = transform.OfPoint(
                                        MortiseByMortiseDetailCutParser.OpositeSideLocationPoint(tenon));

                                    tCut.Width = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Width"));

                                    tCut.Shape = CutsByDetailsHelperUtils.GetShapeFromCNCShapeParameter(tenon);
                                    tCut.Radius = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Corner radius"));
                                    tCut.Depth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Depth"));

                                    // CrossMeas is the perpendicular distance from the start point
                                    // to the right-side plane, found by projecting the point onto
                                    // that plane.
                                    tCut.CrossMeas = startP.DistanceTo(ProjectionUtils.PointProjectionOnPlane(rightP, startP));

                                    // This plane's normal is the reference for the bevel in both
                                    // orientations below.
                                    var diagonalPlane = beamM.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(cutPositionPlane);

                                    tCut.Angle = Math.PI / 2;

                                    // Positive and Negative orientation swap the order of
                                    // arguments and negate directions, so that Angle and Bevel are
                                    // measured from the matching side.
                                    if (orientation == VectorDirection.Positive)
                                    {
                                        tCut.Angle = AngleUtils.GetAngleOnPlane(lenghtDirection,
                                            beamM.BP.Right.Normal, rightP.Normal, false, false, false);
                                        tCut.Bevel = AngleUtils.GetAngleOnPlane(widthDirection,
                                            diagonalPlane.Normal, lenghtDirection, false, true, false);
                                    }
                                    else
                                    {
                                        tCut.Angle = AngleUtils.GetAngleOnPlane(beamM.BP.Left.Normal,
                                            lenghtDirection, rightP.Normal, false, false, false);
                                        tCut.Bevel = AngleUtils.GetAngleOnPlane(diagonalPlane.Normal.Negate(),
                                            widthDirection, lenghtDirection.Negate(), false, true, false);
                                    }

                                    // Bevels above π/2 are wrapped down by a full turn. For
                                    // example, 3π/2 becomes −π/2, while values up to π/2 are kept.
                                    if(tCut.Bevel > Math.PI / 2)
                                    {
                                        tCut.Bevel -= 2 * Math.PI;
                                    }

                                    tCut.Position = position;
                                    // The segment from the connector location back to the start
                                    // point is intersected with the cut position plane; the flag
                                    // passed as true is forwarded to CurvePlaneIntersection.
                                    var intP = IntersectionUtils.CurvePlaneIntersection(
                                                LineUtils.NewLineBound(location, startP), cutPositionPlane, true);
                                    // Offset is how far the start point lies from that
                                    // intersection, and DistanceFromStart1 is measured from the
                                    // intersection, not from the start point.
                                    tCut.Offset = startP.DistanceTo(intP);
                                    tCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(
                                        intP, beamM.BP.StartPlaneForDistance);
                                    tCut.Length = tLenght;
                                    tCut.Rotation = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Rotation"));
                                    tCut.CutPositionPlane = cutPositionPlane;
                                    tCut.LeftSidePlane = leftP;
                                    tCut.RightSidePlane = rightP;

                                    return tCut;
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
        /// Handles "shoulder mortise" details. It requires a non-null beam, a FamilyInstance
        /// detail, at least one cut face and a location connector, otherwise it returns an empty
        /// list. The detail directions are used as read, without PV's transform.
        /// </summary>
        private List<ICut> CreateTenonByCombinedCuts(
            IParsedElement beamM, CutInfo cutInfo, VectorDirection orientation)
        {
            var results = new List<ICut>();

            try
            {
                var detail = cutInfo.CuttingElement as FamilyInstance;

                if (beamM != null && detail != null && !CollectionUtils.IsNullOrEmptyIList(cutInfo.CutFaces))
                {   
                    // The connector is only checked for existence; its value is not used further.
                    var connector = CutsByDetailsHelperUtils.GetDetailsLocationConnector(detail);

                    if (connector != null)
                    {
                        var normal = CutsByDetailsHelperUtils.GetDetailNormal(detail);
                        var lenghtDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(detail);
                        var widthDirection = CutsByDetailsHelperUtils.GetDetailWidthDirection(detail);

                        if (normal != null && lenghtDirection != null && widthDirection != null)
                        {
                            var sideFaces = new List<FaceInfo>();

                            // Cut faces are matched by N against ±width direction (the two sides)
                            // and ±length direction (top and bottom). Any of the four may be
                            // missing, and Find returns only the first match for each.
                            var sideF1 = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(widthDirection));
                            if (sideF1 != null)
                            {
                                sideFaces.Add(sideF1);
                            }
                            var sideF2 = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(widthDirection.Negate()));
                            if (sideF2 != null)
                            {
                                sideFaces.Add(sideF2);
                            }
                            var topF = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(lenghtDirection));
                            if (topF != null)
                            {
                                sideFaces.Add(topF);
                            }
                            var bottomF = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(lenghtDirection.Negate()));
                            if (bottomF != null)
                            {
                                sideFaces.Add(bottomF);
                            }

                            // At least two matched faces are needed because the filter below
                            // indexes sideFaces[0] and [1]. When a width face is missing, those
                            // two can be a width face and a length face.
                            if (!CollectionUtils.IsNullOrEmptyIList(sideFaces) && sideFaces.Count > 1)
                            {
                                // Positive orientation uses Left as fence and Right as table;
                                // Negative swaps them.
                                var fencePlane = orientation == VectorDirection.Positive
                                    ? beamM.BP.Left : beamM.BP.Right;
                                var tablePlane = orientation == VectorDirection.Positive
                                    ? beamM.BP.Right : beamM.BP.Left;

                                // Candidate base faces are planar beam faces outside BF that are
                                // joined to both of the first two matched faces, compared by GUID.
                                var tenonFaces = beamM.Faces.FindAll(
                                    fi =>
                                    fi.F is PlanarFace &&
                                    !beamM.BF.Contains(fi) &&
                                    fi.JoinedFaces.Any(j => j.JoinedFace.GUID == sideFaces[0].GUID) &&
                                    fi.JoinedFaces.Any(j => j.JoinedFace.GUID == sideFaces[1].GUID)
                                    );

                                if (!CollectionUtils.IsNullOrEmptyIList(tenonFaces))
                                {
                                    // Top and bottom faces are removed so that a length-axis face
                                    // cannot become the base face. The `?.` lets a missing top or
                                    // bottom face be skipped without throwing.
                                    tenonFaces.RemoveAll(fi => fi.GUID == topF?.GUID || fi.GUID == bottomF?.GUID);

                                    // Orders the candidates by face center along the fence normal
                                    // from the table plane origin, and takes the first as the base
                                    // face.
                                    tenonFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(
                                        tenonFaces, tablePlane.Origin, fencePlane.Normal, null);

                                    var curTenon = tenonFaces.FirstOrDefault();

                                    if (curTenon!= null)
                                    {
                                        // All four faces are passed, including missing ones;
                                        // CreateTenonsSideCut returns an empty list for a null
                                        // face, so only the found faces produce seat cuts.
                                        results.AddRange(CreateTenonsSideCut(beamM, cutInfo,
                                            orientation, sideF1, curTenon));
                                        results.AddRange(CreateTenonsSideCut(beamM, cutInfo,
                                            orientation, sideF2, curTenon));
                                        results.AddRange(CreateTenonsSideCut(beamM, cutInfo,
                                            orientation, topF, curTenon));
                                        results.AddRange(CreateTenonsSideCut(beamM, cutInfo,
                                            orientation, bottomF, curTenon));
                                    }
                                }
                                else
                                {
                                    // When no face joins two side faces, each matched face looks
                                    // up its own base face separately.
                                    foreach (var sideFace in sideFaces)
                                    {
                                        if (sideFace != null)
                                        {
                                            results.AddRange(CreateTenonsSideCutFromSideFace(beamM, cutInfo,
                                                orientation, sideFace));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return results;
        }
        
        /// <summary>
        /// Finds a base face for a single cut face: the first planar, non-BF beam face joined to
        /// it, ordered the same way as in CreateTenonByCombinedCuts. Returns an empty list when
        /// none is found.
        /// </summary>
        private IEnumerable<ICut> CreateTenonsSideCutFromSideFace(IParsedElement beamM, CutInfo cutInfo, 
            VectorDirection orientation, FaceInfo sideF)
        {
            var results = new List<ICut>();

            try
            {
                var fencePlane = orientation == VectorDirection.Positive
                    ? beamM.BP.Left : beamM.BP.Right;
                var tablePlane = orientation == VectorDirection.Positive
                    ? beamM.BP.Right : beamM.BP.Left;

                var tenons = beamM.Faces.FindAll(fi =>
                    fi.F is PlanarFace &&
                    !beamM.BF.Contains(fi) &&
                    fi.JoinedFaces.Any(j => j.JoinedFace.GUID == sideF.GUID));

                if(!CollectionUtils.IsNullOrEmptyIList(tenons))
                {
                    tenons = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(
                        tenons, tablePlane.Origin, fencePlane.Normal, null);

                    var curTenon = tenons.FirstOrDefault();

                    if(curTenon != null)
                    {
                        return CreateTenonsSideCut(beamM, cutInfo, orientation, sideF, curTenon);
                    }
                }
            }
            catch { }

            return results;
        }

        /// <summary>
        /// Produces seat cuts for one cut face resting on a base face. It returns an empty list
        /// when sideF is null, the two faces share no edge, the derived direction vector is zero,
        /// or no side plane or position is found.
        /// </summary>
        private IEnumerable<ICut> CreateTenonsSideCut(IParsedElement beamM, CutInfo cutInfo,
            VectorDirection orientation, FaceInfo sideF, FaceInfo baseFace)
        {
            var results = new List<ICut>();

            try
            {
                if(sideF != null)
                {
                    // The shared edge between the cut face and the base face is the reference line
                    // for every point below.
                    var edge = FaceInfo.GetConnectionEdge(sideF, baseFace);

                    var curve = edge?.AsCurve();

                    if (curve != null)
                    {
                        // Moves the edge midpoint by the application's short-curve tolerance along
                        // sideF.N and puts the moved point on the base face's plane. The vector
                        // between the two points gives the in-plane direction of the cut face. If
                        // sideF.N is parallel to the base face normal, the vector is zero and
                        // nothing is produced.
                        var vector = curve.MiddlePoint().GetVector(
                            (curve.MiddlePoint() + sideF.N * beamM.E.Document.Application.ShortCurveTolerance)
                            .GetOnPlane(baseFace.P));

                        if (vector != null && !vector.AreEqual(XYZ.Zero))
                        {
                            // The cut position plane is the beam side whose direction is closest
                            // to sideF.N, with Right's normal as the second argument in both
                            // orientations.
                            var leftPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(
                                    sideF.N,
                                    beamM.BP.Right.Normal);

                            if (leftPlane != null)
                            {
                                var position = beamM.BP.FindPositionByNormal(leftPlane.Normal);

                                if(position != CutPosition.Unknown)
                                {
                                    Plane leftSidePlane = null;
                                    Plane rightSidePlane = null;

                                    beamM.BP.FindLeftRightSidePlanesForCutPossition(leftPlane,
                                        ref leftSidePlane, ref rightSidePlane);

                                    if(leftSidePlane != null && rightSidePlane != null)
                                    {
                                        // Fence side and base side follow orientation: Positive
                                        // uses Left as fence and the right side plane as base, and
                                        // Negative swaps them.
                                        var fenceSide = orientation == VectorDirection.Positive
                                                  ? beamM.BP.Left : beamM.BP.Right;
                                        var tableSide = orientation == VectorDirection.Positive
                                            ? beamM.BP.Right : beamM.BP.Left;
                                        var baseSide = orientation == VectorDirection.Positive ?
                                            rightSidePlane : leftSidePlane;

                                        // This angle of the in-plane vector against the fence
                                        // normal selects the branch. At π/2 or more, seat cuts are
                                        // taken from the cut face's extent; below π/2, they are
                                        // taken from the line where the base face meets the cut
                                        // plane.
                                        var angleToSide = vector.GetAngleOnPlane(fenceSide.Normal,
                                            baseSide.Normal);

                                        // The edge is cloned and made unbound so that its line
                                        // reaches the side planes even when the edge itself is
                                        // shorter.
                                        var curveSC = curve.Clone();
                                        curveSC.MakeUnbound();

                                        // intL and intR are where the edge line crosses the left
                                        // and right side planes, so every seat cut spans the full
                                        // width between them.
                                        var intL = curveSC.Intersect(leftSidePlane);
                                        var intR = curveSC.Intersect(rightSidePlane);

                                        // mp is the vertex of the cut face farthest from the edge
                                        // line, after duplicate points are removed. It sets how
                                        // far the face extends away from the edge.
                                        var mp = sideF.EdgesAll.GetPoints().GetDistinctPoints()
                                            .GetMostDistantPoint(curveSC);

                                        if(mp != null)
                                        {
                                            // mps is the foot of the perpendicular from mp to the
                                            // edge line; mpsV is the vector between them and gives
                                            // the direction in which the face extends from the
                                            // edge.
                                            var mps = mp.GetOnCurvePerpendicular(curveSC);
                                            var mpsV = mps.GetVector(mp);

                                            var lv = intR.GetVector(intL);

                                            var sl = mp.NewLine(lv);

                                            // The first seat cut uses the perpendicular extent
                                            // mpsd as its length. Its depth and distances are
                                            // measured from the middle of the four corners made by
                                            // shifting intL and intR along mpsV scaled by mpsd.
                                            if (angleToSide.IsMoreOrEqual(Math.PI / 2))
                                            {  
                                                var mpsd = mps.DistanceTo(mp);
                                                var intL1 = intL + mpsV * mpsd;
                                                var intR1 = intR + mpsV * mpsd;

                                                var mdp = new List<XYZ>() { intL, intR, intL1, intR1 }.GetMiddlePoint();

                                                // Each SeatCut records the cut face in its CutFaces
                                                // and the base face in AddedFacesDuringParse, so
                                                // both faces are tied to this cut.
                                                var seatCut = new SeatCut(new CutInfo()
                                                {
                                                    CutFaces = new List<FaceInfo>() { sideF },
                                                });
                                                seatCut.CutData.AddedFacesDuringParse.Add(baseFace);

                                                seatCut.Type = CutType.SeatCut;
                                                seatCut.Position = position;
                                                seatCut.CutPositionPlane = leftPlane;
                                                seatCut.LeftSidePlane = leftSidePlane;
                                                seatCut.RightSidePlane = rightSidePlane;
                                                seatCut.CenterFace = sideF;
                                                seatCut.CutLenght = mpsd;
                                                seatCut.CutDepth = mdp.DistanceTo(leftPlane);
                                                seatCut.DistanceFromStart1 = mdp.DistanceTo(
                                                    beamM.BP.StartPlaneForDistance, true);
                                                seatCut.DistanceFromReferenceSide = mdp.DistanceTo(rightSidePlane);
                                                seatCut.Angle = mpsV.GetAngleOnPlane(
                                                    rightSidePlane.Normal, leftPlane.Normal);
                                                seatCut.Bevel = 0;
                                                seatCut.RotationAngle = 0;
                                                results.Add(seatCut);

                                                // Only when the angle is strictly greater than π/2
                                                // is a second seat cut added. Its corners are
                                                // shifted along the base face normal instead, and
                                                // its rotation is the excess over a right angle. For
                                                // example, an angle of 2π/3 gives a RotationAngle of
                                                // π/6. At exactly π/2, only one cut is made.
                                                if (angleToSide.IsMoreAndNotEqual(Math.PI / 2))
                                                {
                                                    var intL2 = intL + baseFace.N * mpsd;
                                                    var intR2 = intR + baseFace.N * mpsd;

                                                    var mdp1 = new List<XYZ>() { intL, intR, intL2, intR2 }.GetMiddlePoint();

                                                    var seatCut1 = new SeatCut(new CutInfo()
                                                    {
                                                        CutFaces = new List<FaceInfo>() { sideF },
                                                    });
                                                    seatCut1.CutData.AddedFacesDuringParse.Add(baseFace);

                                                    seatCut1.Type = CutType.SeatCut;
                                                    seatCut1.Position = position;
                                                    seatCut1.CutPositionPlane = leftPlane;
                                                    seatCut1.LeftSidePlane = leftSidePlane;
                                                    seatCut1.RightSidePlane = rightSidePlane;
                                                    seatCut1.CenterFace = sideF;
                                                    seatCut1.CutLenght = seatCut.CutLenght;
                                                    seatCut1.CutDepth = mdp1.DistanceTo(leftPlane);
                                                    seatCut1.DistanceFromStart1 = mdp1.DistanceTo(
                                                        beamM.BP.StartPlaneForDistance, true);
                                                    seatCut1.DistanceFromReferenceSide = mdp1.DistanceTo(rightSidePlane);
                                                    seatCut1.Angle = seatCut.Angle;
                                                    seatCut1.Bevel = 0;
                                                    seatCut1.RotationAngle = angleToSide - Math.PI / 2;
                                                    results.Add(seatCut1);
                                                }
                                            }
                                            else
                                            {
                                                // The below-π/2 branch gives two seat cuts, or none
                                                // when the base face plane and the cut position
                                                // plane do not intersect.
                                                var curve2 = baseFace.P.Intersect(leftPlane);

                                                if (curve2 != null)
                                                {
                                                    // The meeting line is clipped at the left and right
                                                    // side planes, and both points are projected onto
                                                    // the cut face's plane before the segment between
                                                    // them is built.
                                                    var intL1 = curve2.Intersect(leftSidePlane);
                                                    var intR1 = curve2.Intersect(rightSidePlane);

                                                    intL1 = sideF.P.Project(intL1);
                                                    intR1 = sideF.P.Project(intR1);

                                                    var curve3 = intL1.NewLine(intR1, true);

                                                    var curve4 = curve3.Clone();
                                                    curve4.MakeUnbound();

                                                    // offset is the perpendicular distance from the
                                                    // farthest face vertex to that segment's unbounded
                                                    // line. It becomes the first cut's length and the
                                                    // shift applied along mpsV.
                                                    var offset = mp.DistanceTo(mp.GetOnCurvePerpendicular(curve4));

                                                    var intL2 = intL1 + mpsV * offset;
                                                    var intR2 = intR1 + mpsV * offset;

                                                    var mdp1 = new List<XYZ>() { intL1, intR1, intL2, intR2 }.GetMiddlePoint();

                                                    var seatCut1 = new SeatCut(new CutInfo()
                                                    {
                                                        CutFaces = new List<FaceInfo>() { sideF },
                                                    });
                                                    seatCut1.CutData.AddedFacesDuringParse.Add(baseFace);

                                                    seatCut1.Type = CutType.SeatCut;
                                                    seatCut1.Position = position;
                                                    seatCut1.CutPositionPlane = leftPlane;
                                                    seatCut1.LeftSidePlane = leftSidePlane;
                                                    seatCut1.RightSidePlane = rightSidePlane;
                                                    seatCut1.CenterFace = sideF;
                                                    seatCut1.CutLenght = offset;
                                                    seatCut1.CutDepth = mdp1.DistanceTo(leftPlane);
                                                    seatCut1.DistanceFromStart1 = mdp1.DistanceTo(
                                                        beamM.BP.StartPlaneForDistance, true);
                                                    seatCut1.DistanceFromReferenceSide = mdp1.DistanceTo(rightSidePlane);
                                                    seatCut1.Angle = mpsV.GetAngleOnPlane(
                                                        rightSidePlane.Normal, leftPlane.Normal);
                                                    seatCut1.Bevel = 0;
                                                    seatCut1.RotationAngle = 0;
                                                    results.Add(seatCut1);

                                                    // mdp3 is how far the middle of the projected
                                                    // segment lies from the base face plane. The second
                                                    // cut uses it as its length and as the shift of intL
                                                    // and intR along the base face normal.
                                                    var mp1 = curve3.MiddlePoint();
                                                    var mpp = baseFace.P.Project(mp1);
                                                    var mdp3 = mp1.DistanceTo(mpp);

                                                    var intL3 = intL + baseFace.N * mdp3;
                                                    var intR3 = intR + baseFace.N * mdp3;

                                                    var mdp2 = new List<XYZ>() { intL, intR, intL3, intR3 }.GetMiddlePoint();

                                                    var seatCut2 = new SeatCut(new CutInfo()
                                                    {
                                                        CutFaces = new List<FaceInfo>() { sideF },
                                                    });
                                                    seatCut2.CutData.AddedFacesDuringParse.Add(baseFace);

                                                    seatCut2.Type = CutType.SeatCut;
                                                    seatCut2.Position = position;
                                                    seatCut2.CutPositionPlane = leftPlane;
                                                    seatCut2.LeftSidePlane = leftSidePlane;
                                                    seatCut2.RightSidePlane = rightSidePlane;
                                                    seatCut2.CenterFace = sideF;
                                                    seatCut2.CutLenght = mdp3;
                                                    seatCut2.CutDepth = mdp2.DistanceTo(leftPlane);
                                                    seatCut2.DistanceFromStart1 = mdp2.DistanceTo(
                                                        beamM.BP.StartPlaneForDistance, true);
                                                    seatCut2.DistanceFromReferenceSide = mdp2.DistanceTo(rightSidePlane);
                                                    seatCut2.Angle = seatCut1.Angle;
                                                    seatCut2.Bevel = 0;
                                                    // The rotation of the second cut is measured on the
                                                    // left side plane for Positive orientation and on
                                                    // the right side plane for Negative orientation.
                                                    var plane_ = leftSidePlane;
                                                    if(orientation == VectorDirection.Negative)
                                                    {
                                                        plane_ = rightSidePlane;
                                                    }
                                                    seatCut2.RotationAngle = fenceSide.Normal.GetAngleOnPlane(
                                                        baseFace.N, plane_);
                                                    // Rotations above π are wrapped by a full turn. For
                                                    // example, 4π/3 becomes −2π/3.
                                                    if (seatCut2.RotationAngle > Math.PI)
                                                    {
                                                        seatCut2.RotationAngle -= 2 * Math.PI;
                                                    }
                                                    results.Add(seatCut2);
                                                }

                                            }                                            
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return results;
        }

        /// <summary>
        /// Mutates parsedBeam.BP and returns it. When any qualifying tenon corner extends past Left
        /// or Right, that plane is replaced by one with the same normal through the extreme point.
        /// On an exception, BP is returned with whatever change was already made.
        /// </summary>
        public static BoundingPlanes CorrectLeftRightBoundingPlanes(IParsedBeam parsedBeam)
        {
            try
            {
                // Only RoundedTenonByTenonMortise cutouts whose detail command name is "mortise"
                // in any case qualify; a null command name is excluded by the `?.`.
                var tenons = parsedBeam.InitialCutouts.FindAll(x =>
                    x.Type == CutType.RoundedTenonByTenonMortise &&
                    CutsByDetailsHelperUtils.GetDetailCommandName(x.CuttingElement)?.ToLower() == "mortise");

                if (!CollectionUtils.IsNullOrEmptyIList(tenons))
                {
                    var points = new List<XYZ>();
                    foreach (var t in tenons)
                    {
                        points.AddRange(CollectTenonByMortiseBoudingPoints(t.CuttingElement as FamilyInstance));
                    }

                    // Points are projected onto the table side plane and then onto the fence side
                    // plane, so only their spread between Left and Right is compared.
                    points = parsedBeam.BP.TableSide.Project(points);
                    points = parsedBeam.BP.FenceSide.Project(points);

                    // The two points farthest apart are ordered along Right's normal; the first is
                    // taken as the left extreme and the second as the right extreme.
                    var ordered = points.GetMostDistantTwoPoints().OrderPoints(parsedBeam.BP.Right.Normal);

                    var leftPoint = ordered[0];
                    var rightPoint = ordered[1];

                    // Each plane is moved only when its extreme point satisfies
                    // IsPointInFrontOfPlane, so a plane that already encloses the tenons keeps its
                    // position.
                    if (leftPoint.IsPointInFrontOfPlane(parsedBeam.BP.Left))
                    {
                        parsedBeam.BP.Left = PlaneUtils.NewPlane(parsedBeam.BP.Left.Normal, leftPoint);
                    }

                    if(rightPoint.IsPointInFrontOfPlane(parsedBeam.BP.Right))
                    {
                        parsedBeam.BP.Right = PlaneUtils.NewPlane(parsedBeam.BP.Right.Normal, rightPoint);
                    }
                }
            }
            catch { }

            return parsedBeam.BP;
        }

        /// <summary>
        /// Returns five points for a tenon detail: the connector point pushed along the detail
        /// normal by "CNC Depth", and the four corners of a Length-by-Width rectangle centered on
        /// it. The points are left untransformed. On an exception the list is returned as built so
        /// far, which is empty because points are added only at the end.
        /// </summary>
        private static List<XYZ> CollectTenonByMortiseBoudingPoints(FamilyInstance tenon)
        {
            var results = new List<XYZ>();

            try
            {
                var bPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon);
                var normal = CutsByDetailsHelperUtils.GetDetailNormal(tenon);
                var lengthDIr = CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon);
                var widthDir = CutsByDetailsHelperUtils.GetDetailWidthDirection(tenon);

                var lenght = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Length"));
                var width = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Width"));
                var depth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Depth"));

                bPoint += normal * depth;

                // p1 is the corner half a length and half a width behind the center, p2 lies one
                // width across, and p3 and p4 lie one length further. For example, with Length 0.4
                // and Width 0.2, p1 = center − 0.2·length − 0.1·width.
                var p1 = bPoint + lengthDIr.Negate() * (lenght / 2d) + widthDir.Negate() * (width / 2d);
                var p2 = p1 + widthDir * width;
                var p3 = p1 + lengthDIr * lenght;
                var p4 = p2 + lengthDIr * lenght;

                results.Add(bPoint);
                results.Add(p1);
                results.Add(p2);
                results.Add(p3);
                results.Add(p4);
            }
            catch { }

            return results;
        }
    }
}
