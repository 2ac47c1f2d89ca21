/*
 * Computes seat cuts by delegating to an injected parser, then adds the angles, depth, rotation
 * and start distance to each SeatCut it returns. When profile cutting is enabled, the profile
 * contour parser is tried first if the seat cuts are missing or leave more than one face of the
 * cut unused; a non-empty contour result replaces the seat cuts. Items that are not SeatCut are
 * dropped. Any exception yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Hundegger
{
    public class GeneralSeatCutHundeggerParser : ICutParser
    {
        ICutParser _generalSeatCutParser;
        /// <summary>
        /// Set through the property rather than the constructor; when null, the contour fallback is
        /// skipped and the seat cuts are used.
        /// </summary>
        public ICutParser ProfileContourParser { get; set; }
        bool _tryProfileCut = false;
        public GeneralSeatCutHundeggerParser(ICutParser seatCutParser, bool tryProfileCut = false)
        {
            _generalSeatCutParser = seatCutParser;
            _tryProfileCut = tryProfileCut;
        }
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                var seatCuts = _generalSeatCutParser.Calculate(beam, cut);

                if (_tryProfileCut)
                {
                    // Counts the faces the seat cuts consume. For example, a cut with 5 faces and
                    // seat cuts covering 3 leaves 2 unused, which is more than 1 and triggers the
                    // contour attempt.
                    int faceCount = seatCuts?.Sum(x => x.CutData.AllFaces.Count) ?? 0;

                    if (seatCuts.IsNullOrEmptyIList() || cut.AllFaces.Count - faceCount > 1)
                    {
                        var cuts = ProfileContourParser?.Calculate(beam, cut);
                        // An empty or null contour result falls through to the seat cut handling
                        // below.
                        if (!cuts.IsNullOrEmptyIList())
                            return cuts;
                    }
                }

                if (!seatCuts.IsNullOrEmptyIList())
                {
                    var ret = new List<ICut>();
                    foreach (var item in seatCuts)
                    {
                        var cut1 = item as SeatCut;
                        if (cut1 != null)
                        {
                            var vect = cut1.LeftSideCenterFaceCurve.GetVectorOfCurve();
                            cut1.AngleDir = vect;
                            // Defaults to a right angle. It is replaced below only when the
                            // rotation comes out as zero and a center face exists.
                            cut1.Angle = Math.PI / 2;
                            // The depth is the perpendicular distance from the insertion point to
                            // its projection on the cut position plane.
                            cut1.CutDepth = cut1.InsertionPoint.DistanceTo(cut1.CutPositionPlane.PointProjectionOnPlane(cut1.InsertionPoint));

                            var rotation = AngleUtils.GetAngleOnPlane(beam.BP.Right.Normal, cut1.TopSideCenterFaceCurve.GetVectorOfCurve(), cut1.LeftSidePlane.Normal, false, true, false);
                            // Shifts angles above π/2 down by a full turn, so 3π/2 becomes -π/2.
                            if (rotation > Math.PI / 2)
                                rotation -= Math.PI * 2;
                            cut1.RotationAngle = rotation;

                            if (rotation.IsAngle0() && cut1.CenterFace != null)
                                cut1.Angle = AngleUtils.GetAngleOnPlane(vect, beam.BP.Left.Normal, cut1.CenterFace.N, false, false, true);

                            cut1.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(cut1.InsertionPoint, beam.BP.StartPlaneForDistance);

                            if (cut.Type == CutType.LongitudinalRipCut)
                            {
                                // Attaches the first single-face rip cut as an alternative, or
                                // null when there is none.
                                cut1.AlternativeCut = LongitudinalRipCutHundegerParser.CalculateForOneFace(beam, cut)?.FirstOrDefault();
                            }

                            ret.Add(cut1);
                        }
                    }
                    return ret;
                }
            }
            catch
            { }
            // Reached when the seat cuts are empty or null, or when an exception was swallowed.
            return new List<ICut>();
        }
    }
}
