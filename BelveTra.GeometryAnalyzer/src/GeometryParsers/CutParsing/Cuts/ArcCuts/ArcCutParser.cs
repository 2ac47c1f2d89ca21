/*
 * Derives an arc cut from a beam cut made by a single cylindrical face.
 * GetArcTrimmedByCutPositionPlane builds the full circle of the cylinder around its axis and
 * intersects it with the beam's bounding plane at the cut position. It returns the arc between the
 * two crossing points that passes through the circle on the side of the chord midpoint. Calculate
 * turns that arc into a chord length, a depth from the arc midpoint to the position plane and an
 * insertion point, while IsPossibleArcCut accepts only arcs shorter than a half circle.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ArcCuts
{
    public class ArcCutParser : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beam, CutInfo cutInfo)
        {
            try
            {
                var arcCut = GetArcTrimmedByCutPositionPlane(beam, cutInfo);
                if (arcCut != null)
                {
                    var point1 = arcCut.GetMiddlePointOfCurve();
                    var plane1 = beam.BP.GetBoundingPlaneByPosition(cutInfo.Position);
                    // Despite its name, plane2 is a point: the arc midpoint projected onto the
                    // position plane, used both as insertion point and as the base for depth.
                    var plane2 = plane1.PointProjectionOnPlane(point1);
                    if (plane2 != null)
                    {
                        var arc = new ArcCut(cutInfo);
                        // CutLenght is the straight chord between the arc's end points, not the
                        // arc length.
                        arc.CutLenght = arcCut.GetEndPoint(0).DistanceTo(arcCut.GetEndPoint(1));
                        arc.CutPositionPlane = plane1;
                        arc.CutDepth = point1.DistanceTo(plane2);
                        arc.InsertionPoint = plane2;
                        arc.DepthPoint = point1;
                        arc.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(plane2, beam.BP.StartPlaneForDistance);

                        return new List<ICut>() { arc };
                    }
                }
            }
            catch { }
            
            return new List<ICut>();
        }

        public static Arc GetArcTrimmedByCutPositionPlane(IParsedElement beam, CutInfo cut)
        {
            // Only a cut with exactly one face, and that face cylindrical, can yield an arc;
            // anything else returns null.
            if (cut.CutFaces.Count == 1 && cut.CutFaces[0].F is CylindricalFace cf)
            {
                try
                {
                    // The cylinder axis must be perpendicular to the position plane's normal, so
                    // the circle around the axis crosses that plane.
                    var cf_Axis_Normal_Angle = cf.Axis.GetRealAngle(beam.BP.GetBoundingPlaneByPosition(cut.Position).Normal);
                    if (cf_Axis_Normal_Angle.IsDoublesEqual(AngleUtils.PI_Div_2)) // Cylindrical Face and editing plane are Perp.
                    {
                        var o = cf.Origin;
                        // The radius is the length of the cylinder's radius vector at index 0.
                        var cf_Radius = o.DistanceTo(o + cf.get_Radius(0));
                        var cf_plane = PlaneUtils.NewPlane(cf.Axis, o);
                        var arc = CurveUtils.NewArc(cf_plane, cf_Radius, 0d, AngleUtils.FromDegreesToRadians(360));
                        var points = IntersectionUtils.ArcPlaneIntersection(arc, beam.BP.GetBoundingPlaneByPosition(cut.Position));
                        // Exactly two crossing points are required; a tangent circle or no
                        // intersection gives null.
                        if (!points.IsNullOrEmptyIList() && points.Count == 2)
                        {
                            XYZ middle_point = points.GetMiddlePoint();
                            // A 1000-unit ray from the center through the chord midpoint finds the
                            // arc's third point on the midpoint's side, so the radius must be
                            // under 1000 for a point to be found.
                            Line line1 = LineUtils.NewLineBound(arc.Center, arc.Center + VectorUtils.GetVector(arc.Center, middle_point) * 1000);
                            var int_point = IntersectionUtils.GetCurvesIntersectionPoint(arc, line1);
                            if (int_point != null)
                            {
                                return CurveUtils.NewArc(points[0], points[1], int_point);
                            }
                        }
                    }
                }
                catch { }
            }

            return null;
        }

        public static bool IsPossibleArcCut(IParsedBeam beam, CutInfo cut)
        {
            try
            {
                var arcCut = GetArcTrimmedByCutPositionPlane(beam, cut);
                if (arcCut != null)
                {
                    // Example: with radius 1 a half circle is about 3.14 long, so an arc of length
                    // 2 passes and a 200-degree arc of about 3.49 does not.
                    return arcCut.ApproximateLength < Math.PI * arcCut.Radius;
                }
            }
            catch { }
            
            return false;
        }
    }
}
