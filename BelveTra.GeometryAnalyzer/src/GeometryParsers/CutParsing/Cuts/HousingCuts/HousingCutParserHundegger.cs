/*
 * Measures a housing cut from its faces for Hundegger output. The touched beam sides pick the main
 * side through this file's own priority table. The distinct cut-face points are then projected
 * onto the main plane and the side planes to give the insertion point, width, start distance and
 * reference-side distance. Depth and length come from shared helpers. The result holds one cut, or
 * none on any failed lookup or exception.
 */
namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts
{
    using Autodesk.Revit.DB;
    using Utilities;
    using GeometryAnalyzer.Enums;
    using GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
    using GeometryAnalyzer.GeometryParsers.Cuts;
    using GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
    using GeometryAnalyzer.Models;
    using Geometry.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class HousingCutParserHundegger : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cutInfo)
        {
            try 
            {
                var cutSides = cutInfo.HostSolidData.BF.FindCutPositions(cutInfo.CutFaces);
                var cutPossition = DefineHousingCutPosition(cutSides);

                //this is not a housing or is not detrmainated how to calculate it
                if (cutPossition == CutPosition.None)
                    return new List<ICut>();

                var allPointsOfCutFaces = FaceInfo.CollectAllCutFacesPoints(cutInfo.CutFaces);

                if (allPointsOfCutFaces.IsNullOrEmptyIList())
                    return new List<ICut>();

                var mainPlane = beamM.BP.GetBoundingPlaneByPosition(cutPossition);
                Plane sidePlane1 = null;
                Plane sidePlane2 = null;
                beamM.BP.FindLeftRightSidePlanesForCutPossition(mainPlane, ref sidePlane1, ref sidePlane2);

                if (mainPlane == null || sidePlane2 == null)
                    return new List<ICut>();

                // Duplicates are removed first so that corners shared by adjacent faces count once
                // in the middle point.
                allPointsOfCutFaces = allPointsOfCutFaces.GetDistinctPoints().ToList();

                //find center of cut points for location point for a cut
                var centerOfPlane = allPointsOfCutFaces.GetMiddlePoint();
                //get a plane point on mainPlane for cut location point
                centerOfPlane = mainPlane.Project(centerOfPlane);

                var housingCut = new HousingCut(cutInfo);
                housingCut.InsertionPoint = centerOfPlane;

                housingCut.Position = cutPossition;
                housingCut.Type = CutType.Housing;
                // Housings here are always given a right angle and no bevel.
                housingCut.Angle = Math.PI / 2;
                housingCut.Bevel = 0;

                XYZ pointWithShortestDistanceToMainPlane = null;
                housingCut.CutDepth = cutInfo.CutFaces.CalculateDepth(mainPlane, ref pointWithShortestDistanceToMainPlane);

                housingCut.CutLenght = beamM.CalculateCutLenghtByLocationLine(housingCut);

                // Projecting onto the Left plane and then the main plane flattens the points onto
                // a line across the beam. Ordering them along the second side normal puts the
                // extreme points first and last, and the distance between those two is the width.
                var allCustPointsOnLeftPlane = beamM.BP.Left.Project(allPointsOfCutFaces);
                var allCustPointsOnMainPlane = mainPlane.Project(allCustPointsOnLeftPlane);

                allCustPointsOnMainPlane = allCustPointsOnMainPlane.OrderPoints(sidePlane2.Normal);



                housingCut.CutWidth = allCustPointsOnMainPlane.FirstOrDefault().DistanceTo(allCustPointsOnMainPlane.LastOrDefault());

                // The start distance uses the middle of the points flattened onto the reference
                // side and then the main plane. The reference-side distance uses the middle of the
                // width points.
                var allCutPointsOnRefersnceSidePlane = sidePlane2.Project(allPointsOfCutFaces);
                var allCutPointsOnMainPlaneSide = mainPlane.Project(allCutPointsOnRefersnceSidePlane);
                var avgOfMainSide = allCutPointsOnMainPlaneSide.GetMiddlePoint();
                housingCut.DistanceFromStart1 = avgOfMainSide.DistanceTo(beamM.BP.StartPlaneForDistance, false);
                var avgOfRefSide = allCustPointsOnMainPlane.GetMiddlePoint();
                housingCut.DistanceFromReferenceSide = avgOfRefSide.DistanceTo(sidePlane2, false);
                return new List<ICut> { housingCut };
            }
            catch { }

            return new List<ICut>();
        }

        /// <summary>
        /// This table differs from the BTL one: TopSide with FenceSide yields FenceSide, and
        /// TableSide with FenceOpSide yields FenceOpSide. So sides {TopSide, FenceSide} map to
        /// FenceSide here but to TopSide there.
        /// </summary>
        private CutPosition DefineHousingCutPosition(List<CutPosition> cutSides)
        {
            if (cutSides.Contains(CutPosition.TopSide)
                && cutSides.Contains(CutPosition.FenceOpSide))
                return CutPosition.TopSide;
            if (cutSides.Contains(CutPosition.TopSide)
                && cutSides.Contains(CutPosition.FenceSide))
                return CutPosition.FenceSide;
            if (cutSides.Contains(CutPosition.TableSide)
                && cutSides.Contains(CutPosition.FenceOpSide))
                return CutPosition.FenceOpSide;
            if (cutSides.Contains(CutPosition.TableSide)
                && cutSides.Contains(CutPosition.FenceSide))
                return CutPosition.TableSide;
            if (cutSides.Contains(CutPosition.TopSide))
                return CutPosition.TopSide;
            if (cutSides.Contains(CutPosition.FenceSide))
                return CutPosition.FenceSide;
            if (cutSides.Contains(CutPosition.FenceOpSide))
                return CutPosition.FenceOpSide;
            if (cutSides.Contains(CutPosition.TableSide))
                return CutPosition.TableSide;

            return CutPosition.None;
        }
    }
}
