/*
 * Converts the first cut face of a parsed beam into one Cut machine operation, measured mainly
 * against the beam's Back plane. The face's line on Back gives the angle through its span between
 * the fence sides. A plane across that line gives the bevel. Its crossing with the face's line on
 * Top gives the insertion point. Unlike the other parsers, the side is taken from cut.Position as
 * passed in and is never corrected. A cut without faces gets a default distance from start, a
 * parallel face returns null, and an exception returns an empty list.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CleanCuts
{
    public class CleanCutParserRCS : ICutParser
    {
        /// <summary>
        /// Orients the bevel vectors by probe points, then picks the operand order from
        /// cut.Position.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                if (cut != null)
                {
                    // Cut Parameters 
                    MachineOperation mo = new MachineOperation(cut);
                    mo.Angle = Math.PI / 2;
                    mo.Bevel = Math.PI / 2;
                    if (!CollectionUtils.IsNullOrEmptyIList(cut.CutFaces))
                    {
                        Plane fnPlane = PlaneUtils.NewPlane(cut.CutFaces[0].N, cut.CutFaces[0].F.GetNotTransformedOrigin());


                        // The Back plane is held in a variable named front, and the later
                        // orientation checks use the real Front plane.
                        Plane front = beamM.BP.Back;
                        Autodesk.Revit.DB.Line faceLineWithFront = IntersectionUtils.PlanePlaneIntersection(fnPlane, front);

                        if (faceLineWithFront is null)
                        {
                            return null;
                        }

                        // The face line on Back is clipped at the opposite fence side and the
                        // fence side. The vector between those two points is the cut direction,
                        // and the angle is measured from the Right normal to it about the TopSide
                        // normal.
                        XYZ pointONFenceSideOnOnCutCoord = IntersectionUtils.CurvePlaneIntersection(faceLineWithFront, beamM.BP.FenceSideOp, true);
                        XYZ anotherPointOnBasicPlane = IntersectionUtils.CurvePlaneIntersection(faceLineWithFront, beamM.BP.FenceSide, true);

                        XYZ second = VectorUtils.GetVector(pointONFenceSideOnOnCutCoord, anotherPointOnBasicPlane);

                        //vector to another side
                        mo.Angle = AngleUtils.GetAngleOnPlane(beamM.BP.Right.Normal, second, beamM.BP.TopSide.Normal, false, false, false);

                        XYZ fc = cut.CutFaces[0].F.GetFaceCenter();
                        // This plane through the face center is perpendicular to the face's Back
                        // line. Its line with the face and its line with Back are the two bevel
                        // directions.
                        Plane planeTest = PlaneUtils.NewPlane(faceLineWithFront.Direction, fc);

                        Autodesk.Revit.DB.Line firstBottom = IntersectionUtils.PlanePlaneIntersection(planeTest, fnPlane);
                        XYZ firstVector = firstBottom.Direction.Normalize();

                        Autodesk.Revit.DB.Line firstSecond = IntersectionUtils.PlanePlaneIntersection(planeTest, front);
                        XYZ secondVector = firstSecond.Direction.Normalize();

                        XYZ firstTestPoint = fc + secondVector * 1e6;
                        XYZ secondTestPoint = fc + firstVector * 1e6;

                        // The probe point one million units along the face direction must be in
                        // front of Front, otherwise that direction is reversed.
                        if (!secondTestPoint.IsPointInFrontOfPlaneByNormal(beamM.BP.Front))
                        {
                            firstVector = firstVector.Negate();
                        }

                        if (cut.Position == CutPosition.Right)
                        {
                            if (!secondTestPoint.IsPointInFrontOfPlaneByNormal(beamM.BP.Front))
                            {
                                firstVector = firstVector.Negate();
                            }

                            // For Right cuts, the Back direction is turned toward the Left plane's
                            // normal side using its own probe point.
                            if (!firstTestPoint.IsPointInFrontOfPlaneByNormal(beamM.BP.Left))
                            {
                                secondVector = secondVector.Negate();
                            }
                        }

                        // Left measures from the face direction to the Back direction, while any
                        // other position measures the reverse way.
                        if (cut.Position == CutPosition.Left)
                        {
                            mo.Bevel = firstVector.AngleOnPlaneTo(secondVector, planeTest.Normal).RecalculateAngle();
                        }
                        else
                        {
                            mo.Bevel = secondVector.AngleOnPlaneTo(firstVector, planeTest.Normal).RecalculateAngle();
                        }

                        if (cut.Position == CutPosition.Left)
                        {
                            mo.DistanceFromStart1 = beamM.L_by_Solids;
                        }

                        //insertion points
                        Plane top = beamM.BP.Top;
                        Autodesk.Revit.DB.Line faceLineWithTop = IntersectionUtils.PlanePlaneIntersection(fnPlane, top);

                        if (faceLineWithTop is null)
                        {
                            return null;
                        }

                        // The insertion point is where the face's lines on Back and on Top cross,
                        // and the distance from start is measured from it.
                        mo.InsertionPoint = IntersectionUtils.GetLinesIntersectionPoint(faceLineWithFront, faceLineWithTop);
                        mo.DistanceFromStart1 = mo.InsertionPoint.DistanceFromStart(beamM.BP.StartPlaneForDistance);


                        XYZ vec = faceLineWithFront.Direction;
                        XYZ testPoint = mo.InsertionPoint + faceLineWithFront.Direction * 10;

                        if (!testPoint.IsPointInFrontOfPlaneByNormal(top))
                        {
                            vec = vec.Negate();
                        }

                        // Depth is the perpendicular distance to Front and width is the
                        // perpendicular distance to Bottom, which differs from the planes the
                        // other parsers use.
                        XYZ insertionPointToFront = ProjectionUtils.PointProjectionOnPlane(beamM.BP.Front, mo.InsertionPoint);
                        XYZ insertionPointToBottom = ProjectionUtils.PointProjectionOnPlane(beamM.BP.Bottom, mo.InsertionPoint);

                        mo.CutDepth = mo.InsertionPoint.DistanceTo(insertionPointToFront);
                        mo.CutWidth = mo.InsertionPoint.DistanceTo(insertionPointToBottom);
                    }
                    else
                    {
                        // Without faces, Left cuts sit at 0 and all other positions at the
                        // approximate solid length, with the right-angle defaults kept.
                        if (cut.Position == CutPosition.Left)
                        {
                            mo.DistanceFromStart1 = 0;
                        }
                        else
                        {
                            mo.DistanceFromStart1 = beamM.LC_by_Solids.ApproximateLength;
                        }

                    }

                    #region Set remain parameters

                    mo.Type = CutType.Cut;

                    #endregion

                    return new List<ICut>() { mo };
                }
            }
            catch
            {
            }


            // Reached for a null cut or when any step throws, since the catch swallows every
            // exception.
            return new List<ICut>();
        }

    }
}
