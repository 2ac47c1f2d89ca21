/*
 * Builds one EndSlotCut, typed EndSlotCutout, from slot bounding data that an
 * ISlotCutBoundingProvider returns. Depth comes from the centre line length, width from the left
 * and right planes, and length from the shortest line to the end side. The insertion point is the
 * corner of whichever face edge has its midpoint closer to the end side plane. Bevel and rotation
 * branch on whether the end cut position is Left. When both angle and rotation are non-zero,
 * rotation is dropped and the width curve may be replaced. A null from the provider or any
 * exception gives an empty list.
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
using System.Linq;
using static BelveTra.Geometry.Extensions.VectorExtentions;
using static BelveTra.GeometryAnalyzer.GeometryParsers.Cuts.CutParsingHelperUtils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
  public class FrontSlotWupParser : ICutParser
  {
    private DocumentContainer _docH;
    private ISlotCutBoundingProvider _slotCutBoundingProvider;

    public FrontSlotWupParser(DocumentContainer docH, ISlotCutBoundingProvider slotCutBoundingProvider)
    {
      _docH = docH;
      _slotCutBoundingProvider = slotCutBoundingProvider;
    }

    public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
    {
      try
      {
        var slotCutBoundigIngoFront = _slotCutBoundingProvider.Provide(new SlotBoundingProviderArgs() { BeamM = beamM, Cut = cut });

        if (slotCutBoundigIngoFront != null)
        {
          EndSlotCut endSlotCut = new EndSlotCut(cut);
          endSlotCut.Type = CutType.EndSlotCutout;

          endSlotCut.CutDepth = slotCutBoundigIngoFront.CenterLine.ApproximateLength; //B
          endSlotCut.CutWidth = slotCutBoundigIngoFront.LeftPlane.GetDistanceBetweenPlanes(slotCutBoundigIngoFront.RightPlane);
          // If LinesToEndSide is empty, FirstOrDefault returns null and reading its length throws.
          // The catch turns that into an empty result.
          endSlotCut.CutLenght = slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.LinesToEndSide.OrderBy(x => x.ApproximateLength).FirstOrDefault().ApproximateLength; //A

          // pntEnd is the midpoint of the Cplsp–Cplep edge and pntStart the midpoint of the
          // Ocplsp–Ocplep edge. Both are compared by distance to the end side plane below.
          var pntEnd = slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Cplsp.GetMiddlePoint(slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Cplep);
          var pntStart = slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Ocplsp.GetMiddlePoint(slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Ocplep);
          // The default width curve runs along the Ocplsp–Ocplep edge. It may be replaced near the
          // end of the method.
          endSlotCut.WidthCurve = LineUtils.NewLineBound(slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Ocplsp, slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Ocplep);

          // Picks Cplsp when pntEnd is strictly closer to ESP, otherwise Ocplsp. Distances of 0.2
          // and 0.5 choose Cplsp; a tie chooses Ocplsp.
          endSlotCut.InsertionPoint = pntEnd.DistanceTo(slotCutBoundigIngoFront.SlotBoundigMainInfo.ESP, false) < pntStart.DistanceTo(slotCutBoundigIngoFront.SlotBoundigMainInfo.ESP, false) ?
            slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Cplsp : slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Ocplsp;
          var vectorSlotcut = slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.OcplepOnEnd.GetVector(slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.CplepOnEnd);

          var angleRad = vectorSlotcut.GetAngleOnPlane(slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP.Normal, slotCutBoundigIngoFront.EndPlane.Normal);
          endSlotCut.Angle = angleRad;

          // An angle above π is reduced by π rather than 2π, so 200° becomes 20°. Opposite
          // directions of the same line thus give the same angle.
          if (endSlotCut.Angle > Math.PI)
            endSlotCut.Angle -= Math.PI;
          double angleGrad = endSlotCut.Angle * (180 / Math.PI);

          // At the left end, angles up to 90° measure the bevel from the edge direction to the
          // left side normal; larger angles measure from the right side normal to that direction.
          // All other ends measure from the left side normal. Every case uses the cut position
          // plane normal as the axis.
          if (slotCutBoundigIngoFront.SlotBoundigMainInfo.EndCutPosition == CutPosition.Left)
          {
            if (endSlotCut.Angle.IsLessOrEqual(Math.PI / 2))
              endSlotCut.Bevel = slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.LfcplToEnd.Direction.GetAngleOnPlane
                (slotCutBoundigIngoFront.SlotBoundigMainInfo.LSP.Normal, slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP.Normal);
            else
              endSlotCut.Bevel = slotCutBoundigIngoFront.SlotBoundigMainInfo.RSP.Normal.GetAngleOnPlane
                (slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.LfcplToEnd.Direction, slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP.Normal);
          }
          else
          {
            endSlotCut.Bevel = slotCutBoundigIngoFront.SlotBoundigMainInfo.LSP.Normal.GetAngleOnPlane
              (slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.LfcplToEnd.Direction, slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP.Normal);
          }
          double bevelGrad = endSlotCut.Bevel * (180 / Math.PI);

          // Both branches measure about the right side normal, but the argument order is swapped
          // for the left end, which reverses the sense of the angle.
          if (slotCutBoundigIngoFront.SlotBoundigMainInfo.EndCutPosition == CutPosition.Left)
            endSlotCut.Rotation = slotCutBoundigIngoFront.CutDirToEndSidePlane.GetAngleOnPlane
              (slotCutBoundigIngoFront.SlotBoundigMainInfo.ESP.Normal, slotCutBoundigIngoFront.SlotBoundigMainInfo.RSP.Normal);
          else
            endSlotCut.Rotation = slotCutBoundigIngoFront.SlotBoundigMainInfo.ESP.Normal.GetAngleOnPlane
              (slotCutBoundigIngoFront.CutDirToEndSidePlane, slotCutBoundigIngoFront.SlotBoundigMainInfo.RSP.Normal);

          // Same π fold as the angle: 190° becomes 10°.
          if (endSlotCut.Rotation > Math.PI)
            endSlotCut.Rotation -= Math.PI;
          double rotationGrad = endSlotCut.Rotation * (180 / Math.PI);

          // When both angle and rotation are non-zero, rotation is zeroed. If the end-face edge is
          // farther from ESP than the other edge, the width curve becomes the Cplsp–Cplep edge
          // projected onto the cut position plane.
          if (!endSlotCut.Angle.IsDoublesEqual(0) && !endSlotCut.Rotation.IsDoublesEqual(0))
          {
            endSlotCut.Rotation = 0;
            if (pntEnd.DistanceTo(slotCutBoundigIngoFront.SlotBoundigMainInfo.ESP, false) > pntStart.DistanceTo(slotCutBoundigIngoFront.SlotBoundigMainInfo.ESP, false))
            {
              var endPlStartCorner = LineUtils.NewLineBound(slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Cplsp, slotCutBoundigIngoFront.FacesPlanesInterectiosnInfo.Cplep);
              endPlStartCorner = slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP.Project(endPlStartCorner);
              endSlotCut.WidthCurve = endPlStartCorner;
            }
          }
          endSlotCut.CutPositionPlane = slotCutBoundigIngoFront.SlotBoundigMainInfo.CPP;
          endSlotCut.LeftSidePlane = slotCutBoundigIngoFront.SlotBoundigMainInfo.LSP;
          endSlotCut.RightSidePlane = slotCutBoundigIngoFront.SlotBoundigMainInfo.RSP;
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
