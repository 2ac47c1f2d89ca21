/*
 * Turns an end-slot cutout detail, placed as a family instance, into one EndSlotCut for a beam. It
 * reads the detail's width, depth and CNC length parameters and its connector location, normal and
 * length direction. Calculate checks that the location lies on the beam's bounding geometry, takes
 * the beam end from the detail normal and the cut position plane from the side nearest the length
 * direction, then derives points, angles and distances against those planes. The CNC type given at
 * construction affects only the last step. Any unmet condition or exception yields an empty list.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using static BelveTra.Geometry.Extensions.PointExtensions;
using static BelveTra.Geometry.Extensions.VectorExtentions;
using static BelveTra.GeometryAnalyzer.GeometryParsers.Cuts.CutParsingHelperUtils;
using static BelveTra.GeometryAnalyzer.GeometryParsers.Cuts.CutsByDetailsHelperUtils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
  public class FrontSlotCutParserByHousingOnEndDetail : ICutParser
  {
    private DocumentContainer _docH;
    /// <summary>
    /// Only CncType.CMS_NIKKEN changes anything: it triggers the reassignment of position and side
    /// distances at the end of Calculate.
    /// </summary>
    private CncType _btlMachine;

    public FrontSlotCutParserByHousingOnEndDetail(
      DocumentContainer docH,
      CncType btlMachine)
    {
      _docH = docH;
      _btlMachine = btlMachine;
    }

    /// <summary>
    /// Handles only cuts of type EndSlotCutout whose cutting element is a FamilyInstance. It
    /// returns a one-item list, or an empty list for anything else or on any exception.
    /// </summary>
    public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
    {
      try
      {
        if (cut?.Type == CutType.EndSlotCutout && cut?.CuttingElement is FamilyInstance cuttingElement)
        {
          double cutWidth = cuttingElement.GetParameter_InstanceOrType("Cut Width").GetParameterValueAsDoubleNotNullable();
          double cutDepth = cuttingElement.GetParameter_InstanceOrType("Cut Depth").GetParameterValueAsDoubleNotNullable();
          double cncLength = cuttingElement.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable();

          // A zero, within IsDoubleEqual tolerance, in any of the three sizes means the detail has
          // no usable dimensions, so no cut is produced.
          if (!cutWidth.IsDoubleEqual(0) &&
              !cutDepth.IsDoubleEqual(0) &&
              !cncLength.IsDoubleEqual(0))
          {
            List<ICut> frontSlotCut = new List<ICut>();

            // The location comes from the detail's connector. A null location ends parsing with an
            // empty result.
            XYZ location = GetLocationPointByConnector(cuttingElement);
            if (location != null && beamM.BP.IsPointInside(location, true, 17 / 1000.0))//Пришлось увеличить сравнение до 17 в связи с тем, что обрабатывались торцевые вырезы привязка широкая
            {
              XYZ lenghtDir = GetDetailLenghtDirection(cut.CuttingElement as FamilyInstance);
              XYZ widthDir = GetDetailLenghtDirection(cut.CuttingElement as FamilyInstance);

              XYZ detailNormal = GetDetailNormal(cut.CuttingElement as FamilyInstance);
              // cutpos is the beam end whose face matches the detail normal. Undefined means no
              // face matches, and the detail is skipped.
              CutPosition cutpos = beamM.BP.FindPositionByNormal(detailNormal);
              if (cutpos != CutPosition.Undefined)
              {
                Plane endPlane = beamM.BP.GetBoundingPlaneByPosition(cutpos);
                // The cut position plane is the side plane chosen by smallest angle to the
                // detail's length direction. Its position is written back into the incoming
                // CutInfo, so the caller's object is changed.
                Plane cutPositionPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(lenghtDir, beamM.BP.Right.Normal);
                CutPosition cutPositionOnBeam = beamM.BP.FindPositionByNormal(cutPositionPlane.Normal);
                cut.Position = cutPositionOnBeam;

                Plane nearPlane = null;
                Plane farPlane = null;
                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref nearPlane, ref farPlane);
                // At the right end, near and far are swapped. LeftSidePlane, RightSidePlane and
                // every angle and distance measured from farPlane then refer to the mirrored side.
                if (cutpos == CutPosition.Right)
                  (nearPlane, farPlane) = (farPlane, nearPlane);

                EndSlotCut endSlotCut = new EndSlotCut(cut);

                XYZ vectorToOpositeLocation = detailNormal;
                // depthPoint lies cutDepth away from the location, against the detail normal. For
                // example, location (0,0,0), normal (1,0,0) and depth 0.1 give (-0.1,0,0). The
                // left and right slot points lie half the CNC length either way along the length
                // direction.
                XYZ depthPoint = location + detailNormal.Negate() * cutDepth;
                XYZ centralPointOnSlot = location;
                XYZ leftPointOnSlot = location + lenghtDir.Negate() * (cncLength / 2.0);
                XYZ rightPointOnSlot = location + lenghtDir * (cncLength / 2.0);

                // At the left end the insertion point is the location and the depth point is kept
                // aside; at other ends the roles are reversed. The kept point is used only when
                // the rotation is folded below.
                XYZ savedInsertionPoint = cutpos == CutPosition.Left ? depthPoint : centralPointOnSlot;
                XYZ insertionPoint = cutpos == CutPosition.Left ? centralPointOnSlot : depthPoint;

                // Each angle comes from GetAngleOnPlane on a pair of vectors about a plane normal.
                // Angle, Rotation and Bevel all depend on farPlane, so they follow the swap above.
                endSlotCut.Angle = farPlane.Normal.GetAngleOnPlane(vectorToOpositeLocation.Negate(), cutPositionPlane.Normal);
                endSlotCut.Rotation = vectorToOpositeLocation.Negate().GetAngleOnPlane(cutPositionPlane.Normal, farPlane.Normal);
                endSlotCut.Bevel = farPlane.Normal.GetAngleOnPlane(lenghtDir, endPlane.Normal);
                endSlotCut.Type = CutType.EndSlotCutout;
                endSlotCut.CutPositionPlane = cutPositionPlane;
                endSlotCut.LeftSidePlane = nearPlane;
                endSlotCut.RightSidePlane = farPlane;
                endSlotCut.DepthPoint = depthPoint;
                endSlotCut.InsertionPoint = insertionPoint;
                endSlotCut.CutDepth = cutDepth;
                endSlotCut.CutLenght = cncLength;
                endSlotCut.CutWidth = cutWidth;
                endSlotCut.EndCutPosition = cutpos;
                endSlotCut.DistanceFromStart1 = insertionPoint.DistanceTo(beamM.BP.StartPlaneForDistance);
                endSlotCut.DistanceFromCutPositionPlane = location.DistanceTo(cutPositionPlane);
                // The reference-side distance runs from the slot's left end point to farPlane.
                endSlotCut.DistanceFromReferenceSide = leftPointOnSlot.DistanceTo(farPlane, false);

                // A rotation above 90° is replaced by its supplement, so 120° becomes 60°. The
                // distance from start is then recomputed from the kept alternative point and the
                // orientation set to Right. InsertionPoint itself stays as it was.
                if (endSlotCut.Rotation > Math.PI / 2)
                {
                  endSlotCut.Rotation = Math.PI - endSlotCut.Rotation;
                  endSlotCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(savedInsertionPoint, beamM.BP.StartPlaneForDistance);
                  endSlotCut.Orientation = VectorDirection.Right;
                }

                // For CMS_NIKKEN, the position comes from the far plane normal and the
                // cut-position-plane distance is remeasured from the slot's right end point. The
                // two distances are then swapped, so DistanceFromReferenceSide holds the right-end
                // distance and DistanceFromCutPositionPlane holds the far-plane distance.
                if (_btlMachine == CncType.CMS_NIKKEN)
                {
                  endSlotCut.Position = beamM.BP.FindPositionByNormal(farPlane.Normal);

                  Plane nearPlaneOnOpositeSide = beamM.BP.FindPlaneByNormal(cutPositionPlane.Normal.Negate(), false);

                  endSlotCut.DistanceFromCutPositionPlane = rightPointOnSlot.DistanceTo(cutPositionPlane);

                  var dfr = endSlotCut.DistanceFromReferenceSide;
                  endSlotCut.DistanceFromReferenceSide = endSlotCut.DistanceFromCutPositionPlane;
                  endSlotCut.DistanceFromCutPositionPlane = dfr;
                }
                return new List<ICut>() { endSlotCut };
              }
            }
          }
        }
      }
      catch (Exception)
      { }
      // Reached on every rejected check and after any caught exception.
      return new List<ICut>();
    }
  }
}
