/*
 * Builds one EndSlotCut, typed RectangularHole, from slot bounding data that an
 * ISlotCutBoundingProvider returns for the beam and cut. The insertion point is the midpoint of
 * the slot centre line projected onto the bottom plane. Length comes from the centre line, width
 * from the gap between the left and right planes, and depth from the insertion point's distance to
 * the cut position plane. Angle, bevel and rotation are angles about plane normals, with bevel and
 * rotation shifted into a signed range. A null from the provider or any exception gives an empty
 * list.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using static BelveTra.GeometryAnalyzer.GeometryParsers.Cuts.CutParsingHelperUtils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
  public class FrontSlotHundeggerParser : ICutParser
  {
    private DocumentContainer _docH;
    /// <summary>
    /// Called once per Calculate. A null result means the cut is not a front slot this parser can
    /// build.
    /// </summary>
    private ISlotCutBoundingProvider _slotCutBoundingProvider;

    public FrontSlotHundeggerParser(
        DocumentContainer docH, ISlotCutBoundingProvider slotCutBoundingProvider)
    {
      _docH = docH;
      _slotCutBoundingProvider = slotCutBoundingProvider;
    }

    public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
    {
      try
      {
        var slotCutBoundigIngoFront = _slotCutBoundingProvider.Provide(new SlotBoundingProviderArgs()
        { BeamM = beamM, Cut = cut });

        if (slotCutBoundigIngoFront != null)
        {
          EndSlotCut endSlotCut = new EndSlotCut(cut);
          endSlotCut.Type = CutType.RectangularHole;

          // Projecting the centre line onto the bottom plane gives the slot's bottom centre
          // segment. Its midpoint serves as both the insertion point and the start of the depth
          // measurement.
          var startPlaneCenter = slotCutBoundigIngoFront.BottomPlane.Project(slotCutBoundigIngoFront.CenterLine as Line);
          endSlotCut.InsertionPoint = startPlaneCenter.MiddlePoint();
          endSlotCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(endSlotCut.InsertionPoint, beamM.BP.StartPlaneForDistance);
          endSlotCut.DistanceFromReferenceSide = endSlotCut.InsertionPoint.DistanceTo(slotCutBoundigIngoFront.SlotBoundigMainInfo.RSP, false);

          endSlotCut.CutLenght = slotCutBoundigIngoFront.CenterLine.ApproximateLength; //B
          endSlotCut.CutWidth = slotCutBoundigIngoFront.LeftPlane.GetDistanceBetweenPlanes(slotCutBoundigIngoFront.RightPlane);
          endSlotCut.CutDepth = startPlaneCenter.MiddlePoint().DistanceTo(slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP, false);

          // Calculate angle
          var directionToEnd = slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.LfcplToEnd.Direction();
          // The edge direction is flipped to point toward the beam's right plane. This fixes the
          // sign convention of Angle whichever way the edge was stored.
          if (!directionToEnd.IsVectorPointingToPlaneDirection(beamM.BP.Right))
            directionToEnd = directionToEnd.Negate();

          endSlotCut.Angle = directionToEnd.GetAngleOnPlane(slotCutBoundigIngoFront.SlotBoundigMainInfo.LSP.Normal, slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP);
          // The same edge direction is oriented toward the beam's left plane instead, and serves
          // as the plane normal for the bevel measurement.
          var directionToOppositeLocation = slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.LfcplToEnd.Direction();
          if (!directionToOppositeLocation.IsVectorPointingToPlaneDirection(beamM.BP.Left))
            directionToOppositeLocation = directionToOppositeLocation.Negate();

          var vectorSlotcut =
            slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.OcplepOnEnd.GetVector(slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.CplepOnEnd);

          endSlotCut.Bevel = slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP.Normal
            .GetAngleOnPlane(vectorSlotcut, directionToOppositeLocation);

          // A bevel above π is shifted down by 2π, so 270° becomes -90°.
          if (endSlotCut.Bevel > Math.PI)
            endSlotCut.Bevel -= 2 * Math.PI;
          double bevelGrad = endSlotCut.Bevel * (180 / Math.PI);

          var sideNormal = slotCutBoundigIngoFront.SlotBoundigMainInfo.LSFP.Normal;
          // The side normal is turned toward the right side plane so that rotation is always
          // measured about a consistently oriented axis.
          if (!sideNormal.IsVectorPointingToPlaneDirection(slotCutBoundigIngoFront.SlotBoundigMainInfo.RSP))
            sideNormal = sideNormal.Negate();

          endSlotCut.Rotation = slotCutBoundigIngoFront.BottomLeft.Direction().Negate()
            .GetAngleOnPlane(slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.LfcplToEnd.Direction(), sideNormal);

          // Same shift as the bevel: a rotation of 300° becomes -60°.
          if (endSlotCut.Rotation > Math.PI)
            endSlotCut.Rotation -= 2 * Math.PI;
          double rotationGrad = endSlotCut.Rotation * (180 / Math.PI);

          endSlotCut.CutPositionPlane = slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP;
          endSlotCut.LeftSidePlane = slotCutBoundigIngoFront.SlotBoundigMainInfo.LSP;
          endSlotCut.RightSidePlane = slotCutBoundigIngoFront.SlotBoundigMainInfo.RSP;
          // The whole bounding data is kept on the cut, alongside the planes copied from its main
          // info.
          endSlotCut.SlotBoundig = slotCutBoundigIngoFront;
          endSlotCut.EndCutPosition = slotCutBoundigIngoFront.SlotBoundigMainInfo.EndCutPosition;

          return new List<ICut>() { endSlotCut };
        }
      }
      catch (Exception)
      { }
      return new List<ICut>();
    }
  }
}
