/*
 * Turns a cutting family instance into seat-cut records for a beam, provided the instance is
 * recognized as a mortise element. Calculate reads the detail's command name. The name "shoulder
 * mortise" is built here, and any other name is handed to the injected general tenon parser.
 * CreateTenonByCombinedCuts finds the detail's cut faces whose normals match its width and length
 * directions. It then picks one beam face joined to them and calls CreateTenonsSideCut once per
 * face. If no such beam face exists, it falls back to CreateTenonsSideCutFromSideFace. Drill cuts
 * from the same detail are then appended through the injected drill parser. Each calculation
 * method catches every exception and returns whatever it has collected, so failures give empty or
 * partial lists rather than throwing.
 */
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Face = Autodesk.Revit.DB.Face;

/*
 Тут созаются вырезы для блока в балку, с кототроми в зеркале совпадает мортиза по детали через процедуру генерации подходящих вырезов
*/

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.TenonCuts
{
    /// <summary>
    /// Implements ICutParser, so other parsers can hold it and call it through that interface
    /// alone.
    /// </summary>
    public class TenonByMortiseDetailCutParserBTL : ICutParser
    {
        /// <summary>
        /// Document container, used only to regenerate the document just before the extra cut is
        /// searched for in the obtuse-angle branch.
        /// </summary>
        private DocumentContainer _docH;
        /// <summary>
        /// Receives every mortise element whose detail name is not "shoulder mortise", together
        /// with the original beam and cut info.
        /// </summary>
        private ICutParser _generalTenonCutParser;
        /// <summary>
        /// Receives each drill CutInfo extracted from the detail. When null, drilling is skipped
        /// and only seat cuts are returned.
        /// </summary>
        private ICutParser _drillByDetailParser;

        /// <summary>
        /// Stores the three references as given, with no null checks. A null drill parser is
        /// tolerated later, but a null general parser or document container would only fail inside
        /// the catch blocks.
        /// </summary>
        public TenonByMortiseDetailCutParserBTL(
            DocumentContainer docH,
            ICutParser generalTenonCutParser,
            ICutParser drillByDetailParser)
        {
            _docH = docH;
            _generalTenonCutParser = generalTenonCutParser;
            _drillByDetailParser = drillByDetailParser;
        }

        /// <summary>
        /// Returns an empty list when the cutting element is null, or when it is not recognized as
        /// a mortise element (a non-FamilyInstance reaches IsMortiseElement as null through the
        /// "as" cast). Any exception, including one thrown by the delegated parser, also gives an
        /// empty list.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                if (cut.CuttingElement != null &&
                    MortiseByMortiseDetailCutParser.IsMortiseElement(cut.CuttingElement as FamilyInstance))
                {
                    // получить имя детали
                    string detName = CutsByDetailsHelperUtils.GetDetailCommandName(cut.CuttingElement, false, "bririnex");
                    
                    // Lower-casing the name makes the match case-insensitive, so "Shoulder
                    // Mortise" and "SHOULDER MORTISE" both take the combined-cuts path.
                    switch (detName.ToLower())
                    {
                        case "shoulder mortise":
                            return CreateTenonByCombinedCuts(beam, cut);
                        default:
                            return _generalTenonCutParser.Calculate(beam, cut);

                    }
                }
                else
                {
                    return new List<ICut>();
                }
            }
            catch { }
            // Reached only after an exception, because every branch inside the try returns on its
            // own.
            return new List<ICut>();
        }

        /// <summary>
        /// Returns the seat cuts produced for the detail's faces, followed by the drill cuts. The
        /// two stages have separate try blocks, so a geometry failure still lets drilling run, and
        /// a drilling failure keeps the seat cuts already collected.
        /// </summary>
        private List<ICut> CreateTenonByCombinedCuts(
            IParsedElement beamM, 
            CutInfo cutInfo)
        {
            List<ICut> cuts = new List<ICut>();

            try
            {
                // положение детали в плоскости балки
                VectorDirection orientation = cutInfo.Position == CutPosition.Left ? VectorDirection.Left : VectorDirection.Right;

                // The orientation above maps any position other than Left, including Undefined, to
                // Right. Nothing is built unless the beam exists, the cutting element is a
                // FamilyInstance and the cut carries at least one face.
                if (beamM != null &&
                    cutInfo.CuttingElement is FamilyInstance detailE &&
                    !CollectionUtils.IsNullOrEmptyIList(cutInfo.CutFaces))
                {
                    // получить коннектор детали
                    FamilyInstance cirDetConn = CutsByDetailsHelperUtils.GetDetailsLocationConnector(detailE);

                    // Without a location connector no seat cuts are built, though the drilling
                    // stage below still runs.
                    if (cirDetConn != null)
                    {
                        // All three detail directions must be available. The width direction
                        // selects side faces and the length direction selects top and bottom
                        // faces, each matched by exact normal equality.
                        XYZ detailNormal = CutsByDetailsHelperUtils.GetDetailNormal(detailE);
                        XYZ lDir = CutsByDetailsHelperUtils.GetDetailLenghtDirection(detailE);
                        XYZ wDir = CutsByDetailsHelperUtils.GetDetailWidthDirection(detailE);

                        if (detailNormal != null && lDir != null && wDir != null)
                        {
                            // Faces are appended in the fixed order +width, −width, +length,
                            // −length, but only when found. So sideFaces[0] and sideFaces[1] are
                            // simply the first two found. If the −width face is missing, for
                            // example, they are the +width and +length faces.
                            List<FaceInfo> sideFaces = new List<FaceInfo>();

                            // Find returns only the first cut face whose normal equals the
                            // direction, so duplicate faces with the same normal are ignored.
                            var sideFace1 = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(wDir));

                            if (sideFace1 != null)
                                sideFaces.Add(sideFace1);

                            var sideFace2 = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(wDir.Negate()));

                            if (sideFace2 != null)
                                sideFaces.Add(sideFace2);

                            var topF = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(lDir));

                            if (topF != null)
                                sideFaces.Add(topF);

                            var bottomF = cutInfo.CutFaces.Find(fi => fi.N.AreEqual(lDir.Negate()));

                            if (bottomF != null)
                                sideFaces.Add(bottomF);

                            // At least two faces are required, because the beam-face search below
                            // reads sideFaces[0] and sideFaces[1] directly.
                            if (!CollectionUtils.IsNullOrEmptyIList(sideFaces) &&
                                sideFaces.Count > 1)
                            {
                                // pSide is the beam side plane on the detail's orientation side
                                // and pSide2 is the opposite one. Together they drive the ordering
                                // of candidate base faces.
                                Plane pSide = orientation == VectorDirection.Left ? beamM.BP.Left : beamM.BP.Right;
                                Plane pSide2 = orientation == VectorDirection.Left ? beamM.BP.Right : beamM.BP.Left;

                                // Candidates are planar beam faces not contained in beamM.BF that
                                // are joined, by GUID, to both of the first two detail faces
                                // found.
                                var sideOrientedFaces = beamM.Faces.FindAll(fi =>
                                    fi.F is PlanarFace &&
                                    !beamM.BF.Contains(fi, true, true, true, true, true, true, true, true) &&
                                    fi.JoinedFaces.Any(j => j.JoinedFace.GUID == sideFaces[0].GUID) &&
                                    fi.JoinedFaces.Any(j => j.JoinedFace.GUID == sideFaces[1].GUID));

                                // When no beam face joins both detail faces, the else branch
                                // processes each detail face on its own with a looser search. The
                                // top and bottom faces are removed from the candidates before
                                // ordering, so they cannot become the base face.
                                if (!CollectionUtils.IsNullOrEmptyIList(sideOrientedFaces))
                                {
                                    // отфильтровать верх и низ
                                    sideOrientedFaces.RemoveAll(fi => 
                                        fi.GUID == topF?.GUID || 
                                        fi.GUID == bottomF?.GUID);

                                    // отсортировать грани по нормали и выбрать первую
                                    sideOrientedFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(
                                        sideOrientedFaces,
                                        pSide2.Origin,
                                        pSide.Normal);

                                    // The base face is the first candidate after ordering by face
                                    // centre from the opposite side plane's origin along the
                                    // orientation side's normal. All four calls below share this
                                    // single base face.
                                    FaceInfo baseFace = sideOrientedFaces.FirstOrDefault();

                                    if (baseFace != null)
                                    {
                                        // Four calls, one per face slot. A face not found above is
                                        // passed as null and contributes nothing, because
                                        // CreateTenonsSideCut returns an empty list for a null
                                        // side face.
                                        cuts.AddRange(CreateTenonsSideCut(
                                            beamM,
                                            cutInfo,
                                            orientation,
                                            sideFace1,
                                            baseFace,
                                            PositionSide.Left));

                                        cuts.AddRange(CreateTenonsSideCut(
                                            beamM,
                                            cutInfo,
                                            orientation,
                                            sideFace2,
                                            baseFace,
                                            PositionSide.Right));

                                        cuts.AddRange(CreateTenonsSideCut(
                                            beamM,
                                            cutInfo,
                                            orientation,
                                            topF,
                                            baseFace,
                                            PositionSide.Top));

                                        cuts.AddRange(CreateTenonsSideCut(
                                            beamM,
                                            cutInfo,
                                            orientation,
                                            bottomF,
                                            baseFace,
                                            PositionSide.Bottom));
                                    }
                                }
                                else
                                {
                                    // Fallback path: each found face looks for its own base face
                                    // among beam faces joined to it alone.
                                    foreach (FaceInfo sideF in sideFaces.Where(x => x != null))
                                    {
                                        cuts.AddRange(CreateTenonsSideCutFromSideFace(
                                            beamM,
                                            cutInfo,
                                            orientation,
                                            sideF));
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch { }

            // обработка сверловки
            try
            {
                // Drill information is extracted from the cutting element even when the seat-cut
                // stage failed or produced nothing. A null or empty result adds no cuts.
                if (_drillByDetailParser != null)
                {
                    // извлечь информацию о сверловках
                    var drillCuts = DrillCutByDetailParser.ExtractDrillDetailsCuts(cutInfo.CuttingElement as FamilyInstance);

                    if (!CollectionUtils.IsNullOrEmptyIList(drillCuts))
                    {
                        // Every drill CutInfo is evaluated against the same beam, and its results
                        // are appended after the seat cuts in extraction order.
                        foreach (CutInfo drillCut in drillCuts)
                        {
                            cuts.AddRange(_drillByDetailParser.Calculate(beamM, drillCut));
                        }
                    }
                }
            }
            catch { }

            // The list holds seat cuts first, then drill cuts, and is empty when neither stage
            // produced anything.
            return cuts;
        }

        /// <summary>
        /// Single-face variant of the base-face search. It requires a join only to sideF, does not
        /// remove top or bottom faces, and tags the resulting cut position side as Undefined.
        /// </summary>
        private IEnumerable<ICut> CreateTenonsSideCutFromSideFace(
            IParsedElement beamM, 
            CutInfo cutInfo, VectorDirection orientation, 
            FaceInfo sideF)
        {
            List<ICut> cuts = new List<ICut>();

            try
            {
                // As in the combined search, ordering runs from the opposite side plane's origin
                // along the orientation side's normal. The first face after ordering becomes the
                // base face.
                Plane pSide = orientation == VectorDirection.Left ? beamM.BP.Left : beamM.BP.Right;
                Plane pSide2 = orientation == VectorDirection.Left ? beamM.BP.Right : beamM.BP.Left;

                var sideOrientedFaces = beamM.Faces.FindAll(fi =>
                    fi.F is PlanarFace &&
                    !beamM.BF.Contains(fi, true, true, true, true, true, true, true, true) &&
                    fi.JoinedFaces.Any(j => j.JoinedFace.GUID == sideF.GUID));

                if (!CollectionUtils.IsNullOrEmptyIList(sideOrientedFaces))
                {
                    // отсортировать грани по нормали и выбрать первую
                    sideOrientedFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(
                        sideOrientedFaces,
                        pSide2.Origin,
                        pSide.Normal);

                    FaceInfo baseFace = sideOrientedFaces.FirstOrDefault();

                    if (baseFace != null)
                    {
                        cuts.AddRange(CreateTenonsSideCut(
                                            beamM,
                                            cutInfo,
                                            orientation,
                                            sideF,
                                            baseFace,
                                            PositionSide.Undefined));
                    }
                }
            }
            catch { }

            return cuts;
        }

        /// <summary>
        /// Builds the seat cuts for one detail face against the chosen base face. The connection
        /// edge between them is intersected with the beam's left and right side planes, and its far
        /// extent is measured to the side face's most distant vertex. An angle check then picks one
        /// of three branches: exactly π/2 gives one cut, above π/2 gives the cut plus an extra cut,
        /// and below π/2 gives only the extra cut. Each cut keeps sideF as its centre face and
        /// records baseFace as an added face.
        /// </summary>
        private IEnumerable<ICut> CreateTenonsSideCut(
            IParsedElement beamM,
            CutInfo cutInfo,
            VectorDirection orientation,
            FaceInfo sideF,
            FaceInfo baseFace,
            PositionSide sideFacePositionSide)
        {
            List<ICut> cuts = new List<ICut>();

            try
            {

                // A null side face, which happens when that slot was not found, yields an empty
                // list.
                if (sideF != null)
                {
                    // The shared edge of the side face and base face, taken as a curve. When the
                    // faces share no edge, nothing is produced.
                    Curve connectEdge = FaceInfo.GetConnectionEdge(sideF, baseFace)?.AsCurve();

                    if (connectEdge != null)
                    {
                        // вектор от ребра соединения к противоположной точке на торце
                        // если мешает наклон торца, ориентировать вектор по плоскости биты
                        XYZ faceToShoulder = connectEdge.MiddlePoint().GetVector((connectEdge.MiddlePoint() + sideF.N * beamM.E.Document.Application.ShortCurveTolerance).GetOnPlane(baseFace.P));

                        // faceToShoulder is the in-plane component of the side face normal on the
                        // base plane. Starting at the edge midpoint, which already lies on the
                        // base plane, the code steps by ShortCurveTolerance along sideF.N and
                        // projects the result back onto the base plane. For example, with
                        // N=(0,0.6,0.8) and a base plane normal of Z, it is (0,0.6·tol,0). It is
                        // zero when the side normal is parallel to the base normal, and then no
                        // cut is built.
                        if (faceToShoulder != null && !faceToShoulder.AreEqual(XYZ.Zero))
                        {
                            // The shoulder plane is the beam side plane whose normal is closest in
                            // angle to the side face normal, with the beam's right normal passed
                            // as the reference direction.
                            Plane sidePlaneForShoulder = beamM.BP.FindSidePlaneBySmallestAngleToDir(
                                sideF.N,
                                beamM.BP.Right.Normal);

                            if (sidePlaneForShoulder != null)
                            {
                                // A shoulder plane that maps to no beam position stops processing
                                // for this face.
                                var cutPosition = beamM.BP.FindPositionByNormal(sidePlaneForShoulder.Normal);

                                if (cutPosition != CutPosition.Undefined)
                                {
                                    // получить боковую плоскость с учетом направления резов
                                    Plane rSidPl = null;
                                    Plane lSidPl = null;
                                    // Both side planes are filled by reference for the shoulder
                                    // plane's position, and both must be present to go on.
                                    beamM.BP.FindLeftRightSidePlanesForCutPossition(sidePlaneForShoulder, ref lSidPl, ref rSidPl);

                                    if (rSidPl != null && lSidPl != null)
                                    {
                                        Plane sidePl = orientation == VectorDirection.Left ? beamM.BP.Left : beamM.BP.Right;
                                        Plane sidePl2 = orientation == VectorDirection.Left ? beamM.BP.Right : beamM.BP.Left;
                                        // refSidePl is the right side plane when the orientation
                                        // is Left and the left side plane otherwise. This makes
                                        // the angle reference mirror the orientation.
                                        Plane refSidePl = orientation == VectorDirection.Left ? rSidPl : lSidPl;

                                        // refAngle is measured on the orientation side's normal,
                                        // between faceToShoulder and the reference side plane's
                                        // normal. Its relation to π/2 selects the branch below.
                                        double refAngle = faceToShoulder.GetAngleOnPlane(sidePl.Normal, refSidePl.Normal);

                                        // The cloned edge is made unbound so it can meet side
                                        // planes lying beyond the face's own edge segment. The
                                        // original connectEdge stays bounded.
                                        Curve connectEdgeUB = connectEdge.Clone();
                                        connectEdgeUB.MakeUnbound();

                                        // These two points, where the edge line crosses the left
                                        // and right side planes, span the wall thickness used
                                        // below.
                                        XYZ pointSideL = connectEdgeUB.Intersect(lSidPl);
                                        XYZ pointSideR = connectEdgeUB.Intersect(rSidPl);

                                        // для получения конечных точек по лучу надо ориентировать точку на противоположном ребре, 
                                        // например, взять его из списка ребер или проекцию данного ребра на плоскость перпендикуляра

                                        XYZ faceToBottom = sideF.EdgesAll.GetPoints()
                                            .GetDistinctPoints()
                                            .GetMostDistantPoint(connectEdgeUB);

                                        // faceToBottom, computed above, is the side face vertex
                                        // farthest from the unbounded edge line, so it lies on the
                                        // edge opposite the connection edge. Without it, no cut is
                                        // built.
                                        if (faceToBottom != null)
                                        {
                                            // fromCurveToBottomDir runs from the perpendicular
                                            // foot on the edge line to that far vertex. Its length
                                            // is the cut length: a vertex 40 units from the edge
                                            // line gives distance 40.
                                            XYZ pointFaceToBottom = faceToBottom.GetOnCurvePerpendicular(connectEdgeUB);
                                            XYZ fromCurveToBottomDir = pointFaceToBottom.GetVector(faceToBottom);
                                            // This vector points from the right side intersection
                                            // to the left one. Its negation selects the extra
                                            // shoulder plane in the two non-right-angle branches.
                                            XYZ wallThinkdirection = pointSideR.GetVector(pointSideL);
                                            Curve offsetToWallLine = faceToBottom.NewLine(wallThinkdirection);

                                            // Right-angle case, judged with IsDoublesEqual's
                                            // tolerance. It produces a single seat cut whose
                                            // distance from the reference side is fixed at 0.
                                            if (refAngle.IsDoublesEqual(Math.PI / 2))
                                            {
                                                double distance = pointFaceToBottom.DistanceTo(faceToBottom);

                                                XYZ newPointL2 = pointSideL + fromCurveToBottomDir * distance;
                                                XYZ newPointR2 = pointSideR + fromCurveToBottomDir * distance;
                                                // For Left orientation the depth point is the right
                                                // intersection shifted across the face by the cut
                                                // length. Otherwise it is the right intersection on
                                                // the edge line itself.
                                                XYZ cutDepthPoint = orientation == VectorDirection.Left ? newPointR2 : pointSideR;

                                                // The new cut's own CutInfo carries only the side
                                                // face, and the base face is recorded separately as
                                                // a face added during parsing.
                                                SeatCut newCut = new SeatCut(new CutInfo() { CutFaces = new List<FaceInfo>() { sideF } });
                                                newCut.CutData.AddedFacesDuringParse.Add(baseFace);
                                                newCut.Type = CutType.SeatCut;
                                                newCut.Position = cutPosition;
                                                newCut.CutPositionPlane = sidePlaneForShoulder;
                                                newCut.LeftSidePlane = lSidPl;
                                                newCut.RightSidePlane = rSidPl;
                                                newCut.CenterFace = sideF;

                                                // Length is the edge-to-far-vertex distance. Depth
                                                // is measured from the depth point to the shoulder
                                                // plane, and the start distance is measured from the
                                                // same point to the beam's start plane.
                                                newCut.CutLenght = distance;
                                                newCut.CutDepth = cutDepthPoint.DistanceTo(sidePlaneForShoulder, false);
                                                newCut.DistanceFromStart1 = cutDepthPoint.DistanceTo(beamM.BP.StartPlaneForDistance, true);
                                                newCut.DistanceFromReferenceSide = 0;

                                                // The angle of the across-face direction is measured
                                                // on the side plane opposite the orientation (right
                                                // for Left, left for Right) against the shoulder
                                                // plane normal.
                                                if (orientation == VectorDirection.Left)
                                                {
                                                    newCut.Angle = fromCurveToBottomDir.GetAngleOnPlane(rSidPl.Normal, sidePlaneForShoulder.Normal, false, false, true);
                                                }
                                                else
                                                {
                                                    newCut.Angle = fromCurveToBottomDir.GetAngleOnPlane(lSidPl.Normal, sidePlaneForShoulder.Normal, false, false, true);
                                                }

                                                newCut.Bevel = 0;
                                                // Rotation is the angle between the side face normal
                                                // and the beam's right normal, measured on the left
                                                // side plane's normal.
                                                newCut.RotationAngle = AngleUtils.GetAngleOnPlane(sideF.N, beamM.BP.Right.Normal, lSidPl.Normal, false, false, false);
                                                cuts.Add(newCut);
                                            }
                                            else if (refAngle.IsMoreAndNotEqual(Math.PI / 2))
                                            {
                                                double distance = pointFaceToBottom.DistanceTo(faceToBottom);

                                                XYZ newPointL2 = pointSideL + fromCurveToBottomDir * distance;
                                                XYZ newPointR2 = pointSideR + fromCurveToBottomDir * distance;
                                                XYZ cutDepthPoint = orientation == VectorDirection.Left ? newPointR2 : pointSideR;

                                                SeatCut newCut = new SeatCut(new CutInfo() { CutFaces = new List<FaceInfo>() { sideF } });
                                                newCut.CutData.AddedFacesDuringParse.Add(baseFace);
                                                newCut.Type = CutType.SeatCut;
                                                newCut.Position = cutPosition;
                                                newCut.CutPositionPlane = sidePlaneForShoulder;
                                                newCut.LeftSidePlane = lSidPl;
                                                newCut.RightSidePlane = rSidPl;
                                                newCut.CenterFace = sideF;

                                                newCut.CutLenght = distance;
                                                newCut.CutDepth = cutDepthPoint.DistanceTo(sidePlaneForShoulder, false);
                                                newCut.DistanceFromStart1 = cutDepthPoint.DistanceTo(beamM.BP.StartPlaneForDistance, true);
                                                newCut.DistanceFromReferenceSide = cutDepthPoint.DistanceTo(rSidPl, false);

                                                if (orientation == VectorDirection.Left)
                                                {
                                                    newCut.Angle = fromCurveToBottomDir.GetAngleOnPlane(rSidPl.Normal, sidePlaneForShoulder.Normal, false, false, true);
                                                }
                                                else
                                                {
                                                    newCut.Angle = fromCurveToBottomDir.GetAngleOnPlane(lSidPl.Normal, sidePlaneForShoulder.Normal, false, false, true);
                                                }

                                                newCut.Bevel = 0;
                                                newCut.RotationAngle = AngleUtils.GetAngleOnPlane(sideF.N, beamM.BP.Right.Normal, lSidPl.Normal, false, false, false);

                                                cuts.Add(newCut);

                                                // The document is regenerated before the extra plane
                                                // is looked up. Both side planes are then recomputed
                                                // for that plane's position.
                                                if (refAngle.IsMoreAndNotEqual(Math.PI / 2))
                                                {
                                                    // добавить еще один прирез по нормали противолежащей плоскости на нижней грани
                                                    _docH.RegenerateDocument();

                                                    // The extra shoulder plane is the beam side plane
                                                    // closest to the left-to-right direction across the
                                                    // wall.
                                                    var extraSidePlForShoulder = beamM.BP.FindSidePlaneBySmallestAngleToDir(
                                                        wallThinkdirection.Negate(),
                                                        beamM.BP.Right.Normal);

                                                    if (extraSidePlForShoulder != null)
                                                    {
                                                        CutPosition extraCutPosition = beamM.BP.FindPositionByNormal(extraSidePlForShoulder.Normal);

                                                        if (extraCutPosition != CutPosition.Undefined)
                                                        {
                                                            // получить боковую плоскость с учетом направления резов
                                                            Plane extraRSidPl = null;
                                                            Plane extraLSidPl = null;
                                                            beamM.BP.FindLeftRightSidePlanesForCutPossition(extraSidePlForShoulder, ref extraLSidPl, ref extraRSidPl);

                                                            if (extraRSidPl != null && extraLSidPl != null)
                                                            {
                                                                // Depth for the extra cut is measured to the beam
                                                                // plane whose normal is opposite the extra shoulder
                                                                // plane's normal.
                                                                Plane extraHortPlane 
                                                                    = beamM.BP.FindPlaneByNormal(extraSidePlForShoulder.Normal.Negate(), false);

                                                                SeatCut newCutExtra = new SeatCut(new CutInfo() { CutFaces = new List<FaceInfo>() { sideF } });
                                                                newCutExtra.CutData.AddedFacesDuringParse.Add(baseFace);
                                                                newCutExtra.Type = CutType.SeatCut;
                                                                newCutExtra.Position = extraCutPosition;
                                                                newCutExtra.CutPositionPlane = extraSidePlForShoulder;
                                                                newCutExtra.LeftSidePlane = extraLSidPl;
                                                                newCutExtra.RightSidePlane = extraRSidPl;
                                                                newCutExtra.CenterFace = sideF;

                                                                // The extra cut reuses the primary cut's length and
                                                                // depth point. Its angle comes from the base face
                                                                // normal rather than the across-face direction, and
                                                                // its rotation is fixed at π/2.
                                                                newCutExtra.CutLenght = newCut.CutLenght;
                                                                newCutExtra.CutDepth = cutDepthPoint.DistanceTo(extraHortPlane, false);
                                                                newCutExtra.DistanceFromStart1 = cutDepthPoint.DistanceTo(beamM.BP.StartPlaneForDistance, true);
                                                                newCutExtra.DistanceFromReferenceSide = cutDepthPoint.DistanceTo(extraLSidPl, false);

                                                                if (orientation == VectorDirection.Left)
                                                                {
                                                                    newCutExtra.Angle = baseFace.N.GetAngleOnPlane(extraRSidPl.Normal, extraSidePlForShoulder.Normal, false, false, true);
                                                                }
                                                                else
                                                                {
                                                                    newCutExtra.Angle = baseFace.N.GetAngleOnPlane(extraLSidPl.Normal, extraSidePlForShoulder.Normal, false, false, true);
                                                                }

                                                                newCutExtra.Bevel = 0;
                                                                newCutExtra.RotationAngle = Math.PI / 2;

                                                                cuts.Add(newCutExtra);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // получаем две плоскости: торцевую грань и боковую, получем линию пересечения, и точки
                                                Line intersectLine = baseFace.P.Intersect(sidePlaneForShoulder);

                                                // Acute case. No primary cut is made; only the extra
                                                // cut on the opposite wall plane is built. The
                                                // intersection of the base plane with the shoulder
                                                // plane is required, and it is null when those
                                                // planes do not meet.
                                                if (intersectLine != null)
                                                {
                                                    // The intersection line is cut by both side planes,
                                                    // and each point is projected onto the side face
                                                    // plane.
                                                    XYZ pointLeftBt = intersectLine.Intersect(lSidPl);
                                                    XYZ pointRightBt = intersectLine.Intersect(rSidPl);
                                                    pointLeftBt = sideF.P.Project(pointLeftBt);
                                                    pointRightBt = sideF.P.Project(pointRightBt);

                                                    var lineBtShouldersShoulder = pointLeftBt.NewLine(pointRightBt, true);
                                                    var lineBtShoulders = lineBtShouldersShoulder.Clone();
                                                    lineBtShoulders.MakeUnbound();

                                                    // Cut length is again the perpendicular distance
                                                    // from the edge line to the far vertex.
                                                    double distance = pointFaceToBottom.DistanceTo(faceToBottom);

                                                    XYZ newPointL2 = pointLeftBt + fromCurveToBottomDir * distance;
                                                    XYZ newPointR2 = pointRightBt + fromCurveToBottomDir * distance;
                                                    // Unlike the other branches, the depth point for
                                                    // Left orientation is the far vertex itself, and
                                                    // otherwise its foot on the edge line.
                                                    XYZ cutDepthPoint = orientation == VectorDirection.Left ? faceToBottom : pointFaceToBottom;

                                                    // добавить еще один прирез по нормали противолежащей плоскости на нижней грани
                                                    var extraSidePlForShoulderBt = beamM.BP.FindSidePlaneBySmallestAngleToDir(
                                                        wallThinkdirection.Negate(),
                                                        beamM.BP.Right.Normal);

                                                    // Same extra-plane search as in the obtuse case, but
                                                    // without regenerating the document first.
                                                    if (extraSidePlForShoulderBt != null)
                                                    {
                                                        CutPosition extraCutPositionBt = beamM.BP.FindPositionByNormal(extraSidePlForShoulderBt.Normal);

                                                        if (extraCutPositionBt != CutPosition.Undefined)
                                                        {
                                                            // получить боковую плоскость с учетом направления резов
                                                            Plane extraRSidPlBt = null;
                                                            Plane extraLSidPlBt = null;
                                                            beamM.BP.FindLeftRightSidePlanesForCutPossition(
                                                                extraSidePlForShoulderBt, 
                                                                ref extraLSidPlBt, 
                                                                ref extraRSidPlBt);

                                                            if (extraRSidPlBt != null && extraLSidPlBt != null)
                                                            {
                                                                // The depth point is moved onto the extra shoulder
                                                                // plane before measuring. In the obtuse branch it is
                                                                // used unprojected.
                                                                cutDepthPoint = cutDepthPoint.GetOnPlane(extraSidePlForShoulderBt);
                                                                Plane extraHortPlaneBt 
                                                                    = beamM.BP.FindPlaneByNormal(extraSidePlForShoulderBt.Normal.Negate(), false);

                                                                SeatCut newCutExtraBt = new SeatCut(new CutInfo() { CutFaces = new List<FaceInfo>() { sideF } });
                                                                newCutExtraBt.CutData.AddedFacesDuringParse.Add(baseFace);
                                                                newCutExtraBt.Type = CutType.SeatCut;
                                                                newCutExtraBt.Position = extraCutPositionBt;
                                                                newCutExtraBt.CutPositionPlane = extraSidePlForShoulderBt;
                                                                newCutExtraBt.LeftSidePlane = extraLSidPlBt;
                                                                newCutExtraBt.RightSidePlane = extraRSidPlBt;
                                                                newCutExtraBt.CenterFace = sideF;

                                                                // Length, depth and distances follow the obtuse
                                                                // extra cut. Depth is taken to the plane opposite
                                                                // the extra shoulder plane, and the reference side
                                                                // distance to its left side plane.
                                                                newCutExtraBt.CutLenght = distance;
                                                                newCutExtraBt.CutDepth = cutDepthPoint.DistanceTo(extraHortPlaneBt, false);
                                                                newCutExtraBt.DistanceFromStart1 = cutDepthPoint.DistanceTo(beamM.BP.StartPlaneForDistance, true);
                                                                newCutExtraBt.DistanceFromReferenceSide = cutDepthPoint.DistanceTo(extraLSidPlBt, false);

                                                                if (orientation == VectorDirection.Left)
                                                                {
                                                                    newCutExtraBt.Angle = baseFace.N.GetAngleOnPlane(extraRSidPlBt.Normal, extraSidePlForShoulderBt.Normal, false, false, true);
                                                                }
                                                                else
                                                                {
                                                                    newCutExtraBt.Angle = baseFace.N.GetAngleOnPlane(extraLSidPlBt.Normal, extraSidePlForShoulderBt.Normal, false, false, true);
                                                                }

                                                                newCutExtraBt.Bevel = 0;
                                                                // The rotation is fixed at π/2, as for the
                                                                // obtuse-case extra cut.
                                                                newCutExtraBt.RotationAngle = Math.PI / 2;

                                                                cuts.Add(newCutExtraBt);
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

                    }
                }

            }
            catch {}

            // Holds zero, one or two seat cuts, depending on the branch reached and on whether the
            // extra plane search succeeded.
            return cuts;
        }
    }
}
