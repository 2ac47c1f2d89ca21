/*
 * Converts the first cut face of a parsed element into one Cut machine operation, using the table
 * side as the base plane. The face line on the table side is clipped between the two fence sides,
 * and the side is corrected from the face normal before any measuring. That segment's direction
 * gives the angle, and a plane across it gives the bevel. The insertion point is on the fence
 * side. Unlike the other parsers, a cut without faces yields an empty list, not a default
 * operation. A face parallel to the table side returns null.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CleanCuts
{
    /// <summary>
    /// BRIRINEX/CLT parser: measures the cut against the table side and places the insertion point on
    /// the fence side.
    /// </summary>
    public class CleanCutParserBririnexClt : ICutParser
    {
        /// <summary>
        /// Steps run in a fixed order: face line, side correction, angle, bevel, then insertion
        /// point, depth and width. The side correction must come before the angle, because the
        /// angle formula is chosen by position.
        /// </summary>
        public List<ICut> Calculate(IParsedElement parsedElement, CutInfo cut)
        {
            try
            {
                if (cut != null && !CollectionUtils.IsNullOrEmptyIList(cut.CutFaces))
                {

                    // The table side is stored in a variable named top, and every later use of top
                    // here means the table side.
                    Plane fnPlane = PlaneUtils.NewPlane(cut.CutFaces[0].N, cut.CutFaces[0].F.GetNotTransformedOrigin());
                    Plane top = parsedElement.BP.TableSide;

                    //inner line of intersecion two angle face. Common line of this two plane
                    Autodesk.Revit.DB.Line faceLine = IntersectionUtils.PlanePlaneIntersection(fnPlane, top);

                    if (faceLine is null)
                    {
                        return null;
                    }

                    #region Check Cut Position

                    XYZ fn = cut.CutFaces[0].N;
                    XYZ fc = cut.CutFaces[0].F.GetFaceCenter();

                    // The probe point one million units out along the face normal decides the
                    // side, and a failed check switches Left to Right or Right to Left on the
                    // caller's CutInfo.
                    if (cut.Position == CutPosition.Left)
                    {
                        XYZ point = fc + fn * 1e6;

                        if (!point.IsPointInFrontOfPlane(parsedElement.BP.Left))
                        {
                            cut.Position = CutPosition.Right;
                        }

                    }
                    else if (cut.Position == CutPosition.Right)
                    {
                        XYZ point = fc + fn * 1e6;

                        if (!point.IsPointInFrontOfPlane(parsedElement.BP.Right))
                        {
                            cut.Position = CutPosition.Left;
                        }
                    }

                    #endregion

                    // The segment runs from the fence side to the opposite fence side, the reverse
                    // of Calculate in the first parser, so its direction points away from the
                    // fence.
                    XYZ pointONFenceSideOnOnCutCoord = parsedElement.BP.FenceSide.Intersect(faceLine, true);
                    XYZ anotherPointOnBasicPlane = parsedElement.BP.FenceSideOp.Intersect(faceLine, true);
                    Autodesk.Revit.DB.Curve anotherlineOnBasicPlane = pointONFenceSideOnOnCutCoord.NewLine(anotherPointOnBasicPlane, true);

                    // Cut Parameters 
                    MachineOperation mo = new MachineOperation(cut);
                    // These defaults are overwritten below for Left and Right. A position that is
                    // neither keeps the Right branch's angle and the right-angle bevel.
                    mo.Angle = cut.Position == CutPosition.Left ? 0 : Math.PI;
                    mo.Bevel = Math.PI / 2;

                    //vector to another side
                    if (cut.Position == CutPosition.Left)
                    {
                        // Left measures from the FenceSideOp normal to the cut direction on the
                        // top side, with the fourth flag set, unlike every other call here.
                        mo.Angle = parsedElement.BP.FenceSideOp.Normal.GetAngleOnPlane(
                                   anotherlineOnBasicPlane.Direction(), parsedElement.BP.TopSide, false, true, false);

                        if (mo.Angle > Math.PI)
                        {
                            mo.Angle = Math.PI - mo.Angle;
                        }
                    }
                    else
                    {
                        // Right measures from the FenceSide normal instead.
                        mo.Angle = parsedElement.BP.FenceSide.Normal.GetAngleOnPlane(
                                   anotherlineOnBasicPlane.Direction(), parsedElement.BP.TopSide, false, false, false);
                    }

                    // A plane through the face center, perpendicular to the cut direction. Its
                    // lines with the face and with the table side give the two bevel directions.
                    Plane second = PlaneUtils.NewPlane(anotherlineOnBasicPlane.Direction(), fc);
                    Autodesk.Revit.DB.Line firstTable = IntersectionUtils.PlanePlaneIntersection(second, fnPlane);
                    Autodesk.Revit.DB.Line secondtable = IntersectionUtils.PlanePlaneIntersection(second, top);

                    XYZ third = firstTable.Direction.Normalize();
                    XYZ firstTastConust = fc + third * 1e6;
                    // The face direction is turned toward the TopSide normal's side.
                    if (!firstTastConust.IsPointInFrontOfPlaneByNormal(parsedElement.BP.TopSide))
                    {
                        third = third.Negate();
                    }

                    XYZ forth = secondtable.Direction.Normalize();
                    XYZ secondTastConust = fc + forth * 1e6;

                    // The table-side direction is turned toward the Left or Right plane's normal
                    // side, matching the corrected position, and the operand order swaps between
                    // the two sides.
                    if (cut.Position == CutPosition.Left)
                    {
                        if (!secondTastConust.IsPointInFrontOfPlaneByNormal(parsedElement.BP.Left))
                        {
                            forth = forth.Negate();
                        }

                        mo.Bevel = third.GetAngleOnPlane(forth, second, false, false, false);

                    }
                    else if (cut.Position == CutPosition.Right)
                    {
                        if (!secondTastConust.IsPointInFrontOfPlaneByNormal(parsedElement.BP.Right))
                        {
                            forth = forth.Negate();
                        }

                        mo.Bevel = forth.GetAngleOnPlane(third, second, false, false, false);
                    }

                    // The insertion point is where the face line meets the fence side.
                    mo.InsertionPoint = pointONFenceSideOnOnCutCoord;
                    mo.DistanceFromStart1 = mo.InsertionPoint.DistanceFromStart(parsedElement.BP.StartPlaneForDistance);

                    // Depth is the perpendicular distance to TopSide, and width is the
                    // perpendicular distance to FenceSideOp.
                    mo.CutDepth = mo.InsertionPoint.DistanceTo(
                        ProjectionUtils.PointProjectionOnPlane(parsedElement.BP.TopSide, mo.InsertionPoint));
                    mo.CutWidth = mo.InsertionPoint.DistanceTo(
                        ProjectionUtils.PointProjectionOnPlane(parsedElement.BP.FenceSideOp, mo.InsertionPoint));

                    mo.Type = CutType.Cut;

                    return new List<ICut>() { mo };
                }
            }
            catch (Exception)
            {

            }

            return new List<ICut>();
        }

    }
}
