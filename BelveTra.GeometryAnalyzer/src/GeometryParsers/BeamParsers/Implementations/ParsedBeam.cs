/*
 * Holds one element with several alternative sets of bounding planes, and derives its center
 * curve, sizes and side center lines from them. BP resolves which set is active, CalculateLC
 * builds the center curve from it or from the element's location curve, and the size, center-line
 * and GetSideCenterLines members read from these. Nothing is cached, so every read of LC_by_Solids
 * or of a member built on it recomputes the curve.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ParsedBeam : IParsedBeam, IParsedElement
    {
        private Element _e;
        private BoundingPlanes _bp;

        public bool IsDetail { get; set; }

        public string ElementUID { get; set; }

        public Document Doc { get; set; }

        public Element E
        {
            get
            {
                return _e;
            }
            set
            {
                _e = value;
            }
        }
        public PositionVectors ElementPv { get; set; }
        public PositionVectors PV { get; set; }
        public BoundingPlanes BPInitial { get; set; }
        /// <summary>
        /// The read priority is BpOriginalGeometry when UseBpOriginalGeometry is set and it is
        /// non-null, then BPOriginal, then the value last assigned here; so an assignment to BP
        /// only shows while BPOriginal is null and the override is off.
        /// </summary>
        public BoundingPlanes BP 
        {
            get
            {
                if (UseBpOriginalGeometry && BpOriginalGeometry != null) return BpOriginalGeometry;
                else if (BPOriginal != null) return BPOriginal;
                else return _bp;
            }
            set
            {
                _bp = value;
            }
        }
        public BoundingPlanes BPOriginal { get; set; }
        public BoundingPlanes BpByElementPv { get; set; }
        public bool UseBpOriginalGeometry { get; set; }
        public BoundingPlanes BpOriginalGeometry { get; set; }
        public BoundingFaces BF { get; set; }
        public List<FaceInfo> Faces { get; set; }
        public List<CutInfo> InitialCutouts { get; set; }
        /// <summary>
        /// Recomputed through CalculateLC on every read, so each access may give a different Curve
        /// object.
        /// </summary>
        public Curve LC_by_Solids 
        {
            get 
            {
                return CalculateLC();
            }
        }
        /// <summary>
        /// The member access requires LC_by_Solids to be non-null.
        /// </summary>
        public double L_by_Solids
        {
            get
            {
                return LC_by_Solids.ApproximateLength;
            }
        }
        /// <summary>
        /// These sizes read BPOriginal first and fall back to BP, so while BPOriginal is set they
        /// ignore the UseBpOriginalGeometry override that BP honors.
        /// </summary>
        public double W_by_Solids
        {
            get
            {
                return (BPOriginal ?? BP).Back.DistanceTo((BPOriginal ?? BP).Front);
            }
        }
        public double H_by_Solids
        {
            get
            {
                return (BPOriginal ?? BP).Top.DistanceTo((BPOriginal ?? BP).Bottom);
            }
        }
        /// <summary>
        /// The _PV variants measure between the Left and Right, FenceSide and FenceSideOp, and
        /// TableSide and TopSide planes instead.
        /// </summary>
        public double L_by_Solids_PV
        {
            get
            {
                return (BPOriginal ?? BP).Left.DistanceTo((BPOriginal ?? BP).Right);
            }
        }
        public double W_by_Solids_PV
        {
            get
            {
                return (BPOriginal ?? BP).FenceSide.DistanceTo((BPOriginal ?? BP).FenceSideOp);
            }
        }
        public double H_by_Solids_PV
        {
            get
            {
                return (BPOriginal ?? BP).TableSide.DistanceTo((BPOriginal ?? BP).TopSide);
            }
        }
        /// <summary>
        /// Both lists start empty rather than null.
        /// </summary>
        public List<ConnectedParsedBeamInfo> ConnectedBeams { get; set; } = new List<ConnectedParsedBeamInfo>();
        public List<ConnectedParsedBeamInfo> IntersectingBeams { get; set; } = new List<ConnectedParsedBeamInfo>();
        public Solid JoinedSolid { get; set; }
        /// <summary>
        /// The face center lines come from the active BP and are null when it is null.
        /// </summary>
        public Curve CenterLOnFence { get => (BP ?? BPOriginal)?.CenterLOnFence; }
        public Curve CenterLOnFenceOp { get => (BP ?? BPOriginal)?.CenterLOnFenceOp; }
        public Curve CenterLOnTable { get => (BP ?? BPOriginal)?.CenterLOnTable; }
        public Curve CenterLOnTop { get => (BP ?? BPOriginal)?.CenterLOnTop; }
        /// <summary>
        /// Returns up to five curves in the order center curve, table, fence, top and
        /// fence-opposite, skipping any that is null; LC_by_Solids is computed twice here.
        /// </summary>
        public List<Curve> CenterLines
        {
            get
            {
                List<Curve> centerLines = new List<Curve>();

                if (LC_by_Solids != null)
                    centerLines.Add(LC_by_Solids);

                if (CenterLOnTable != null)
                    centerLines.Add(CenterLOnTable);

                if (CenterLOnFence != null)
                    centerLines.Add(CenterLOnFence);

                if (CenterLOnTop != null)
                    centerLines.Add(CenterLOnTop);

                if (CenterLOnFenceOp != null)
                    centerLines.Add(CenterLOnFenceOp);

                return centerLines;
            }
        }
        public Dictionary<string, Object> AdditionalCachedProperties { get; set; } = new Dictionary<string, Object>();

        /// <summary>
        /// A null element is accepted and leaves Doc and ElementUID null.
        /// </summary>
        public ParsedBeam(Element e)
        {
            Doc = e?.Document;
            ElementUID = e?.UniqueId;
            E = e;
        }

        /// <summary>
        /// Prefers the CenterL of BPOriginal, then that of BP. Without it, the element's location
        /// curve is cut to a line from its crossing with BP.Left to its crossing with BP.Right
        /// using LineUtils.NewLine. If either crossing is missing, the uncut location curve is
        /// returned, and with no location curve at all, BP.CenterL is tried.
        /// </summary>
        private Curve CalculateLC()
        {
            Curve LC = (BPOriginal != null ? BPOriginal : BP)?.CenterL;

            if (LC == null)
            {
                LC = LocationUtils.GetLocationCurveCurve(E);

                if (LC != null && BP != null && BP.Left != null && BP.Right != null)
                {
                    XYZ start = IntersectionUtils.CurvePlaneIntersection(LC, BP.Left, true);
                    XYZ end = IntersectionUtils.CurvePlaneIntersection(LC, BP.Right, true);

                    if (start != null && end != null)
                        return LineUtils.NewLine(start, end, true);
                }
                else if (LC == null && BP != null)
                {
                    LC = BP.CenterL;
                }
            }

            return LC;
        }

        /// <summary>
        /// Projects each face center line onto a plane parallel to its face, shifted by offset
        /// along that face's normal; for example, offset 0 projects onto the face plane itself.
        /// Projections that come back null are left out, and the center curve comes first when
        /// includeLc is true.
        /// </summary>
        public List<Curve> GetSideCenterLines(double offset, bool includeLc = true)
        {
            List<Curve> sides = new List<Curve>();

            if (includeLc && LC_by_Solids != null)
            {
                sides.Add(LC_by_Solids);
            }

            if (CenterLOnTable != null)
            {
                Curve side = ProjectionUtils.CurveProjectionOnPlane(CenterLOnTable, BP.TableSide.Origin.Add(BP.TableSide.Normal.Multiply(offset)).NewPlane(BP.TableSide.Normal));

                if (side != null)
                {
                    sides.Add(side);
                }
            }

            if (CenterLOnFence != null)
            {
                Curve side = ProjectionUtils.CurveProjectionOnPlane(CenterLOnFence, BP.FenceSide.Origin.Add(BP.FenceSide.Normal.Multiply(offset)).NewPlane(BP.FenceSide.Normal));

                if (side != null)
                {
                    sides.Add(side);
                }
            }

            if (CenterLOnTop != null)
            {
                Curve side = ProjectionUtils.CurveProjectionOnPlane(CenterLOnTop, BP.TopSide.Origin.Add(BP.TopSide.Normal.Multiply(offset)).NewPlane(BP.TopSide.Normal));

                if (side != null)
                {
                    sides.Add(side);
                }
            }

            if (CenterLOnFenceOp != null)
            {
                Curve side = ProjectionUtils.CurveProjectionOnPlane(CenterLOnFenceOp, BP.FenceSideOp.Origin.Add(BP.FenceSideOp.Normal.Multiply(offset)).NewPlane(BP.FenceSideOp.Normal));

                if (side != null)
                {
                    sides.Add(side);
                }
            }

            return sides;
        }

    }
}
