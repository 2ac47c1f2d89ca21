/*
 * Builds seat cuts with a GeneralSeatCutParser that finds center faces by grouping, then fills in
 * each SeatCut's angle, scaled length, depth, rotation and start distance. The angle is measured
 * between the left-side center curve and the beam's left normal, on the center face plane. When
 * the rotation is zero but the cut position plane is not aligned with the center face, and a left
 * face exists, RecalculateRotationAndBeverAngles supplies the rotation and may set the bevel. Any
 * exception yields an empty list.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Geometry.Extensions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Hundegger
{
    public class RotatedSeatCutParserHundegger : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                GeneralSeatCutParser parser = new GeneralSeatCutParser(GeneralSeatCutParser.CenterFaceByGrouping);
                var seatCuts = parser.Calculate(beam, cut);

                if (!seatCuts.IsNullOrEmptyIList())
                {
                    var ret = new List<ICut>();
                    foreach (var item in seatCuts)
                    {
                        var seatCut = item as SeatCut;
                        if (seatCut != null)
                        {
                            var vect = seatCut.LeftSideCenterFaceCurve.GetVectorOfCurve();
                            seatCut.AngleDir = vect;
                            seatCut.Angle = AngleUtils.GetAngleOnPlane(vect, beam.BP.Left.Normal, seatCut.CenterFace.N, false, false, false);
                            // Scales the length by the sine of the angle. For example, 200 at π/6
                            // becomes 100, while at π/2 the length is unchanged.
                            seatCut.CutLenght = seatCut.CutLenght * Math.Sin(seatCut.Angle);
                            // The depth is the perpendicular distance from the insertion point to
                            // the cut position plane.
                            seatCut.CutDepth = seatCut.InsertionPoint.DistanceTo(seatCut.CutPositionPlane.PointProjectionOnPlane(seatCut.InsertionPoint));
                            var rotation = AngleUtils.GetAngleOnPlane(beam.BP.Right.Normal, seatCut.TopSideCenterFaceCurve.GetVectorOfCurve(), seatCut.LeftSidePlane.Normal, false, false, false);
                            // Angles above π/2 lose a full turn, so 3π/2 becomes -π/2.
                            if (rotation > Math.PI / 2)
                                rotation -= Math.PI * 2;

                            // A zero rotation with a cut plane that is tilted against the center
                            // face means the tilt was not captured, so it is recomputed from the
                            // left face.
                            if (rotation.IsDoublesEqual(0) && !seatCut.CutPositionPlane.Normal.IsAlmostEqualTo(seatCut.CenterFace.N)
                                && seatCut.LeftFace != null)
                            {
                                rotation = RecalculateRotationAndBeverAngles(beam, seatCut);
                            }
                            seatCut.RotationAngle = rotation;
                            seatCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(seatCut.InsertionPoint, beam.BP.StartPlaneForDistance);
                            ret.Add(seatCut);
                        }
                    }
                    return ret;
                }
            }
            catch
            { }
            return new List<ICut>();
        }
        /// <summary>
        /// Sets Bevel as a side effect and returns the rotation. It returns 0 if anything throws,
        /// and the bevel may already have been written by then.
        /// </summary>
        static double RecalculateRotationAndBeverAngles(IParsedElement beam, SeatCut seatCut)
        {
            double rotation = 0;
            try
            {
                // Direction derived from the center face normal and the beam's left plane, used as
                // the reference for the bevel.
                var leftPlaneLeftFaceIntersectionVect = VectorUtils.GetVectorOnPlane(seatCut.CenterFace.N, beam.BP.Left).Normalize();
                var fixedBevel = seatCut.CutPositionPlane.Normal.AngleOnPlaneTo(leftPlaneLeftFaceIntersectionVect, beam.BP.Left.Normal);
                // Bevels below π/2 are kept and those in [3π/2, 2π] become negative, so 7π/4 gives
                // -π/4. Values in between leave Bevel untouched.
                if (fixedBevel < Math.PI / 2)
                {
                    seatCut.Bevel = fixedBevel;
                }
                else if (fixedBevel.IsMoreOrEqual(Math.PI / 2 * 3) && fixedBevel.IsLessOrEqual(Math.PI * 2))
                {
                    fixedBevel -= Math.PI * 2;
                    seatCut.Bevel = fixedBevel;
                }

                // Plane at a right angle to the cut position plane, oriented with respect to the
                // beam's right plane. The rotation is measured in it.
                var plane = beam.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(seatCut.CutPositionPlane);
                var line2Vect = VectorUtils.GetVectorOnPlane(seatCut.LeftFace.N, plane).Normalize();
                var line1Vect = VectorUtils.GetVectorOnPlane(line2Vect, seatCut.CutPositionPlane).Normalize();
                // Rotation is the angle from the left-face-derived vector to its counterpart on
                // the cut position plane, measured about the perpendicular plane's normal.
                rotation = line2Vect.AngleOnPlaneTo(line1Vect, plane.Normal);
                // Same wrap as the bevel: 7π/4 becomes -π/4, while values between π/2 and 3π/2
                // stay as they are.
                if (rotation.IsMoreOrEqual(Math.PI / 2 * 3) && rotation.IsLessOrEqual(Math.PI * 2))
                {
                    rotation -= Math.PI * 2;
                }
            }
            catch
            { }
            return rotation;
        }
    }
}
