/*
 * Holds one member's view of a truss junction (the beam, its location line, its direction pointing
 * away from the hub point and its angles to a reference member), plus static helpers that build
 * these records and turn them into cut depths. CollectDirectionAndAngleInformation fills one
 * record per other beam at a hub. It gets directions from GetVectorByHubPoint and curves from a
 * shared id-to-curve dictionary, which AddMissingLocationLine must already have filled for each
 * beam. The reference record passed in must already carry its own VectorFromHubNormalized.
 * GetDepth turns a pair of records into a cut or cope depth, and GetPointConnectionTypeFromPoint
 * tells which end of a line sits at a given point.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Revit.SortAndCope.Core;
using BelveTra.Utilities;
using Autodesk.Revit.DB.Analysis;

namespace BelveTra.Revit.SortAndCope.Classes
{
    public class IntersectionInfo
    {
        public FamilyInstance Beam { get; set; }
        public Line LocationCurve { get; set; }
        /// <summary>
        /// Angle on the truss plane from the reference member's hub direction to this one, in the 0
        /// to 2π range AngleOnPlaneTo gives; neighbours are sorted by it to tell left from right,
        /// and values above π are read as lying on the other side.
        /// </summary>
        public double IntersectionAngle { get; set; }
        /// <summary>
        /// Unsigned angle between the two hub directions, 0 to π. The cut angle is π/2 minus this
        /// value, and when two neighbours collide the one with the smaller value is kept.
        /// </summary>
        public double RealAngle { get; set; }
        /// <summary>
        /// Set only by the main-web selection in the coping command; a main web takes its left and
        /// right neighbours from its chord list first.
        /// </summary>
        public bool isMainBeam { get; set; }
        public bool Perpendicular { get; set; }
        public bool isChord { get; set; }
        /// <summary>
        /// Selects the Start or End family of parameter names when values are written for this
        /// member.
        /// </summary>
        public bool StartPoint { get; set; }
        public XYZ VectorFromHubNormalized { get; set; }
        public XYZ VectorFromHub { get; set; }
        public bool IsVertical { get; set; }
        /// <summary>
        /// Whole-number result of AngleToIncrementGroup, set only for vertical non-chord neighbours
        /// when vertical web junctions are requested; it replaces RealAngle in the cut-angle
        /// formula.
        /// </summary>
        public int VerticalCutAngle { get; set; }

        /// <summary>
        /// Gets depth of Cut or Cop to be applied to the Provided Beam
        /// </summary>
        /// <param name="beamWithIntersectionInfo">Beam that we run throug loop not knowing anything about its orientation and its relation to the intersections nearby
        /// Here we get real info for this Element using our methods that calculate numbers</param>
        /// <param name="intersectionInfo"></param>
        /// <returns></returns>
        public static double GetDepth(Truss truss, IntersectionInfo beamWithIntersectionInfo, IntersectionInfo intersectionInfo)
        {
            // Stays 0 when the neighbour is not a chord but this member is, so a web never gives a
            // chord a depth.
            double depth = 0;

            if (intersectionInfo.isChord || (!beamWithIntersectionInfo.isChord))
            {
                if (truss != null)
                {
                    // With a truss the depth is half the web's width plus the largest of the two
                    // chord-size values and the neighbour's distance to the horizontal plane.
                    // Example: web width 0.3, chord values 0.2 and 0.25, distance 0.1 gives 0.15 +
                    // 0.25 = 0.4.
                    double webWidth = 0;

                    // When the neighbour is a top chord, this member's width is taken as the web
                    // width; otherwise the neighbour's is.
                    if (TrussUtils.IsTopChord(truss, intersectionInfo.Beam))
                    {
                        webWidth = beamWithIntersectionInfo.Beam.GetBeamBTransformed();
                    }
                    else
                    {
                        webWidth = intersectionInfo.Beam.GetBeamBTransformed();
                    }

                    var isMetalTruss = truss.TrussType.IsMetalTrussByMetalTrussParam();

                    // Metal trusses keep the two chord sizes in their Left and Right values,
                    // others in Depth and Width; which of the pair is larger does not matter,
                    // because Max picks it.
                    var maxChordWidth = isMetalTruss ? truss.GetBeamByMetalTruss("Left") : truss.GetBeamByMetalTruss("Depth");

                    var minChordWidth = isMetalTruss ? truss.GetBeamByMetalTruss("Right") : truss.GetBeamByMetalTruss("Width");

                    var distance = intersectionInfo.Beam.GetDistance2HorizontalPlane();

                    depth = (webWidth / 2) + new[] { minChordWidth, maxChordWidth, distance}.Max();
                }
                else
                {
                    // Without a truss the depth is half the neighbour's height.
                    depth = intersectionInfo.Beam.GetBeamH() / 2;
                }                
            }            

            return depth;
        }

        /// <summary>
        /// Makes sure idCurveDic has the beam's location line. Returns true if the id is already
        /// there, whatever curve it holds. Otherwise it stores the curve and returns true only when
        /// the location curve is a Line; for arcs or other curves it returns false and leaves the
        /// dictionary unchanged.
        /// </summary>
        public static bool AddMissingLocationLine(FamilyInstance beam, ref Dictionary<int, Curve> idCurveDic)
        {
            if (!idCurveDic.ContainsKey(beam.Id.IntegerValue))
            {
                if ((beam.Location as LocationCurve).Curve is Line)
                {
                    var curve = (beam.Location as LocationCurve).Curve as Line;
                    
                    idCurveDic[beam.Id.IntegerValue] = curve;
                    
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only VectorFromHubNormalized is written. With isFromHub set, a direction whose dot
        /// product with planeNormal is negative is reversed before it is stored.
        /// </summary>
        public static void GetVectorByHubPoint(XYZ hubPoint, Curve curveMain, ref IntersectionInfo aI, XYZ planeNormal, bool isFromHub = false)
        {
            XYZ vectorFromHub = hubPoint.DirectionOfCurveIntersectionFromHub(curveMain);

            if (vectorFromHub.DotProduct(planeNormal) < 0 && isFromHub)
            {
                vectorFromHub = -vectorFromHub;
            }

            aI.VectorFromHubNormalized = vectorFromHub;
        }

        /// <summary>
        /// For each beam in beamsToProceed other than the reference aI, builds an IntersectionInfo
        /// from aI's point of view. The record goes to mainNeighbours when it counts as a chord,
        /// otherwise to withOtherBeamsNeighbours. Non-beams, aI itself and beams with a non-line
        /// location are skipped. Each beam's id must already be in idCurveDic, because its hub
        /// direction comes from that stored curve and not from the location read here.
        /// </summary>
        public static void CollectDirectionAndAngleInformation(XYZ planeNormal, XYZ point, IntersectionInfo aI, List<FamilyInstance> beamsToProceed, 
            bool proceedingChords, ref Dictionary<int, Curve> idCurveDic, bool verticalWebJunction,  
            ref List<IntersectionInfo> mainNeighbours, ref List<IntersectionInfo> withOtherBeamsNeighbours)
        {
            foreach (var beam in beamsToProceed)
            {
                if (beam.isBeam())
                {
                    if (aI.Beam.Id.IntegerValue != beam.Id.IntegerValue)
                    {
                        IntersectionInfo info = new IntersectionInfo();
                        info.Beam = beam;

                        // Whether the given list holds chords decides whether it counts as a chord,
                        // so the caller's proceedingChords flag determines isChord.
                        bool isChord = proceedingChords && IsItAChord(beamsToProceed, beam);

                        LocationCurve lc = beam.Location as LocationCurve;

                        if (lc.Curve is Line)
                        {
                            // The location line's own direction, used only for the vertical cut
                            // angle below.
                            var curveVector = (lc.Curve as Line).GetVectorOfCurve();

                            GetVectorByHubPoint(point, idCurveDic[beam.Id.IntegerValue], ref info, planeNormal, true);                            

                            var angle = aI.VectorFromHubNormalized.AngleOnPlaneTo(info.VectorFromHubNormalized, planeNormal);
                            var angle2 = aI.VectorFromHubNormalized.AngleTo(info.VectorFromHubNormalized);                            

                            info.Perpendicular = aI.VectorFromHubNormalized.IsPerpendicular(info.VectorFromHubNormalized);
                            
                            info.RealAngle = angle2;
                            info.IntersectionAngle = angle;
                            info.isChord = isChord;
                            info.LocationCurve = lc.Curve as Line;

                            // Vertical-cut data is filled only for vertical non-chord neighbours;
                            // if AngleToIncrementGroup throws, IsVertical is put back to false and
                            // VerticalCutAngle keeps 0.
                            if (verticalWebJunction)
                            {
                                try
                                {
                                    if (info.VectorFromHubNormalized.IsVertical() && info.isChord == false)
                                    {
                                        info.IsVertical = true;                                        
                                        info.VerticalCutAngle = aI.VectorFromHubNormalized.AngleToIncrementGroup(curveVector, planeNormal, 0, 9);
                                    }
                                }
                                catch
                                {
                                    info.IsVertical = false;                                
                                }
                            }

                            if (isChord)
                            {
                                mainNeighbours.Add(info);
                            }
                            else
                            {
                                withOtherBeamsNeighbours.Add(info);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the list is non-null, non-empty and contains the element; for a null or empty
        /// list it is false.
        /// </summary>
        public static bool IsItAChord(List<FamilyInstance> beamsToProceed, FamilyInstance element)
        {
            if (beamsToProceed != null && beamsToProceed.Count > 0)
            {
                if (beamsToProceed.Contains(element))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tells which end of the curve meets point. In chord mode each end point is compared with
        /// point at a 0.1 tolerance. Otherwise the curve's intersection with point must not be
        /// Disjoint, and the point Revit reports is compared with the ends by PointsAreEqual. A
        /// point inside the curve away from both ends, or a null input, gives None.
        /// </summary>
        public static LineConection GetPointConnectionTypeFromPoint(XYZ point, Curve chordWithMissingLocLine, bool isChordProceeding)
        {
            if (point != null && chordWithMissingLocLine != null)
            {
                double tolerance = 0.1;

                if (isChordProceeding)
                {
                    if (chordWithMissingLocLine.GetEndPoint(0).IsAlmostEqualTo(point, tolerance))
                    {
                        return LineConection.Start;
                    }

                    if (chordWithMissingLocLine.GetEndPoint(1).IsAlmostEqualTo(point, tolerance))
                    {
                        return LineConection.End;
                    }
                }
                else
                {
                    if (chordWithMissingLocLine.Intersect(point, out IntersectionResult result) == SetComparisonResult.Disjoint)
                    {
                        return LineConection.None;
                    }

                    if (chordWithMissingLocLine.GetEndPoint(0).PointsAreEqual(result.XYZPoint))
                    {
                        return LineConection.Start;
                    }
                    if (chordWithMissingLocLine.GetEndPoint(1).PointsAreEqual(result.XYZPoint))
                    {
                        return LineConection.End;
                    }
                    
                }
            }
            return LineConection.None;
        }
    }
}
