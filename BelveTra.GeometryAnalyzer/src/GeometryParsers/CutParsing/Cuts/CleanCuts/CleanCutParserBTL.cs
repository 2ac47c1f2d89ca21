/*
 * Turns one cut face of a parsed beam into a single machine operation of type Cut. The operation
 * carries the angle, bevel, insertion point, distance from start, depth and, in the second method,
 * width, all measured against the beam's reference planes in BP. Calculate measures on the top
 * side, between the two fence sides. CalculateWithNegativeDistanceFromStart measures on the back,
 * front and top planes. Both methods first check the face normal and may switch cut.Position
 * between Left and Right, and that change stays in the caller's CutInfo. Missing plane
 * intersections or an angle outside 3–170 degrees return null, while any exception returns an
 * empty list.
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
    /// Stateless ICutParser, so each result depends only on the parsed element and the CutInfo
    /// passed in.
    /// </summary>
    public class CleanCutParserBTL : ICutParser
    {
        /// <summary>
        /// Builds the operation from the first cut face only: it corrects the side, finds where the
        /// face meets the top side, then derives the angle on the top plane, the bevel in a
        /// cross-section plane, and the depth down to the table side.
        /// </summary>
        public List<ICut> Calculate(IParsedElement parsedElement, CutInfo cut)
        {
            try
            {
                if (cut != null)
                {
                    // Cut Parameters 
                    MachineOperation mo = new MachineOperation(cut);
                    // Right-angle defaults are what a cut without faces keeps.
                    mo.Angle = Math.PI / 2;
                    mo.Bevel = Math.PI / 2;
                    // Other faces in CutFaces, beyond the first, are not read.
                    if (!CollectionUtils.IsNullOrEmptyIList(cut.CutFaces))
                    {
                        XYZ fn = cut.CutFaces[0].N;
                        XYZ fc = cut.CutFaces[0].F.GetFaceCenter();

                        #region Check Cut Position

                        // A probe point one million units out along the face normal shows which
                        // way the face looks. If that point is not in front of the Left plane, the
                        // cut is treated as Right, and the reverse check applies to Right.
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


                        // The face plane is built from the untransformed origin, while the side
                        // probes above use the face center.
                        Plane fnPlane = PlaneUtils.NewPlane(cut.CutFaces[0].N, cut.CutFaces[0].F.GetNotTransformedOrigin());

                        //inner line of intersecion two angle face. Common line of this two plane
                        Autodesk.Revit.DB.Line faceLineWithTop = IntersectionUtils.PlanePlaneIntersection(fnPlane, parsedElement.BP.TopSide);

                        // No intersection line, for example a face parallel to the top side, ends
                        // the method with null instead of an empty list.
                        if (faceLineWithTop is null)
                        {
                            return null;
                        }

                        //points on basic plane of cut face.lay on top plane and parallel to face line
                        XYZ pointONFenceSideOnOnCutCoord = parsedElement.BP.FenceSideOp.Intersect(faceLineWithTop, true);
                        // The face line's crossings with the two fence sides give a segment that
                        // spans the beam's width on the top plane, and its direction is the cut
                        // direction used for the angle.
                        XYZ anotherPointOnBasicPlane = parsedElement.BP.FenceSide.Intersect(faceLineWithTop, true);

                        Autodesk.Revit.DB.Curve anotherlineOnBasicPlane = pointONFenceSideOnOnCutCoord.NewLine(anotherPointOnBasicPlane, true);

                        //vector to another side
                        mo.Angle = parsedElement.BP.Right.Normal.GetAngleOnPlane(anotherlineOnBasicPlane.Direction(), parsedElement.BP.TopSide, false, false, false);
                        // For Right cuts the operands are swapped, measuring from the cut
                        // direction to the Left normal, so both sides are measured from their own
                        // end.
                        if (cut.Position == CutPosition.Right)
                        {
                            mo.Angle = anotherlineOnBasicPlane.Direction().GetAngleOnPlane(
                                   parsedElement.BP.Left.Normal, parsedElement.BP.TopSide, false, false, false);
                        }

                        // The angle is converted to rounded decimal degrees before the range
                        // check. For example, 90° passes, while 2° or 175° return null.
                        double degreesAngle = MyUnit.ConvertToDecimalDegreesFromApiWithRounding(mo.Angle, parsedElement.E.Document, true, true);
                        if (degreesAngle < 3 || degreesAngle > 170)
                        {
                            return null;
                        }

                        // The insertion point is the same point as pointONFenceSideOnOnCutCoord:
                        // the face line meeting the opposite fence side on the top plane.
                        mo.InsertionPoint = parsedElement.BP.FenceSideOp.Intersect(faceLineWithTop, true);
                        mo.DistanceFromStart1 = mo.InsertionPoint.DistanceFromStart(parsedElement.BP.StartPlaneForDistance);

                        // This plane passes through the segment's midpoint with its normal along
                        // the cut direction, so it is a cross-section perpendicular to the cut.
                        Plane secondPlane = anotherlineOnBasicPlane.MiddlePoint().NewPlane(anotherlineOnBasicPlane.Direction().Negate());

                        // The face plane and the cross-section meet in a line through the face.
                        // Replacing it with the segment from its top-side point to its table-side
                        // point fixes its direction to run from top to table.
                        Autodesk.Revit.DB.Curve sp = IntersectionUtils.PlanePlaneIntersection(fnPlane, secondPlane);

                        XYZ intesectionWithTop = parsedElement.BP.TopSide.Intersect(sp, true);
                        XYZ intesectionWithTable = parsedElement.BP.TableSide.Intersect(sp, true);

                        sp = intesectionWithTop.NewLine(intesectionWithTable, true);

                        // The face normal is projected into the top side and negated, giving the
                        // in-plane reference direction the bevel is measured from.
                        XYZ vectorOnTableSide = VectorUtils.GetVectorOnPlane(fn, parsedElement.BP.TopSide).Negate();
                        mo.Bevel = sp.Direction().GetAngleOnPlane(vectorOnTableSide, secondPlane, false, false, false);

                        // As with the angle, Right cuts swap the operands so the bevel is measured
                        // from the other side.
                        if (cut.Position == CutPosition.Right)
                        {
                            mo.Bevel = vectorOnTableSide.GetAngleOnPlane(sp.Direction(), secondPlane, false, false, false);
                        }

                        double degreesBevel = MyUnit.ConvertToDecimalDegreesFromApiWithRounding(mo.Bevel, parsedElement.E.Document, true, true);

                        // Depth is the perpendicular distance from the insertion point down to the
                        // table side.
                        XYZ insertionPointToTable = ProjectionUtils.PointProjectionOnPlane(parsedElement.BP.TableSide, mo.InsertionPoint);
                        mo.CutDepth = mo.InsertionPoint.DistanceTo(insertionPointToTable);

                        // Calculate sets ActualPosition to TopSide. The other method leaves it as
                        // MachineOperation sets it.
                        mo.ActualPosition = CutPosition.TopSide;
                    }
                    else
                    {
                        // Without faces there is nothing to measure, so the cut sits at the start
                        // (0) for Left, or at the element's approximate solid length for any other
                        // position.
                        if (cut.Position == CutPosition.Left)
                        {
                            mo.DistanceFromStart1 = 0;
                        }
                        else
                        {
                            mo.DistanceFromStart1 = parsedElement.LC_by_Solids.ApproximateLength;
                        }
                    }

                    #region Set remain parameters

                    mo.Type = CutType.Cut;

                    #endregion

                    // A successful result always holds exactly one operation.
                    return new List<ICut>() { mo };
                }
            }
            catch (Exception)
            {

            }

            // Reached when cut is null or when any step throws.
            return new List<ICut>();
        }

        /// <summary>
        /// Same flow as Calculate, but the angle comes from the Bottom normal and the face normal.
        /// The bevel is measured in a plane across the face's line with Back, and the insertion
        /// point is where the face meets both Back and Top.
        /// </summary>
        public List<ICut> CalculateWithNegativeDistanceFromStart(IParsedElement parsedElement, CutInfo cut)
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

                        #region Check Cut Position

                        XYZ fn = cut.CutFaces[0].N;
                        XYZ fc = cut.CutFaces[0].F.GetFaceCenter();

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

                        //Angle
                        mo.Angle = parsedElement.BP.Bottom.Normal.AngleOnPlaneTo(
                            cut.CutFaces[0].N, parsedElement.PV.Front)
                            .RecalculateAngle();

                        // The same 3–170 degree window as in Calculate applies, checked before any
                        // intersection is built.
                        double degreeAngle = MyUnit.ConvertToDecimalDegreesFromApiWithRounding(mo.Angle, parsedElement.E.Document, true, true);
                        if (degreeAngle < 3 || degreeAngle > 170)
                        {
                            return null;
                        }

                        Plane fnPlane = PlaneUtils.NewPlane(cut.CutFaces[0].N, cut.CutFaces[0].F.GetNotTransformedOrigin());

                        //inner line of intersecion two angle face. Common line of this two plane
                        Plane front = parsedElement.BP.Back;
                        // The face line is taken with the Back plane, although the variable is
                        // named front. Null means the face is parallel to Back.
                        Autodesk.Revit.DB.Line faceLineWithFront = IntersectionUtils.PlanePlaneIntersection(fnPlane, front);

                        if (faceLineWithFront is null)
                        {
                            return null;
                        }

                        // A plane through the face center with its normal along that line cuts
                        // both the face and Back at right angles. Its two intersection lines give
                        // one direction in the face and one in Back.
                        Plane planeTest = PlaneUtils.NewPlane(faceLineWithFront.Direction, fc);
                        Autodesk.Revit.DB.Line firstBottom = IntersectionUtils.PlanePlaneIntersection(planeTest, fnPlane);
                        XYZ firstVector = firstBottom.Direction.Normalize();

                        Autodesk.Revit.DB.Line firstSecond = IntersectionUtils.PlanePlaneIntersection(planeTest, front);
                        XYZ secondVector = firstSecond.Direction.Normalize();

                        XYZ firstTestPoint = fc + secondVector * 1e6;
                        XYZ secondTestPoint = fc + firstVector * 1e6;

                        // Each probe point lies one million units out along a vector. The face
                        // direction is turned to point toward the Front plane's normal side.
                        if (!secondTestPoint.IsPointInFrontOfPlaneByNormal(parsedElement.BP.Front))
                        {
                            firstVector = firstVector.Negate();
                        }

                        // Only Right cuts orient the Back direction toward the Left plane's normal
                        // side. Left keeps whatever direction the intersection returned.
                        if (cut.Position == CutPosition.Right)
                        {
                            if (!firstTestPoint.IsPointInFrontOfPlaneByNormal(parsedElement.BP.Left))
                            {
                                secondVector = secondVector.Negate();
                            }
                        }

                        mo.Bevel = firstVector.AngleOnPlaneTo(secondVector, planeTest.Normal).RecalculateAngle();
                        if (cut.Position == CutPosition.Left)
                        {
                            mo.DistanceFromStart1 = parsedElement.L_by_Solids;
                        }

                        Plane top = parsedElement.BP.Top;
                        Autodesk.Revit.DB.Line faceLineWithTop = IntersectionUtils.PlanePlaneIntersection(fnPlane, top);

                        if (faceLineWithTop is null)
                        {
                            return null;
                        }

                        // The insertion point is the corner where the face's line on Back meets
                        // its line on Top.
                        mo.InsertionPoint = IntersectionUtils.GetLinesIntersectionPoint(faceLineWithFront, faceLineWithTop);
                        mo.DistanceFromStart1 = mo.InsertionPoint.DistanceFromStart(parsedElement.BP.StartPlaneForDistance);

                        XYZ vec = faceLineWithFront.Direction;
                        XYZ testPoint = mo.InsertionPoint + faceLineWithFront.Direction * 10;

                        if (!testPoint.IsPointInFrontOfPlaneByNormal(top))
                        {
                            vec = vec.Negate();
                        }

                        // Depth is measured to TopSide and width to FenceSideOp, both as
                        // perpendicular distances from the insertion point.
                        XYZ insertionPointToTop = ProjectionUtils.PointProjectionOnPlane(parsedElement.BP.TopSide, mo.InsertionPoint);
                        XYZ insertionPointToOpSIde = ProjectionUtils.PointProjectionOnPlane(parsedElement.BP.FenceSideOp, mo.InsertionPoint);

                        mo.CutDepth = mo.InsertionPoint.DistanceTo(insertionPointToTop);
                        mo.CutWidth = mo.InsertionPoint.DistanceTo(insertionPointToOpSIde);
                    }
                    else
                    {
                        if (cut.Position == CutPosition.Left)
                        {
                            mo.DistanceFromStart1 = 0;
                        }
                        else
                        {
                            mo.DistanceFromStart1 = parsedElement.LC_by_Solids.ApproximateLength;
                        }

                    }

                    #region Set remain parameters

                    mo.Type = CutType.Cut;

                    #endregion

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
