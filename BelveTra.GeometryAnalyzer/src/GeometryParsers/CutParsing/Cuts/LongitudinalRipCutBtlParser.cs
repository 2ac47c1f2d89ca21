using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    /// <summary>
    /// Parses a longitudinal rip cut, a cut face running along the beam and looking to one of its
    /// long sides, into a RipCut. A rip cut detail is first turned into the beam faces lying on the
    /// detail's plane. BTL measures the reference side distance at the face corner nearest to it.
    /// </summary>
    public class LongitudinalRipCutBtlParser : ICutParser
    {
        protected DocumentContainer _docH;

        public LongitudinalRipCutBtlParser(DocumentContainer docH)
        {
            _docH = docH;
        }

        public virtual List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            var ripCut = RipCutInfoByDetail(beam, cut);
            return ripCut != null ? CalculateForOneFace(beam, ripCut) : new List<ICut>();
        }

        /// <summary>
        /// A rip cut detail has the "CNC Command" longitudinalripcut (any case).
        /// </summary>
        public static bool IsLongitudinalRipCutElement(Element e)
        {
            try
            {
                return e != null && CutsByDetailsHelperUtils.GetDetailCommandName(e, false, "bririnex").ToLower() == "longitudinalripcut";
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The rip cut of a detail: the planar beam faces on the plane through the detail's location
        /// point with the detail's normal; null when the detail cuts no such face.
        /// </summary>
        protected static CutInfo RipCutInfoByDetail(IParsedElement beam, CutInfo cut)
        {
            try
            {
                var detail = cut?.CuttingElement as FamilyInstance;
                if (detail != null && cut.Type == CutType.LongitudinalRipCut)
                {
                    var t = beam.PV?.AppliedTransform ?? Transform.Identity;
                    var lp = t.OfPoint(CutsByDetailsHelperUtils.GetLocationPointByConnector(detail));
                    var n = t.OfVector(CutsByDetailsHelperUtils.GetDetailNormal(detail));
                    var faces = beam.Faces.FindAll(f => f.F is PlanarFace && f.N.AreEqualInAnyDirection(n) && f.P.IsOnPlane(lp));
                    if (!faces.IsNullOrEmptyIList())
                    {
                        var sidePlane = beam.BP.FindSidePlaneBySmallestAngleToDir(faces[0].N, beam.BP.Right.Normal);
                        return new CutInfo()
                        {
                            Type = CutType.LongitudinalRipCut,
                            Position = sidePlane != null ? beam.BP.FindPositionByNormal(sidePlane.Normal) : CutPosition.None,
                            CuttingElement = detail,
                            HostSolidData = cut.HostSolidData,
                            MainFace = faces[0],
                            CutFaces = faces
                        };
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// One RipCut from the cut's main face (or its only cut face): the beam side the face looks
        /// to is the cut position, start and end come from the face's extent along the beam, the
        /// depth from its deepest point below the cut position plane. Empty list when it cannot be
        /// measured.
        /// </summary>
        public static List<ICut> CalculateForOneFace(IParsedElement beam, CutInfo cut) => CalculateForOneFace(beam, cut, false);

        protected static List<ICut> CalculateForOneFace(IParsedElement beam, CutInfo cut, bool measureAtFaceCenter)
        {
            try
            {
                var face = cut?.MainFace ?? (cut?.CutFaces?.Count == 1 ? cut.CutFaces[0] : null);
                if (face?.F is PlanarFace)
                {
                    var cutPositionPlane = beam.BP.FindSidePlaneBySmallestAngleToDir(face.N, beam.BP.Right.Normal);
                    var position = cutPositionPlane != null ? beam.BP.FindPositionByNormal(cutPositionPlane.Normal) : CutPosition.None;
                    Plane lsp = null;
                    Plane rsp = null;
                    if (position != CutPosition.None)
                        beam.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref lsp, ref rsp);

                    var points = face.F.GetPointsOfFaceEadges()?.SortPointsInDirection(beam.BP.Right.Normal);
                    if (lsp != null && rsp != null && !points.IsNullOrEmptyIList())
                    {
                        var referencePoint = measureAtFaceCenter ? face.C : points.OrderBy(p => p.DistanceTo(rsp)).First();
                        var ripCut = new RipCut(cut)
                        {
                            Type = CutType.LongitudinalRipCut,
                            Position = position,
                            DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(points.First(), beam.BP.StartPlaneForDistance),
                            DistanceFromEnd1 = points.Last().DistanceTo(beam.BP.EndPlaneForDistance),
                            DistanceFromReferenceSide = referencePoint.DistanceTo(rsp),
                            Depth = points.Max(p => p.DistanceTo(cutPositionPlane)),
                            Angle = AngleUtils.GetAngleOnPlane(cutPositionPlane.Normal, face.N, beam.BP.Right.Normal, true),
                            CutPositionPlane = cutPositionPlane,
                            ReferenceSidePlane = rsp,
                            CutDatumPlane = face.P
                        };
                        return new List<ICut>() { ripCut };
                    }
                }
            }
            catch { }
            return new List<ICut>();
        }
    }
}
