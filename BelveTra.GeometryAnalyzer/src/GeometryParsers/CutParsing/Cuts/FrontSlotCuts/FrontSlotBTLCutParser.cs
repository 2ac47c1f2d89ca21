/*
 * Turns a slot cut that opens at one end of a beam into a single end-slot cutout. Calculate passes
 * the beam and cut to the injected slot-bounding provider, which returns the slot's box planes,
 * profiles and centre line. It then picks the insertion point and direction from whether the slot
 * opens at the left or right end, and measures the angles against the CPP and RSP planes. Sizes
 * and distances are copied onto an EndSlotCut. A null box or any exception gives an empty list.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
    public class FrontSlotBTLCutParser : ICutParser
    {
        private DocumentContainer _docH;
        private ISlotCutBoundingProvider _slotCutBoundingProvider;

        public FrontSlotBTLCutParser(DocumentContainer docH, ISlotCutBoundingProvider slotCutBoundingProvider)
        {
            _docH = docH;
            _slotCutBoundingProvider = slotCutBoundingProvider;
        }

        /// <summary>
        /// Returns a one-element list when the provider yields a bounding box, otherwise an empty
        /// list, so callers always receive a list.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                var slotCBI = _slotCutBoundingProvider.Provide(new SlotBoundingProviderArgs()
                {
                    BeamM = beamM,
                    Cut = cut
                });

                if (slotCBI != null)
                {
                    var endSlotCut = new EndSlotCut(cut);
                    // For a left-end slot the centre-line direction is used as is and the
                    // insertion point is the centre line's end. For a right-end slot the direction
                    // is negated and the start is used. rcSidePointOS is therefore always the
                    // other centre-line end from insertionP.
                    var cutDirOnRS = slotCBI.SlotBoundigMainInfo.EndCutPosition == Enums.CutPosition.Left ? slotCBI.CutDirToEndSidePlane : slotCBI.CutDirToEndSidePlane.Negate();
                    var insertionP = slotCBI.SlotBoundigMainInfo.EndCutPosition == Enums.CutPosition.Left ? slotCBI.EndP : slotCBI.StartP;
                    var rcSidePointOS = slotCBI.SlotBoundigMainInfo.EndCutPosition == Enums.CutPosition.Left ? slotCBI.StartP : slotCBI.EndP;

                    endSlotCut.Angle = AngleUtils.GetAngleOnPlane(slotCBI.SlotBoundigMainInfo.RSP.Normal, cutDirOnRS.Negate(), slotCBI.SlotBoundigMainInfo.CPP.Normal, false);
                    endSlotCut.Rotation = AngleUtils.GetAngleOnPlane(cutDirOnRS.Negate(), slotCBI.SlotBoundigMainInfo.CPP.Normal, slotCBI.SlotBoundigMainInfo.RSP.Normal, false);

                    var dirOnEndPlane = slotCBI.SlotBoundigMainInfo.EndCutPosition == Enums.CutPosition.Left ? slotCBI.LeftPlane.Normal : slotCBI.RightPlane.Normal;
                    // A 10000-unit ray from that opposite end, along the box's left or right plane
                    // normal, is tested against RSP. If it misses, the normal is flipped so that
                    // dirOnEndPlane points toward RSP; a plane beyond the ray's reach also counts
                    // as a miss.
                    var dirOnEndPlaneCurve = LineUtils.NewLineBound(rcSidePointOS, rcSidePointOS + (dirOnEndPlane * 10000));
                    var checkInt = IntersectionUtils.CurvePlaneIntersection(dirOnEndPlaneCurve, slotCBI.SlotBoundigMainInfo.RSP);
                    if (checkInt == null)
                    {
                        dirOnEndPlane = dirOnEndPlane.Negate();
                    }

                    // Bevel is the angle, about the end plane normal, between dirOnEndPlane and
                    // the CPP normal projected onto the end plane. The two operands swap places
                    // between left and right ends.
                    if (slotCBI.SlotBoundigMainInfo.EndCutPosition == Enums.CutPosition.Left)
                    {
                        endSlotCut.Bevel = AngleUtils.GetAngleOnPlane(dirOnEndPlane, VectorUtils.GetVectorOnPlane(slotCBI.SlotBoundigMainInfo.CPP.Normal, slotCBI.EndPlane), slotCBI.EndPlane.Normal, false);
                    }
                    else
                    {
                        endSlotCut.Bevel = AngleUtils.GetAngleOnPlane(VectorUtils.GetVectorOnPlane(slotCBI.SlotBoundigMainInfo.CPP.Normal, slotCBI.EndPlane), dirOnEndPlane, slotCBI.EndPlane.Normal, false);
                    }

                    endSlotCut.Type = Enums.CutType.EndSlotCutout;
                    endSlotCut.CutPositionPlane = slotCBI.SlotBoundigMainInfo.CPP;
                    endSlotCut.LeftSidePlane = slotCBI.SlotBoundigMainInfo.LSP;
                    endSlotCut.RightSidePlane = slotCBI.SlotBoundigMainInfo.RSP;
                    endSlotCut.SlotBoundig = slotCBI;
                    endSlotCut.DepthPoint = CurveUtils.GetEndPoint(slotCBI.CenterLine, 0);
                    endSlotCut.InsertionPoint = insertionP;

                    // Depth runs along the centre line, length is the gap between the box's bottom
                    // and top planes, and width is the gap between its left and right planes.
                    endSlotCut.CutDepth = slotCBI.CenterLine.ApproximateLength;
                    endSlotCut.CutLenght = PlaneUtils.GetDistanceBetweenPlanes(slotCBI.BottomPlane, slotCBI.TopPlane);
                    endSlotCut.CutWidth = PlaneUtils.GetDistanceBetweenPlanes(slotCBI.LeftPlane, slotCBI.RightPlane);
                    endSlotCut.EndCutPosition = slotCBI.SlotBoundigMainInfo.EndCutPosition;
                    endSlotCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(insertionP, beamM.BP.StartPlaneForDistance);
                    endSlotCut.DistanceFromCutPositionPlane = insertionP.DistanceTo(ProjectionUtils.PointProjectionOnPlane(slotCBI.SlotBoundigMainInfo.CPP, insertionP));
                    endSlotCut.DistanceFromReferenceSide = insertionP.DistanceTo(ProjectionUtils.PointProjectionOnPlane(slotCBI.SlotBoundigMainInfo.RSP, insertionP));

                    // Rotations above a right angle are folded back: 2.0 rad becomes π − 2.0 ≈
                    // 1.14 rad. The start and CPP distances are then measured from the other
                    // centre-line end and the cut is marked Backward. The reference-side distance
                    // still uses insertionP.
                    if (endSlotCut.Rotation > System.Math.PI / 2)
                    {
                        endSlotCut.Rotation = System.Math.PI - endSlotCut.Rotation;
                        endSlotCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(rcSidePointOS, beamM.BP.StartPlaneForDistance);
                        endSlotCut.DistanceFromCutPositionPlane = rcSidePointOS.DistanceTo(ProjectionUtils.PointProjectionOnPlane(slotCBI.SlotBoundigMainInfo.CPP, rcSidePointOS));
                        endSlotCut.Orientation = VectorDirection.Backward;
                    }

                    return new List<ICut>() { endSlotCut };
                }
            }
            catch { }

            return new List<ICut>();
        }
    }
}
