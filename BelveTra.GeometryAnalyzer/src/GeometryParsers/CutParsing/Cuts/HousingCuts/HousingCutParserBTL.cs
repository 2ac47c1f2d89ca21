/*
 * Produces housing cuts for a beam in the form used for BTL output, choosing among three routes.
 * When a slot-on-end parser is given and the detail's normal is parallel to the beam's Right
 * plane, the CutInfo is retyped as EndSlotCutout and handed to that parser. Otherwise, when a
 * by-detail parser is given, its housings are re-based by CalculateByDetail. With neither route
 * taken, the cut is measured from its faces: DefineHousingCutPosition picks the main side, and
 * depth, width, length and insertion point come from the cut faces and the beam's bounding planes.
 */
namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts
{
    using Autodesk.Revit.DB;
    using Utilities;
    using GeometryAnalyzer.Enums;
    using GeometryAnalyzer.GeometryParsers.BeamParsers;
    using GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
    using GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
    using GeometryAnalyzer.GeometryParsers.Cuts;
    using GeometryAnalyzer.Models;
    using Geometry;
    using Geometry.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class HousingCutParserBTL : ICutParser
    {
        private ICutParser _byDetailCutParser;
        private ICutParser _byDetailAsSlotOnEndParser;

        /// <summary>
        /// Both parsers are optional. A null parser skips its route, and with both null only the
        /// face-based route runs.
        /// </summary>
        public HousingCutParserBTL(ICutParser byDetailCutParser = null, ICutParser byDetailAsSlotOnEndParser = null) 
        {
            _byDetailCutParser = byDetailCutParser;
            _byDetailAsSlotOnEndParser = byDetailAsSlotOnEndParser;
        }

        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                if (cut.CuttingElement != null
                    && _byDetailAsSlotOnEndParser != null)
                {
                    var detailsNormal = CutsByDetailsHelperUtils.GetDetailNormal(cut.CuttingElement as FamilyInstance);
                    if(detailsNormal != null
                        && detailsNormal.AreEqualInAnyDirection(beamM.BP.Right, 0.0001))
                    {
                        // The type is overwritten on the passed CutInfo itself, so the delegate
                        // parser and any later reader of cut see EndSlotCutout.
                        cut.Type = CutType.EndSlotCutout;
                        return _byDetailAsSlotOnEndParser.Calculate(beamM, cut);
                    }
                }

                // When a detail parser exists its result is final, even if empty, and the
                // face-based code below is not reached.
                if (_byDetailCutParser != null)
                    return CalculateByDetail(beamM, cut);

                // In the face route, the host solid reports which beam sides the cut faces touch,
                // and the priority table reduces them to one main side.
                var cutSides = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                var cutPossition = DefineHousingCutPosition(cutSides);

                //this is not a housing or is not detrmainated how to calculate it
                if (cutPossition == CutPosition.None)
                    return new List<ICut>();

                var points = FaceInfo.CollectAllCutFacesPoints(cut.CutFaces);

                if (points.IsNullOrEmptyIList())
                    return new List<ICut>();

                var mainPlane = beamM.BP.GetBoundingPlaneByPosition(cutPossition);

                // The main face is the cut face whose normal matches the main plane normal.
                // Without one, no cut is produced.
                var faceInfoWithMainPlane = cut.CutFaces.Find(x => x.N.IsAlmostEqualTo(mainPlane.Normal));
                if (faceInfoWithMainPlane == null)
                    return new List<ICut>();

                var mainFacePoints = faceInfoWithMainPlane.F.GetPointsOfFaceEadges();

                if (mainFacePoints.IsNullOrEmptyIList())
                    return new List<ICut>();

                Plane sidePlane1 = null;
                Plane sidePlane2 = null;

                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPossition, ref sidePlane1, ref sidePlane2);

                if (sidePlane1 == null || sidePlane2 == null)
                    return new List<ICut>();

                // Width is measured against the bounding plane of the first touched side that is
                // neither the main side nor Left or Right. For example, sides TopSide and
                // FenceSide give main side TopSide and width plane FenceSide.
                var sidePlane1Shift_2 = beamM.BP.GetBoundingPlaneByPosition(cutSides.Find(x => x != cutPossition && x != CutPosition.Left && x != CutPosition.Right));
                if (sidePlane1Shift_2 == null)
                    return new List<ICut>();

                var housingCut = new HousingCut(cut);
                housingCut.Position = cutPossition;
                housingCut.Type = CutType.Housing;
                housingCut.Angle = 0;
                housingCut.Bevel = 0;

                XYZ pointWithShortestDistanceToMainPlane = null;
                housingCut.CutDepth = cut.CutFaces.CalculateDepth(mainPlane, ref pointWithShortestDistanceToMainPlane);
                housingCut.CutLenght = beamM.CalculateCutLenghtByLocationLine(housingCut);
                // The point is reset so the second depth calculation does not start from the point
                // found for the main plane.
                pointWithShortestDistanceToMainPlane = null;
                housingCut.CutWidth = cut.CutFaces.CalculateDepth(sidePlane1Shift_2, ref pointWithShortestDistanceToMainPlane);
                // Cut-face points are sorted with a comparer built from the beam's location-line
                // direction. The first point becomes the insertion point, and the start distance
                // is taken from it.
                Geometry.Comparers.XYZ_ByDirectionComparer comparer = new Geometry.Comparers.XYZ_ByDirectionComparer(beamM.LoctionLineDirection());
                points.Sort(comparer);
                var loctionPointOfCut = points.First();
                housingCut.InsertionPoint = loctionPointOfCut;
                housingCut.DistanceFromStart1 = loctionPointOfCut.DistanceFromStart(beamM.BP.StartPlaneForDistance);
                // The reference-side distance runs from the centre of the main face to its
                // projection on the second side plane.
                var mainFacePoint = FaceUtils.GetFaceCenter(faceInfoWithMainPlane.F, null);

                var mainFacePointPrj = ProjectionUtils.PointProjectionOnPlane(sidePlane2, mainFacePoint);

                housingCut.DistanceFromReferenceSide = mainFacePointPrj.DistanceTo(mainFacePoint);
                return new List<ICut> { housingCut };
            }
            catch { }

            return new List<ICut>();
        }

        private List<ICut> CalculateByDetail(IParsedElement beamM, CutInfo cut)
        {
            // Results come from the injected parser. Entries that are not HousingCut are dropped,
            // and an empty or null list gives an empty result.
            var cutsList = _byDetailCutParser.Calculate(beamM, cut);
            if (!cutsList.IsNullOrEmptyIList()) 
            {
                var resList = new List<ICut>();
                foreach (var detailCut in cutsList) 
                {
                    var hCut = detailCut as HousingCut;
                    if(hCut != null) 
                    {
                        var detailLenghtDir = CutsByDetailsHelperUtils.GetDetailLenghtDirection(cut.CuttingElement as FamilyInstance);
                        var detailNormal = CutsByDetailsHelperUtils.GetDetailNormal(cut.CuttingElement as FamilyInstance);
                        //make location line left point location as center point location for cut 
                        hCut.InsertionPoint = hCut.InsertionPoint + detailLenghtDir.Negate() * (hCut.CutLenght / 2);
                        // Both distances are recomputed because the insertion point moved: a cut
                        // of length 0.4 shifts 0.2 backwards along the detail length direction.
                        hCut.DistanceFromStart1 = hCut.InsertionPoint.DistanceTo(beamM.BP.StartPlaneForDistance, true);
                        hCut.DistanceFromReferenceSide = hCut.InsertionPoint.DistanceTo(hCut.RightSidePlane, true);
                        // The angle runs from the beam's Right normal to the detail length
                        // direction, measured in the detail plane, before the folding below.
                        hCut.Angle = beamM.BP.Right.Normal.GetAngleOnPlane(detailLenghtDir, detailNormal, false, false, false);
                        // Angles above π become negative this way, so 4 rad becomes 4 − 2π ≈ −2.28.
                        if (hCut.Angle > Math.PI)
                            hCut.Angle = hCut.Angle - 2 * Math.PI;

                        resList.Add(hCut);
                    }
                }

                return resList;
            }

            return new List<ICut>();
        }

        /// <summary>
        /// Order decides the result. TopSide with either fence side is a TopSide housing, and
        /// TableSide with either fence side is TableSide. A single side is then checked as TopSide,
        /// FenceSide, FenceOpSide, TableSide in that order, and Left or Right alone give None.
        /// </summary>
        private CutPosition DefineHousingCutPosition(List<CutPosition> cutSides)
        {
            if (cutSides.Contains(CutPosition.TopSide)
                && cutSides.Contains(CutPosition.FenceOpSide))
                return CutPosition.TopSide;
            else if (cutSides.Contains(CutPosition.TopSide)
                && cutSides.Contains(CutPosition.FenceSide))
                return CutPosition.TopSide;
            else if (cutSides.Contains(CutPosition.TableSide)
                && cutSides.Contains(CutPosition.FenceOpSide))
                return CutPosition.TableSide;
            else if (cutSides.Contains(CutPosition.TableSide)
                && cutSides.Contains(CutPosition.FenceSide))
                return CutPosition.TableSide;
            else if (cutSides.Contains(CutPosition.TopSide))
                return CutPosition.TopSide;
            else if (cutSides.Contains(CutPosition.FenceSide))
                return CutPosition.FenceSide;
            else if (cutSides.Contains(CutPosition.FenceOpSide))
                return CutPosition.FenceOpSide;
            else if (cutSides.Contains(CutPosition.TableSide))
                return CutPosition.TableSide;
            else
                return CutPosition.None;
        }
    }
}
