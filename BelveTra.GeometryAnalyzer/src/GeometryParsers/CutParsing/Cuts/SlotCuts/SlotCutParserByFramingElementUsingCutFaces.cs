/*
 * Parses a slot cut on a structural framing element from its cut faces by handing it to the
 * general rectangular-hole parser and then re-basing each result as a slot. Before delegating, it
 * fills in a missing cut position and main face on the incoming CutInfo, so the caller's object is
 * changed. Each returned RectHoleCut gets its insertion point moved to the start of its length
 * curve. Its distances and angle are then recomputed from that point, and its type is changed.
 * Results that are not RectHoleCut are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SlotCuts
{
    public class SlotCutParserByFramingElementUsingCutFaces : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                GeneralRectHoleCutParser rectHolesParser = new GeneralRectHoleCutParser();
                if (cut.Position == CutPosition.None)
                {
                    cut.Position = CutInfo.GetCutPosition(cut);
                }
                if (cut.MainFace == null)
                {
                    // The main face is the first beam face at the cut's position whose GUID
                    // appears among the joined faces of every cut face. With no cut faces at all,
                    // All is true and the first face at that position is taken; with no match,
                    // MainFace stays null.
                    cut.MainFace = beamM.BF.GetFacesByPosition(cut.Position)
                        .Find(f => cut.CutFaces.All(cf => cf.JoinedFaces.Any(jf => jf.JoinedFace.GUID == f.GUID)));
                }

                List<ICut> rcs = rectHolesParser.Calculate(beamM, cut);
                if (!rcs.IsNullOrEmptyIList())
                {
                    List<ICut> slotCuts = new List<ICut>();
                    foreach (ICut iCut in rcs)
                    {
                        RectHoleCut rc = iCut as RectHoleCut;
                        if (rc != null) 
                        {
                            rc.InsertionPoint = CurveUtils.GetEndPoint(rc.LengthCurve, 0);
                            rc.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(
                                rc.InsertionPoint,
                                beamM.BP.StartPlaneForDistance);

                            // The reference-side distance is the length from the insertion point
                            // to its own projection on the right side plane.
                            rc.DistanceFromReferenceSide = rc.InsertionPoint.DistanceTo(
                                ProjectionUtils.PointProjectionOnPlane(
                                    rc.RightSidePlane,
                                    rc.InsertionPoint));

                            // The angle runs from the length curve's direction to the beam's
                            // location line direction, measured around the cut plane normal, and
                            // is then passed through RecalculateAngle.
                            rc.Angle = rc.LengthCurve
                                    .GetVectorOfCurve()
                                    .AngleOnPlaneTo(
                                        beamM.LoctionLineDirection(),
                                        rc.CutPositionPlane.Normal)
                                    .RecalculateAngle();

                            rc.Type = CutType.SlotByStructuralFramingDetail;
                            slotCuts.Add(rc);
                        }
                    }
                    return slotCuts;
                }
            }
            catch
            {
            }
            // A null cut (which throws at the position check), an empty parser result or any
            // exception ends here with an empty list.
            return new List<ICut>();
        }
    }
}
